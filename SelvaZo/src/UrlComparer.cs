/*
 * Orders ObreZoUrl items by ascending repetitions. For example, 3 against 5 returns -2, so the
 * item with 3 sorts first.
 */
using System.Collections.Generic;

namespace SelvaZo
{
    public class UrlComparer : IComparer<ObreZoUrl>
    {
        public UrlComparer() { }

        #region IComparer Members

        public int Compare(ObreZoUrl x, ObreZoUrl y)
        {
            return x.repetitions - y.repetitions;
        }

        #endregion
    }
}
