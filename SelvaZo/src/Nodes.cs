namespace SelvaZo
{
    /// <summary>
    /// The XML names of a blocked thread (BlockedThread).
    /// </summary>
    internal static class Nodes
    {
        internal const string BlockedThread = "blocked_thread";
        internal const string TID = "tid";
        internal const string DESC = "desc";
    }
}
