using System;

namespace SelvaZo
{
    /// <summary>
    /// The connection description that wininet's InternetGetConnectedState returns; the code only
    /// receives it and reads no flag of it.
    /// </summary>
    [Flags]
    public enum FlagsInternet : int
    {
    }
}
