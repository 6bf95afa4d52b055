/*
 * Groups filters over items of type T by their Category string. An item matches when every active
 * category has at least one filter in it that accepts the item, so categories combine with AND and
 * filters within one category combine with OR. An empty collection matches everything. The
 * concrete filters test a predicate, an age range or membership in a social cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaZo.UI
{
    public abstract class DataFilter<T>
    {
        public abstract bool Filter(T data);
        public string Category { get; set; }
    }

    public class DataFilterCollection<T>
    {
        private readonly Dictionary<string, List<DataFilter<T>>> _filters = new Dictionary<string, List<DataFilter<T>>>();

        /// <summary>
        /// The same filter instance can be added twice, and each DeActivate call removes only one
        /// copy.
        /// </summary>
        public void Activate(DataFilter<T> filter)
        {
            if (!_filters.ContainsKey(filter.Category))
            {
                _filters[filter.Category] = new List<DataFilter<T>>();
            }
            _filters[filter.Category].Add(filter);
        }

        public void DeActivate(DataFilter<T> filter)
        {
            if (!_filters.ContainsKey(filter.Category))
            {
                return;
            }

            if (_filters[filter.Category].Contains(filter))
            {
                _filters[filter.Category].Remove(filter);
            }

            // The empty category must be removed, because Any over an empty list is false and
            // IsMatch would then reject every element.
            if (_filters[filter.Category].Count == 0)
            {
                _filters.Remove(filter.Category);
            }
        }

        public void DeActivateCategory(string category)
        {
            _filters.Remove(category);
        }

        public bool IsMatch(T element)
        {
            if (_filters.Count > 0)
            {
                // Example: an age filter plus two cluster filters match a user inside the age
                // range who belongs to either cluster.
                return _filters.Values.All(f => f.Any(r => r.Filter(element)));
            }
            else
                return true;
        }
    }

    public class ExpressionFilter<T> : DataFilter<T>
    {
        public Predicate<T> Expression { get; set; }

        public override bool Filter(T data)
        {
            // Expression must be set before filtering, since invoking a null predicate throws.
            return Expression.Invoke(data);
        }
    }

    public class UserAgeFilter : ExpressionFilter<ObreZoUser>
    {
        public const string FilterCategory = "Age";

        public const int AgeUnspecified = -1;

        public UserAgeFilter()
        {
            Category = FilterCategory;
        }

        public int AgeFrom { get; set; }

        public int AgeTo { get; set; }

        public bool ApplyAgeEsimation { get; set; }

        public override bool Filter(ObreZoUser data)
        {
            ObreZoUser.eAgeType ageType;
            var age = data.getAge(AgeUnspecified, ApplyAgeEsimation, out ageType);
            // The range is half-open: AgeFrom 18 and AgeTo 25 accept ages 18 through 24.
            return age >= AgeFrom && age < AgeTo;
        }
    }

    public class UserClusterFilter : DataFilter<ObreZoUser>
    {
        public const string FilterCategory = "Social Clusters";

        private ObreZoCluster _cluster;

        public UserClusterFilter(ObreZoCluster.eClusterType clusterType, string clusterName)
        {
            _cluster = null;
            Category = FilterCategory;
            ClusterType = clusterType;
            ClusterName = clusterName;

            // An empty name skips the lookup, so _cluster stays null and Filter tests for detached
            // users instead.
            if (clusterName == string.Empty)
            {
                return;
            }

            // The cluster is looked up only once, here; later repository changes are not seen by
            // this filter.
            var clusters = FacebookThread.repository.GetClusters(FacebookThread.CurrentAccount, ClusterType);
            if (clusters != null && clusters.ContainsKey(ClusterName))
            {
                _cluster = clusters[ClusterName];
            }
        }

        public string ClusterName { get; set; }

        public ObreZoCluster.eClusterType ClusterType { get; set; }


        public override bool Filter(ObreZoUser user)
        {
            // With no cluster resolved, the filter asks the repository whether the user is
            // detached for this cluster type.
            if (_cluster == null || ClusterName == string.Empty)
            {
                return FacebookThread.repository.isUserDetached(FacebookThread.CurrentAccount, user.uid, ClusterType);
            }

            return _cluster.members.ContainsKey(user.uid);
        }
    }
}
