using System;
using System.Collections.Generic;

namespace SelvaZo
{
    /// <summary>
    /// Orders friend ids so that potential family members come first,
    /// followed by those with more mutual friends.
    /// </summary>
    public class DegreeAndFamilyComparer : IComparer<long>
    {
        private Dictionary<long, HashSet<long>> mutualFriends;
        private HashSet<long> potentialFamily;

        public DegreeAndFamilyComparer(Dictionary<long, HashSet<long>> mutualFriends, HashSet<long> potentialFamily)
        {
            this.mutualFriends = mutualFriends;
            this.potentialFamily = potentialFamily;
        }

        public int Compare(long x, long y)
        {
            if (mutualFriends == null)
            {
                return 0;
            }

            // Potential family members go first.
            if (potentialFamily != null && potentialFamily.Count > 0)
            {
                bool isFamilyX = potentialFamily.Contains(x);
                bool isFamilyY = potentialFamily.Contains(y);

                if (isFamilyX != isFamilyY)
                {
                    return isFamilyX ? -1 : 1;
                }
            }

            // An id absent from the map counts as one with no mutual friends.
            if (!mutualFriends.ContainsKey(x) || !mutualFriends.ContainsKey(y))
            {
                return (mutualFriends.ContainsKey(y) ? mutualFriends[y].Count : 0) - (mutualFriends.ContainsKey(x) ? mutualFriends[x].Count : 0);
            }

            // More mutual friends go first.
            HashSet<long> mutualX = mutualFriends[x];
            HashSet<long> mutualY = mutualFriends[y];
            return mutualY.Count - mutualX.Count;
        }
    }
}
