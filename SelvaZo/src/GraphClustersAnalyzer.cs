/*
 * Groups users into named clusters using a mutual-friend graph, and writes into the clusters
 * dictionary given to the constructor, which getClusters also returns. With no existing clusters,
 * users are taken in DegreeAndFamilyComparer order, and each one not yet placed seeds a cluster
 * that grows recursively by adding friends who know enough of its members. Otherwise only the new
 * users are checked against their current clusters. For CONNECTED clusters, unassigned users and
 * then potential family are attached afterwards. The userClusters, unassignedUsers and
 * rejectedUsers sets carry the state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace SelvaZo
{
	public class GraphClustersAnalyzer
	{
		/// <summary>
		/// Maps each user to their mutual friends, and serves as the graph's adjacency list.
		/// </summary>
		private Dictionary<long, HashSet<long>> mutualFriends;
		private HashSet<long> potentialFamily;
		private List<long> sortedUsers;
		/// <summary>
		/// Gives one cluster per user; when a user is in several clusters, buildUserClusterMap
		/// keeps the first one found.
		/// </summary>
		private Dictionary<long, ObreZoCluster> userClusters;
		private Dictionary<string, ObreZoCluster> clusters;
		private ObreZoCluster currentCluster;
		/// <summary>
		/// Candidates refused while one cluster grows; it is cleared for each new seed, so a user
		/// refused by one cluster can still join a later one.
		/// </summary>
		private HashSet<long> rejectedUsers;
		private ObreZoCluster.eClusterType clusterType;
		private HashSet<long> unassignedUsers;
		private HashSet<long> newUsers;
		/// <summary>
		/// Minimum share of a cluster's members that must be friends for a user to join it;
		/// getClusters raises it to 1 for CLIQUE.
		/// </summary>
		private float attachmentRate;
		private long accountId;
		public GraphClustersAnalyzer(long accountID, Dictionary<long, HashSet<long>> mutualFriends, Dictionary<string, ObreZoCluster> clusters, HashSet<long> newUsers, float attachmentRate)
		{
			this.accountId = accountID;
			this.clusters = clusters;
			this.mutualFriends = mutualFriends;
			// Built from the clusters passed in, so later steps can see who is already placed.
			this.buildUserClusterMap();
			this.attachmentRate = attachmentRate;
			this.rejectedUsers = new HashSet<long>();
			this.unassignedUsers = new HashSet<long>();
			this.potentialFamily = FacebookThread.repository.GetPotentialFamily(this.accountId);
			this.newUsers = newUsers;
		}
		private void buildUserClusterMap()
		{
			this.userClusters = new Dictionary<long, ObreZoCluster>();
			if (this.clusters.Count == 0)
			{
				return;
			}
			foreach (ObreZoCluster cluster in this.clusters.Values)
			{
				foreach (long memberUid in cluster.members.Keys)
				{
					if (!this.userClusters.ContainsKey(memberUid))
					{
						this.userClusters.Add(memberUid, cluster);
					}
				}
			}
		}
		public Dictionary<string, ObreZoCluster> getClusters(ObreZoCluster.eClusterType clusterType)
		{
			this.clusterType = clusterType;
			if (this.clusterType == ObreZoCluster.eClusterType.CLIQUE)
			{
				this.attachmentRate = 1f;
			}
			// Building happens only when there are no clusters; otherwise just newUsers are
			// re-examined.
			if (this.clusters.Count == 0)
			{
				this.buildClusters();
			}
			else
			{
				this.validateNewUsers();
			}
			if (this.clusterType == ObreZoCluster.eClusterType.CONNECTED)
			{
				this.attachUnassignedUsers();
			}
			return this.clusters;
		}
		private void validateNewUsers()
		{
			this.processUsers(true);
		}
		private void attachUnassignedUsers()
		{
			this.processUsers(false);
		}
		/// <summary>
		/// Picks the cluster holding the most potential family members, needing at least three, and
		/// moves every unassigned potential family member into it.
		/// </summary>
		private void attachFamilyToCluster()
		{
			ObreZoCluster familyCluster = null;
			// A cluster qualifies with more than two potential family members; the one with the
			// most wins.
			int maxFamilyCount = 2;
			foreach (ObreZoCluster cluster in this.clusters.Values)
			{
				int familyCount = 0;
				foreach (long memberUid in cluster.members.Keys)
				{
					if (this.potentialFamily.Contains(memberUid))
					{
						familyCount++;
					}
				}
				if (maxFamilyCount < familyCount)
				{
					maxFamilyCount = familyCount;
					familyCluster = cluster;
				}
			}
			if (familyCluster == null)
			{
				return;
			}
			List<long> attachedUsers = new List<long>();
			foreach (long uid in this.unassignedUsers)
			{
				if (this.potentialFamily.Contains(uid))
				{
					familyCluster.append(uid);
					attachedUsers.Add(uid);
				}
			}
			foreach (long uid in attachedUsers)
			{
				this.unassignedUsers.Remove(uid);
			}
		}
		/// <summary>
		/// For each user, counts mutual friends per cluster and keeps the cluster where the count
		/// is highest. Ties go to the cluster with at least as many members, and clusters with one
		/// member are skipped. Validate mode checks new users against the rate, and attach mode
		/// adds unassigned users.
		/// </summary>
		private void processUsers(bool validateNew)
		{
			HashSet<long> sourceUsers = this.unassignedUsers;
			if (validateNew)
			{
				sourceUsers = this.newUsers;
			}
			// A copy is needed because the loop adds to and removes from unassignedUsers, which
			// can be the source set.
			HashSet<long> usersCopy = new HashSet<long>();
			foreach (long uid in sourceUsers)
			{
				usersCopy.Add(uid);
			}
			foreach (long uid in usersCopy)
			{
				Dictionary<string, int> mutualCountByCluster = new Dictionary<string, int>();
				int bestCount = 0;
				if (this.mutualFriends.ContainsKey(uid))
				{
					ObreZoCluster bestCluster = null;
					HashSet<long> userMutualFriends = this.mutualFriends[uid];
					foreach (long friendUid in userMutualFriends)
					{
						if (this.userClusters.ContainsKey(friendUid))
						{
							ObreZoCluster friendCluster = this.userClusters[friendUid];
							int mutualCount = 1;
							if (!mutualCountByCluster.ContainsKey(friendCluster.name))
							{
								mutualCountByCluster.Add(friendCluster.name, mutualCount);
							}
							else
							{
								mutualCount = mutualCountByCluster[friendCluster.name];
								mutualCount++;
								mutualCountByCluster[friendCluster.name] = mutualCount;
							}
							// The running count is compared as it grows. For example, friends A
							// and B in a five-member cluster X and friend C in a three-member
							// cluster Y give X a count of 2 against Y's 1, so X wins.
							if (friendCluster.members.Count > 1 && mutualCount > 0 && (mutualCount > bestCount || (mutualCount == bestCount && (bestCluster == null || friendCluster.members.Count >= bestCluster.members.Count))))
							{
								bestCount = mutualCount;
								bestCluster = friendCluster;
							}
						}
					}
					if (bestCluster != null)
					{
						if (validateNew)
						{
							// Share of the cluster that are mutual friends: 3 of 4 members gives
							// 0.75. Below the rate, the user leaves its cluster and becomes
							// unassigned; at the rate, it joins the cluster.
							float mutualShare = (float)bestCount / bestCluster.members.Count;
							if (mutualShare < this.attachmentRate)
							{
								if (this.userClusters.ContainsKey(uid))
								{
									this.userClusters[uid].members.Remove(uid);
									this.userClusters.Remove(uid);
								}
								this.unassignedUsers.Add(uid);
							}
							else if (!this.userClusters.ContainsKey(uid))
							{
								bestCluster.append(uid);
								this.userClusters.Add(uid, bestCluster);
							}
						}
						else if (bestCount > 1 || (bestCount > 0 && userMutualFriends.Count > 1))
						{
							bestCluster.append(uid);
							if (!this.userClusters.ContainsKey(uid))
							{
								this.userClusters.Add(uid, bestCluster);
								this.unassignedUsers.Remove(uid);
							}
						}
					}
				}
			}
			if (!validateNew)
			{
				this.attachFamilyToCluster();
			}
		}
		/// <summary>
		/// Clusters is empty when this runs, so numbering starts at 1. Each unplaced user in sorted
		/// order seeds a new cluster.
		/// </summary>
		private void buildClusters()
		{
			this.sortedUsers = new List<long>(this.mutualFriends.Keys);
			this.sortedUsers.Sort(new DegreeAndFamilyComparer(this.mutualFriends, this.potentialFamily));
			string namePrefix = string.Empty;
			// Other cluster types leave the name prefix empty.
			switch (this.clusterType)
			{
			case ObreZoCluster.eClusterType.STRONGLY_CONNECTED:
				namePrefix = "SC_Cluster";
				break;
			case ObreZoCluster.eClusterType.CONNECTED:
				namePrefix = "C_Cluster";
				break;
			case ObreZoCluster.eClusterType.CLIQUE:
				namePrefix = "CLIQUE_Cluster";
				break;
			}
			this.currentCluster = new ObreZoCluster();
			this.currentCluster.clusterType = this.clusterType;
			int clusterNumber = this.clusters.Count + 1;
			foreach (long uid in this.sortedUsers)
			{
				if (!this.userClusters.ContainsKey(uid))
				{
					this.currentCluster.append(uid);
					this.userClusters.Add(uid, this.currentCluster);
					this.rejectedUsers.Clear();
					this.expandCluster(uid);
					// Groups of one or two are discarded, and their members go back to the
					// unassigned set.
					if (this.currentCluster.members.Count > 2)
					{
						this.currentCluster.name = namePrefix + clusterNumber.ToString();
						this.clusters.Add(this.currentCluster.name, this.currentCluster);
						clusterNumber++;
					}
					else
					{
						foreach (long member in this.currentCluster.members.Keys)
						{
							this.userClusters.Remove(member);
							this.unassignedUsers.Add(member);
						}
					}
					this.currentCluster = new ObreZoCluster();
					this.currentCluster.clusterType = this.clusterType;
				}
			}
		}
		/// <summary>
		/// Builds a subgraph of the seed's friends that are neither placed nor rejected, linking
		/// only pairs who are mutual friends themselves, so a friend without such a link is never
		/// considered. Candidates are then taken in comparer order and accepted when the share of
		/// current members they know reaches the rate. For example, knowing 2 of 3 members gives
		/// 0.67, which passes at a rate of 0.6. The cluster grows with each accept, so the order
		/// affects later shares. Each accepted user is then expanded in turn.
		/// </summary>
		private void expandCluster(long userId)
		{
			if (!this.mutualFriends.ContainsKey(userId))
			{
				return;
			}
			HashSet<long> friends = this.mutualFriends[userId];
			Dictionary<long, HashSet<long>> friendGraph = new Dictionary<long, HashSet<long>>();
			long[] friendArray = friends.ToArray<long>();
			for (int i = 0; i < friendArray.Length; i++)
			{
				long firstUid = friendArray[i];
				if (!this.userClusters.ContainsKey(firstUid) && !this.rejectedUsers.Contains(firstUid))
				{
					for (int j = i + 1; j < friendArray.Length; j++)
					{
						long secondUid = friendArray[j];
						if (!this.userClusters.ContainsKey(secondUid) && !this.rejectedUsers.Contains(secondUid) && this.mutualFriends[firstUid].Contains(secondUid))
						{
							this.addMutualEdge(firstUid, secondUid, ref friendGraph);
						}
					}
				}
			}
			if (friendGraph.Count == 0)
			{
				return;
			}
			List<long> candidates = new List<long>(friendGraph.Keys);
			candidates.Sort(new DegreeAndFamilyComparer(friendGraph, this.potentialFamily));
			HashSet<long> acceptedUsers = new HashSet<long>();
			foreach (long candidate in candidates)
			{
				// A candidate with no entry of its own is neither accepted nor rejected, so a
				// later expansion can consider it again.
				if (this.mutualFriends.ContainsKey(candidate))
				{
					int friendsInCluster = 0;
					HashSet<long> candidateFriends = this.mutualFriends[candidate];
					foreach (long memberUid in this.currentCluster.members.Keys)
					{
						if (candidateFriends.Contains(memberUid))
						{
							friendsInCluster++;
						}
					}
					float memberShare = (float)friendsInCluster / this.currentCluster.members.Count;
					if (memberShare >= this.attachmentRate)
					{
						acceptedUsers.Add(candidate);
						this.currentCluster.append(candidate);
						this.userClusters.Add(candidate, this.currentCluster);
					}
					else
					{
						this.rejectedUsers.Add(candidate);
					}
				}
			}
			foreach (long acceptedUid in acceptedUsers)
			{
				this.expandCluster(acceptedUid);
			}
		}
		/// <summary>
		/// The edge is stored in both directions so that both users appear as keys and can be
		/// sorted as candidates.
		/// </summary>
		private void addMutualEdge(long first, long second, ref Dictionary<long, HashSet<long>> graph)
		{
			this.addNeighbor(first, second, ref graph);
			this.addNeighbor(second, first, ref graph);
		}
		/// <summary>
		/// Creates the neighbour set the first time a user is seen; adding a duplicate leaves the
		/// set unchanged.
		/// </summary>
		private void addNeighbor(long userId, long neighborId, ref Dictionary<long, HashSet<long>> graph)
		{
			if (!graph.ContainsKey(userId))
			{
				HashSet<long> neighbors = new HashSet<long>();
				neighbors.Add(neighborId);
				graph.Add(userId, neighbors);
				return;
			}
			HashSet<long> existingNeighbors = graph[userId];
			if (!existingNeighbors.Contains(neighborId))
			{
				existingNeighbors.Add(neighborId);
			}
		}
	}
}
