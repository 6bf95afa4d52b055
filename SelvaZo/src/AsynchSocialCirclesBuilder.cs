/*
 * Computes mutual friends for a set of recently detected users of one account, then rebuilds
 * friend clusters and runs age checks. Start tells the repository how many replies to expect, then
 * sends asynchronous mutual-friend requests in batches of five. Each reply arrives in
 * CalcMutualsCallback, which stores the result and reports success or error to the repository.
 * When the repository reports that the last reply has been counted, Done rescans clusters,
 * notifies the UI, inspects friends for stranger interaction on accounts with at least 20 friends,
 * and saves. The cluster scan also looks for adult-like members in large clusters when the owner's
 * known age is 1 to 18.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Utility;
using Facebook.Rest;
using Facebook.Session;


namespace SelvaZo
{
    public class AsynchSocialCirclesBuilder
    {
        /// <summary>
        /// Copied in the constructor, so later changes to the caller's set do not change which
        /// users are processed or what the analyzer treats as recent.
        /// </summary>
        HashSet<long> recentlyDetectedUsers;
        /// <summary>
        /// Snapshot of the account's users taken at construction. Its Count gates the stranger
        /// checks (at least 20) in both the callback and Done.
        /// </summary>
        List<ObreZoUser> allFriends;
        long accountID;
        public DateTime startTime;

        public AsynchSocialCirclesBuilder(HashSet<long> recentlyDetectedUsers, long accountID)
        {
            this.recentlyDetectedUsers = new HashSet<long>(recentlyDetectedUsers);
            this.allFriends = FacebookThread.repository.GetUsers(accountID, false);
            this.accountID = accountID;
        }

        //updates mutual friends and friend ages for the heavy users
        //can be run in the back ground with other threads
        public bool Start()
        {
            this.startTime = DateTime.UtcNow;

            // Loaded from the repository, so a detected uid with no stored user gets no request
            // and is not counted.
            List<ObreZoUser> users = FacebookThread.repository.GetUsers(recentlyDetectedUsers);

            // One request is sent per stored user other than the account itself.
            FacebookThread.repository.MarkMutualCalcInit(this.accountID, users.Count(u => u.uid != this.accountID));

            // Each Api instance collects calls between BeginBatch and ExecuteBatchAsync. A fresh
            // instance is made for each batch of five.
            Api rest = new Api(FacebookThread.Instance(accountID).getSession());
            rest.Batch.BeginBatch();
            int batchCount = 0;
            foreach (ObreZoUser user in users)
            {
                ++batchCount;
                // The account's own uid queues nothing but still counts toward the five. For
                // example, with users A, self, B, C, D, E, the first batch sends A to D and E goes
                // in the next batch.
                if (!StartCalcMutuals(user, rest))
                {
                    // Calls already queued in this batch are still sent before giving up. Users
                    // after the failing one get no request.
                    rest.Batch.ExecuteBatchAsync();
                    return false;
                }

                if (batchCount == 5)
                {
                    rest.Batch.ExecuteBatchAsync();
                    rest = new Api(FacebookThread.Instance(accountID).getSession());
                    rest.Batch.BeginBatch();
                    batchCount = 0;
                }
            }

            // Sends the last partial batch. With no users this executes an empty batch.
            rest.Batch.ExecuteBatchAsync();
            return true;
        }

        //called asynchronously from Api.Friends.GetMutalFriends with one user at a time
        void CalcMutualsCallback(IList<long> mutualUIDs, object userState, FacebookException exception)
        {
            // The callback runs on a thread that is not the caller's, so the UI language is set
            // here as well.
            LanguageHandler.SetLanguage();
            MutualFriendState state = null;            
            try
            {
                // Each failure path reports the error to the repository, which decides whether
                // this was the last outstanding reply. Done runs only when it was, so completion
                // is still reached when some replies fail.
                if (exception != null && !String.IsNullOrEmpty(exception.Message))
                {
                    if (FacebookThread.repository.MarkMutualCalcError(this.accountID)) Done(this.accountID);
                    Tracer.Debug(exception);
                    return;
                }

                if (userState is MutualFriendState)
                {
                    state = userState as MutualFriendState;
                }

                if (state == null)
                {
                    if (FacebookThread.repository.MarkMutualCalcError(this.accountID)) Done(this.accountID);
                    return;
                }

                // These collections only ever hold the single user of this reply; they are built
                // in the shape the repository methods take.
                HashSet<long> usersWithNoMutualFriends = new HashSet<long>();
                HashSet<String> friendshipRelations = new HashSet<string>();
                Dictionary<long, HashSet<long>> completeMFList = new Dictionary<long, HashSet<long>>();

                if (mutualUIDs == null)
                {
                    if (FacebookThread.repository.MarkMutualCalcError(this.accountID)) Done(this.accountID);
                    return;
                }

                if (mutualUIDs.Count == 0)
                {
                    usersWithNoMutualFriends.Add(state.uid);
                    // An empty set is still recorded, so RemoveFormerFriends sees this uid with no
                    // mutual friends.
                    completeMFList[state.uid] = new HashSet<long>();
                }
                else
                {
                    HashSet<long> mutualUIDSet = new HashSet<long>(mutualUIDs);
                    completeMFList[state.uid] = mutualUIDSet;

                    String strUID = state.uid.ToString();
                    foreach (long mutualUID in mutualUIDs)
                    {
                        // Each relation is written as "<uid>-><mutualUid>", for example "12->34".
                        friendshipRelations.Add(strUID + "->" + mutualUID.ToString());
                    }
                }
                FacebookThread.repository.RemoveFormerFriends(this.accountID, completeMFList);

                if (mutualUIDs.Count == 0)
                {
                    FacebookThread.repository.updateUsersWithNoMutualFriends(this.accountID, usersWithNoMutualFriends);

                    // A user with no mutual friends is checked as a possible stranger, but only on
                    // accounts with at least 20 friends.
                    if (allFriends.Count >= 20)
                    {
                        ObreZoUser newUser;
                        if (FacebookThread.repository.getUser(state.uid, out newUser))
                        {
                            //Get age restriction for this account
                            ObreZoAccountPolicy accountPolicy = FacebookThread.policyManager.GetAccountPolicy(this.accountID, true);
                            Inspector inspector = new Inspector(this.accountID);
                            inspector.inspectStrangerInteraction(newUser, accountPolicy);
                        }
                    }
                }
                else
                {
                    FacebookThread.repository.AddFriendshipRelations(this.accountID, state.uid, friendshipRelations);
                }

                state = null;
            }
            catch (Exception e)
            {
                if (FacebookThread.repository.MarkMutualCalcError(this.accountID)) Done(this.accountID);
                Tracer.Debug(e);
                return;
            }

            // Reached only on success. The repository returns true when this reply completes the
            // expected count, and Done then runs on this callback thread.
            if (FacebookThread.repository.MarkMutualCalcEnd(this.accountID))
                Done(this.accountID);
        }

        public bool StartCalcMutuals(ObreZoUser user, Api api)
        {
            try
            {
                // The account itself is skipped but reported as success, matching the count in
                // Start, which already leaves it out.
                if (user.uid == this.accountID)
                    return true;

                MutualFriendState state = new MutualFriendState();                
                state.uid = user.uid;

                // Only queues the call on the batch. The request is sent when the batch executes,
                // and the reply reaches CalcMutualsCallback with state carrying the uid.
                api.Friends.GetMutualFriendsAsync(user.uid, new Facebook.Rest.Friends.GetMutualFriendsCallback(this.CalcMutualsCallback), state);
                
                return true;
            }
            catch (Exception ex)
            {
                // Records the error for the account; Start then stops queueing on the false
                // return.
                FacebookThread.repository.MarkMutualCalcError(this.accountID);
                Tracer.Debug(ex);
                return false;
            }
        }

        //runs once all mutual friend calculations have ended
        public void Done(long accountID)
        {
            //build social graph here
            SafeScanClusters(accountID);

            // Exceptions from the cluster scan are caught inside SafeScanClusters, so this
            // notification and the save below still happen.
            UIPopulator.InvokeSocialCircleCalculated();

            //Get age restriction for this account
            if (allFriends.Count >= 20)
            {
                // The policy is fetched once and shared by every friend's inspection.
                ObreZoAccountPolicy accountPolicy = FacebookThread.policyManager.GetAccountPolicy(accountID, true);
                Inspector inspector = new Inspector(accountID);
                foreach (ObreZoUser user in allFriends)
                {
                    inspector.inspectStrangerInteraction(user, accountPolicy);
                }
            }

            // Persists everything the replies, the scan and the inspections wrote into the
            // repository.
            FacebookThread.repository.save();
        }

        /// <summary>
        /// Rebuilds CONNECTED clusters at threshold 0.5 from an empty set, unlike SafeScanClusters,
        /// which starts from the stored clusters.
        /// </summary>
        public void ScanClusters(long accountID)
        {            
            ScanClusters(accountID, true, ObreZoCluster.eClusterType.CONNECTED, 0.5f);
        }

        /// <summary>
        /// Builds clusters of the given type from the account's friends at the given threshold,
        /// starting either empty or from the stored clusters, and stores the result. Only after
        /// that does it decide whether to run the age checks.
        /// </summary>
        void ScanClusters(long accountID, bool calcFromScratch, ObreZoCluster.eClusterType clusterType, float threshold)
        {
            Dictionary<string, ObreZoCluster> clusters = null;
            if(calcFromScratch)
                clusters = new Dictionary<string, ObreZoCluster>();
            else
                clusters = FacebookThread.repository.GetClusters(accountID,clusterType);
            GraphClustersAnalyzer analyzer = new GraphClustersAnalyzer(accountID, FacebookThread.repository.GetFriends(accountID), clusters,
                                                        recentlyDetectedUsers, threshold);
            Dictionary<string, ObreZoCluster> newClusters = analyzer.getClusters(clusterType);

            FacebookThread.repository.SetClusters(accountID, newClusters, clusterType);

            //Check known age for potential "Friendly Adults"
            ObreZoMyUser myUser = FacebookThread.repository.GetMyUser(this.accountID);
            // A realAge of 0 or below is treated as unknown.
            int userEstimatedAge = myUser.ageInfo.realAge;

            // For example, realAge 15 goes on to the checks, while 0 or 19 returns here with the
            // clusters already saved.
            if (userEstimatedAge <= 0 || userEstimatedAge > 18)
                return;

            //Get age restriction for this account
            ObreZoAccountPolicy accountPolicy = FacebookThread.policyManager.GetAccountPolicy(this.accountID, true);

            foreach (ObreZoCluster cluster in newClusters.Values)
            {
                //if at least 8 are friends between them
                if (cluster.members.Count >= 8)
                {
                    // One inspector is made per qualifying cluster, with at least 8 members.
                    Inspector inspector = new Inspector(accountID);
                    //scan cluster members
                    foreach (long clusterMemberUID in cluster.members.Keys)
                    {
                        ObreZoUser clusterMember;
                        if (FacebookThread.repository.getUser(clusterMemberUID, out clusterMember))
                        {
                            //if the user is a "Friendly Adult" (user is our age like & cluster friend is adult like)
                            if (!clusterMember.familiarityInfo.ContainsKey(this.accountID)
                                        || !clusterMember.familiarityInfo[this.accountID].haveEstimatedAge)
                            {
                                // A member counts as adult-like when age is above 30 and estimated
                                // age is above 18. Age 35 with estimate 25 is flagged; age 35 with
                                // estimate 16 is not.
                                if (clusterMember.ageInfo.age > 30 && clusterMember.ageInfo.estimatedAge > 18)
                                {
                                    inspector.notifyFriendlyAdult(clusterMember, accountPolicy.maxAllowedAge);
                                    FacebookThread.repository.SetFriendlyAdult(this.accountID, clusterMember.uid, true);
                                }
                                else
                                {
                                    //For FamilarityInfo to exist for this user, we need to set it
                                    FacebookThread.repository.SetEstimatedAge(this.accountID, clusterMember.uid, userEstimatedAge);

                                    //Age restriction is already set for an existing friend
                                    if (clusterMember.familiarityInfo.ContainsKey(this.accountID))
                                        clusterMember.familiarityInfo[this.accountID].haveEstimatedAge = true;
                                }

                                //Inspect profile age for current user
                                inspector.inspectAge(clusterMember, accountPolicy);

                                //Inspect profile/estimated age mismatch for current user
                                inspector.inspectAgeMismatch(clusterMember);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the scan from the stored clusters and logs any exception instead of rethrowing it,
        /// so Done can carry on.
        /// </summary>
        internal void SafeScanClusters(long accountID)
        {
            try
            {
                ScanClusters(accountID, false, ObreZoCluster.eClusterType.CONNECTED, 0.5f);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
        }

        /// <summary>
        /// Carries the uid through the asynchronous call, so the callback knows which user the
        /// mutual list belongs to.
        /// </summary>
        public class MutualFriendState
        {
            public long uid;

            public MutualFriendState()
            { }
        }
    }
}
