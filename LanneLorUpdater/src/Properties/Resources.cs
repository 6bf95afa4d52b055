namespace LanneLorUpdater.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// HKLM key whose value "Common AppData" names the folder shared by all users.
        /// </summary>
        internal const string RegKeyAppData = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
    }
}
