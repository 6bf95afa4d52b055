namespace SelvaZo
{
    /// <summary>
    /// Names used by the update containers.
    /// </summary>
    public static class ObreZoUpdatesCache
    {
        public const string lastDate = "last_date";
    }
}
