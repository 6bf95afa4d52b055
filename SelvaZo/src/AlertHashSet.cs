using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelvaZo
{
    /// <summary>
    /// A set of alerts, equal by their key, so a clone of an alert finds and replaces the stored
    /// instance. The severity is that of the bucket the set stands for.
    /// </summary>
    public class AlertHashSet : HashSet<ObreZoAlert>, ICloneable
    {
        public ObreZoAlertSeverity severity;

        public AlertHashSet()
            : base(new AlertKeyComparer())
        {
            severity = ObreZoAlertSeverity.NONE;
        }

        public object Clone()
        {
            AlertHashSet set = new AlertHashSet();
            set.UnionWith(this);
            set.severity = severity;
            return set;
        }

        /// <summary>
        /// Alerts without a key are only equal to themselves.
        /// </summary>
        private class AlertKeyComparer : IEqualityComparer<ObreZoAlert>
        {
            public bool Equals(ObreZoAlert x, ObreZoAlert y)
            {
                if (x == null || y == null || x.key == null || y.key == null)
                {
                    return ReferenceEquals(x, y);
                }
                return x.key == y.key;
            }

            public int GetHashCode(ObreZoAlert alert)
            {
                return alert.key == null ? RuntimeHelpers.GetHashCode(alert) : alert.key.GetHashCode();
            }
        }
    }
}
