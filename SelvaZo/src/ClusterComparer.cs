/*
 * Orders ObreZoCluster items by name with culture-sensitive String.Compare, where a null name
 * sorts first.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    public class ClusterComparer : IComparer<ObreZoCluster>
    {
        public ClusterComparer()
        {
        }
        public int Compare(ObreZoCluster x, ObreZoCluster y)
        {
            return String.Compare(x.name, y.name);
        }
    }
}
