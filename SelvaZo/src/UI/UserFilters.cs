/*
 * Defines the fixed user filters and named groups the UI uses to sort ObreZoUser items by
 * communication, publicity, familiarity, gender, age, policy and alerts, and builds cluster groups
 * at run time. Each filter is a static instance whose lambda reads FacebookThread state (the
 * current account, the repository, the policy manager) each time it is evaluated, not when the
 * field is created. Groups pair a display name with one of these filters, and the group arrays are
 * built from the filter fields declared above them. getClusterGroups queries the repository and
 * builds a fresh list on every call.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Facebook.Schema;
#endregion

#region SelvaZo Code

namespace SelvaZo.UI
{
    /// <summary>
    /// Contains the known filters for users: e.g. male, female etc.
    /// </summary>
    public static class UserFilters
    {
        #region public Categories

        /// <summary>
        /// Shared labels assigned to the Category property of the filters below.
        /// </summary>
        public const string CategoryFindings = "User Findings";
        public const string CategoryClusters = "Social Clusters";
        public const string CategoryFamilarity = "Familarity";
        public const string CategoryGender = "Gender";
        public const string CategoryAge = "Age";
        public const string CategoryPolicy = "Policy";
        public const string CategoryAlerts = "Alerts";
        public const string CategoryPublicity = "Publicity";
        public const string CategoryComm = "Communication";

        #endregion

        #region public Filters

        /// <summary>
        /// The lambda reads FacebookThread.CurrentAccount when it runs, so this one static instance
        /// works for whichever account is current at that moment.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> FriendyAdult = new ExpressionFilter<ObreZoUser> { Category = CategoryFindings, Expression = (e => e.IsFriendlyAdult(FacebookThread.CurrentAccount)) };

        /// <summary>
        /// UserFilter category for the communication status. E.g: people with private contact
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> CommPrivate = new ExpressionFilter<ObreZoUser> { Category = CategoryComm, Expression = (e => e.isPrivateDirect(FacebookThread.CurrentAccount)) };
        /// <summary>
        /// UserFilter category for the communication status. E.g: people with public contact
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> CommPublic = new ExpressionFilter<ObreZoUser> { Category = CategoryComm, Expression = (e => e.isPublicDirect(FacebookThread.CurrentAccount) && !e.isPrivateDirect(FacebookThread.CurrentAccount)) };
        /// <summary>
        /// UserFilter category for the communication status. E.g: people with no contact
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> CommNone = new ExpressionFilter<ObreZoUser> { Category = CategoryComm, Expression = (e => !e.isPrivateDirect(FacebookThread.CurrentAccount) && !e.isPublicDirect(FacebookThread.CurrentAccount)) };

        /// <summary>
        /// UserFilter category for the activity. E.g: people with with activity observed
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> Active = new ExpressionFilter<ObreZoUser> { Category = CategoryPublicity, Expression = (e => e.isPublic(FacebookThread.CurrentAccount)) };

        /// <summary>
        /// UserFilter category for the activity. E.g: people with with passivity observed (a friend that was not active on FZ)
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> Passive = new ExpressionFilter<ObreZoUser> { Category = CategoryPublicity, Expression = (e => !e.isPublic(FacebookThread.CurrentAccount)) };

        /// <summary>
        /// UserFilter category for familarity.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> Friend = new ExpressionFilter<ObreZoUser> { Category = CategoryFamilarity, Expression = (e => e.IsFriend(FacebookThread.CurrentAccount) && !e.isNew) };

        /// <summary>
        /// Together with Friend this splits current friends on isNew, so each friend matches
        /// exactly one of the two.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> NewFriend = new ExpressionFilter<ObreZoUser> { Category = CategoryFamilarity, Expression = (e => e.IsFriend(FacebookThread.CurrentAccount) && e.isNew) };

        /// <summary>
        /// Needs both not being a current friend and IsFormerFriend, so someone who becomes a
        /// friend again moves to Friend or NewFriend.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> FormerFriend = new ExpressionFilter<ObreZoUser> { Category = CategoryFamilarity, Expression = (e => !e.IsFriend(FacebookThread.CurrentAccount) && e.IsFormerFriend(FacebookThread.CurrentAccount)) };

        public static readonly ExpressionFilter<ObreZoUser> RequestingFriendship = new ExpressionFilter<ObreZoUser> { Category = CategoryFamilarity, Expression = (e => !e.IsFriend(FacebookThread.CurrentAccount) && FacebookThread.repository.IsRequestingFriendship(FacebookThread.CurrentAccount, e.uid)) };

        /// <summary>
        /// FriendOfFriend (count &gt; 0) and Stranger (count == 0) split non-friends by the
        /// repository's mutual-friend count, which is looked up for each user on every evaluation.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> FriendOfFriend = new ExpressionFilter<ObreZoUser> { Category = CategoryFamilarity, Expression = (e => !e.IsFriend(FacebookThread.CurrentAccount) && FacebookThread.repository.NumOfMutualFriends(e.uid) > 0) };

        public static readonly ExpressionFilter<ObreZoUser> Stranger = new ExpressionFilter<ObreZoUser> { Category = CategoryFamilarity, Expression = (e => !e.IsFriend(FacebookThread.CurrentAccount) && FacebookThread.repository.NumOfMutualFriends(e.uid) == 0) };

        /// <summary>
        /// Static readonly fields are initialized in textual order, so each group array must stay
        /// below the filters it uses; moved above them, it would hold null conditions. The three
        /// communication conditions are disjoint and cover every case: private contact goes to
        /// CommPrivate, public without private goes to CommPublic, and neither goes to CommNone.
        /// </summary>
        public static readonly IEnumerable<UserGroup> CommGroup = new[]{
            new UserGroup(){ DisplayName = "Private Contact", GroupCondition = CommPrivate },
            new UserGroup(){ DisplayName = "Public Contact", GroupCondition = CommPublic },
            new UserGroup(){ DisplayName = "None or Obstacle", GroupCondition = CommNone }
            };

        public static readonly IEnumerable<UserGroup> PublicityGroup = new[]{
            new UserGroup(){ DisplayName = "Direct Information", GroupCondition = Active },
            new UserGroup(){ DisplayName = "Withheld Information", GroupCondition = Passive },
            };


        /// <summary>
        /// The array order is the listing order. The non-friend conditions can overlap, so one user
        /// can be listed under several headings; for example, a former friend with no mutual
        /// friends matches both Former Friend and Stranger.
        /// </summary>
        public static readonly IEnumerable<UserGroup> FamilarityGroup = new[]{
            new UserGroup(){ DisplayName = "Newly Added as Friend", GroupCondition = NewFriend },
            new UserGroup(){ DisplayName = "Friend", GroupCondition = Friend },
            new UserGroup(){ DisplayName = "Requesting Friendship", GroupCondition = RequestingFriendship },
            new UserGroup(){ DisplayName = "Former Friend", GroupCondition = FormerFriend },
            new UserGroup(){ DisplayName = "Friend of a Friend", GroupCondition = FriendOfFriend },
            new UserGroup(){ DisplayName = "Stranger", GroupCondition = Stranger },
            };


        /// <summary>
        /// Each gender filter tests equality with a different eGender value, so no user matches two
        /// of them.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> Male = new ExpressionFilter<ObreZoUser> { Category = CategoryGender, Expression = (e => e.gender == eGender.MALE) };
        public static readonly ExpressionFilter<ObreZoUser> Female = new ExpressionFilter<ObreZoUser> { Category = CategoryGender, Expression = (e => e.gender == eGender.FEMALE) };
        public static readonly ExpressionFilter<ObreZoUser> UnknownGender = new ExpressionFilter<ObreZoUser> { Category = CategoryGender, Expression = (e => e.gender == eGender.UNKNOWN) };

        public static readonly IEnumerable<UserGroup> GenderGroup = new[]{
            new UserGroup(){ DisplayName = "Male Users", GroupCondition = Male },
            new UserGroup(){ DisplayName = "Female Users", GroupCondition = Female },
            new UserGroup(){ DisplayName = "Unknown Gender", GroupCondition = UnknownGender },
            };

        /// <summary>
        /// Adjacent ranges share their end values (10, 13, 16, 18, 24), so how UserAgeFilter treats
        /// AgeFrom and AgeTo decides where a user aged exactly 13, for example, is placed. Teen
        /// starts at 16, and the 13 to 16 span is covered by YoungTeen below.
        /// </summary>
        public static readonly UserAgeFilter Child = new UserAgeFilter() { AgeFrom = 0, AgeTo = 10 };
        public static readonly UserAgeFilter Tween = new UserAgeFilter() { AgeFrom = 10, AgeTo = 13 };
        public static readonly UserAgeFilter Teen = new UserAgeFilter() { AgeFrom = 16, AgeTo = 18 };
        public static readonly UserAgeFilter YoungAdult = new UserAgeFilter() { AgeFrom = 18, AgeTo = 24 };
        public static readonly UserAgeFilter Adult = new UserAgeFilter() { AgeFrom = 24, AgeTo = 120 };
        /// <summary>
        /// Uses the range -1 to 0 for users without an age, which touches Child's lower bound of 0.
        /// </summary>
        public static readonly UserAgeFilter UnspecifiedUserAge = new UserAgeFilter() { AgeFrom = -1, AgeTo = 0 };

        /// <summary>
        /// Declared after the other age filters but listed between Tween and Teen in AgeGroup.
        /// </summary>
        public static readonly UserAgeFilter YoungTeen = new UserAgeFilter() { AgeFrom = 13, AgeTo = 16 };


        /// <summary>
        /// The display order comes from this array, not from the order of declaration. The labels
        /// repeat the numeric ranges, so a range change needs a label change too.
        /// </summary>
        public static readonly IEnumerable<UserGroup> AgeGroup = new[]{
            new UserGroup(){ DisplayName = "Child (0-10)", GroupCondition = Child },
            new UserGroup(){ DisplayName = "Tween (10-13)", GroupCondition = Tween },
            new UserGroup(){ DisplayName = "Young Teen (13-16)", GroupCondition = YoungTeen  },
            new UserGroup(){ DisplayName = "Teen (16-18)", GroupCondition = Teen  },
            new UserGroup(){ DisplayName = "Young Adult (18-24)", GroupCondition = YoungAdult },
            new UserGroup(){ DisplayName = "Adult (24+)", GroupCondition = Adult },
            new UserGroup(){ DisplayName = "Unspecified Age", GroupCondition = UnspecifiedUserAge },
            };


        /// <summary>
        /// BlockedUser and AllowedUser are complements on shouldBlock; each one asks the policy
        /// manager for the user's policy separately.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> BlockedUser = new ExpressionFilter<ObreZoUser> { Category = CategoryPolicy, Expression = (e => FacebookThread.policyManager.getUserPolicy(e.uid).shouldBlock) };
        public static readonly ExpressionFilter<ObreZoUser> AllowedUser = new ExpressionFilter<ObreZoUser> { Category = CategoryPolicy, Expression = (e => !FacebookThread.policyManager.getUserPolicy(e.uid).shouldBlock) };

        public static readonly IEnumerable<UserGroup> PolicyGroup = new[]{
            new UserGroup(){ DisplayName = "Blocked users", GroupCondition = BlockedUser },
            new UserGroup(){ DisplayName = "Allowed users", GroupCondition = AllowedUser }
            };

        /// <summary>
        /// Each alert filter fetches the user's alerts and matches if at least one has its
        /// ObreZoAlertType. A user with both URL and verbal-abuse alerts therefore matches
        /// WebSitesAlerts and BadWordAlerts.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> WebSitesAlerts = new ExpressionFilter<ObreZoUser> { Category = CategoryAlerts, Expression = (e => FacebookThread.policyManager.getAlertsForUser(e.uid).Count(e1 => e1.alertType == ObreZoAlertType.URLS) > 0) };
        public static readonly ExpressionFilter<ObreZoUser> WebSitesMaliciousAlerts = new ExpressionFilter<ObreZoUser> { Category = CategoryAlerts, Expression = (e => FacebookThread.policyManager.getAlertsForUser(e.uid).Count(e1 => e1.alertType == ObreZoAlertType.SECURITY_THREATS) > 0) };
        public static readonly ExpressionFilter<ObreZoUser> InteractionWithStrangersAlerts = new ExpressionFilter<ObreZoUser> { Category = CategoryAlerts, Expression = (e => FacebookThread.policyManager.getAlertsForUser(e.uid).Count(e1 => e1.alertType == ObreZoAlertType.INTERACTION_WITH_STRANGERS) > 0) };
        public static readonly ExpressionFilter<ObreZoUser> BadWordAlerts = new ExpressionFilter<ObreZoUser> { Category = CategoryAlerts, Expression = (e => FacebookThread.policyManager.getAlertsForUser(e.uid).Count(e1 => e1.alertType == ObreZoAlertType.VERBAL_ABUSE) > 0) };
        public static readonly ExpressionFilter<ObreZoUser> AgeAlerts = new ExpressionFilter<ObreZoUser> { Category = CategoryAlerts, Expression = (e => FacebookThread.policyManager.getAlertsForUser(e.uid).Count(e1 => e1.alertType == ObreZoAlertType.AGE) > 0) };
        /// <summary>
        /// Matches only when the alert collection is empty, so it never matches a user that any of
        /// the other alert filters matches.
        /// </summary>
        public static readonly ExpressionFilter<ObreZoUser> NoAlerts = new ExpressionFilter<ObreZoUser> { Category = CategoryAlerts, Expression = (e => FacebookThread.policyManager.getAlertsForUser(e.uid).Count == 0) };

        /// <summary>
        /// Each alert filter above has its group here, so a user whose only alerts are age alerts
        /// is listed under "Age Related"; a user without alerts is listed under "No Findings".
        /// </summary>
        public static readonly IEnumerable<UserGroup> AlertsGroup = new[]{
            new UserGroup(){ DisplayName = "Webistes Irrelevant to Age", GroupCondition = WebSitesAlerts },
            new UserGroup(){ DisplayName = "Webistes of Security Threat", GroupCondition = WebSitesMaliciousAlerts  },
            new UserGroup(){ DisplayName = "Verbal Abuse", GroupCondition = BadWordAlerts  },
            new UserGroup(){ DisplayName = "Unfamiliar and Potentially Dangerous", GroupCondition = InteractionWithStrangersAlerts },
            new UserGroup(){ DisplayName = "Age Related", GroupCondition = AgeAlerts },
            new UserGroup(){ DisplayName = "No Findings", GroupCondition = NoAlerts },
            };

        /// <summary>
        /// Compiles a list of market UserFilter for each defined cluster.
        /// In addition this function adds the ungrouped filter.
        /// </summary>
        /// <param name="clusterType">The type of clusters to filter by</param>
        /// <returns>A list of filters which mark members of each cluster</returns>
        public static IEnumerable<UserGroup> getClusterGroups(ObreZoCluster.eClusterType clusterType)
        {
            // Starting with an empty list lets the null case below return no groups at all.
            List<UserGroup> ret = new List<UserGroup>();
            // Clusters are fetched for the current account whatever clusterType is; clusterType
            // only goes into each UserClusterFilter.
            var clusters = FacebookThread.repository.GetClusters(FacebookThread.CurrentAccount);
            if (clusters == null)
            {
                // Returns before the Hide Unsorted group is added, so a null result from
                // GetClusters yields zero groups. An empty but non-null result still yields the
                // Hide Unsorted group.
                return ret;
            }
            foreach (var cluster in clusters)
            {
                // Creates one group per cluster, named after it and filtering on the pair
                // (clusterType, cluster name). For clusters A and B the result is A, B, then Hide
                // Unsorted.
                UserGroup userGroup = new UserGroup();
                userGroup.DisplayName = cluster.name;
                UserClusterFilter userClusterFilter = new UserClusterFilter( clusterType, cluster.name);
                userGroup.GroupCondition = userClusterFilter;
                ret.Add(userGroup);
            }
            // add unsorted option
            {
                // Added last, after every cluster group, and passes string.Empty instead of a
                // cluster name.
                UserGroup userGroup = new UserGroup();
                userGroup.DisplayName = "Hide Unsorted";
                {
                    UserClusterFilter userClusterFilter = new UserClusterFilter(clusterType, string.Empty);
                    userGroup.GroupCondition = userClusterFilter;
                    ret.Add(userGroup);
                }
            }
            // A new list is built on each call, so cluster changes in the repository show up only
            // after this method is called again.
            return ret;
        }


        #endregion
    }


    /// <summary>
    /// a Container of a filter expression used to group listing items
    /// for display
    /// </summary>
    public class UserGroup
    {
        /// <summary>
        /// There is no validation, so DisplayName and GroupCondition stay null unless they are set.
        /// </summary>
        private string _DisplayName;
        /// <summary>
        /// Displayed  name of the group. the listing items will be categorized and 
        /// listed under this name
        /// </summary>
        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }

        /// <summary>
        /// Typed as the DataFilter base, so the ExpressionFilter, UserAgeFilter and
        /// UserClusterFilter instances above can all be assigned here.
        /// </summary>
        private DataFilter<ObreZoUser> _GroupCondition;
        /// <summary>
        /// Filter condition which will define the sub set of all listing items
        /// accepted into this group
        /// </summary>
        public DataFilter<ObreZoUser> GroupCondition
        {
            get { return _GroupCondition; }
            set { _GroupCondition = value; }
        }
    }
}

#endregion
