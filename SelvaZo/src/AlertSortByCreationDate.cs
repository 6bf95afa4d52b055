using System.Collections.Generic;

namespace SelvaZo
{
    /// <summary>
    /// Newest first: after sorting, alerts[0] is the latest created.
    /// </summary>
    public class AlertSortByCreationDate : IComparer<ObreZoAlert>
    {
        public int Compare(ObreZoAlert x, ObreZoAlert y)
        {
            return y.creationTime.CompareTo(x.creationTime);
        }
    }
}
