/*
 * Groups an account's friends into named clusters from a mutual-friend graph that maps each user
 * to the friends they share. When the supplied cluster dictionary is empty, getClusters builds
 * clusters greedily from seed users, expanding each seed through neighbours whose share of
 * friendship with current members reaches attachmentRate. Otherwise it re-checks newUsers against
 * the existing clusters. For the CONNECTED type it then attaches leftover unassigned users, and
 * potential family, to the cluster that fits best. The shared maps userClusters, unassignedUsers
 * and rejectedUsers carry state between the private methods, and the dictionary passed in is
 * changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace SelvaZo
{
	public class GraphClustersAnalyzer
	{
		/// <summary>
		/// expandCluster indexes this map by each neighbour of a seed without checking the key, so
		/// every id inside a set must also be a key, or a KeyNotFoundException follows.
		/// </summary>
		private Dictionary<long, HashSet<long>> mutualFriends;
		private HashSet<long> potentialFamily;
		private List<long> sortedUsers;
		/// <summary>
		/// Maps each member to its cluster in reverse. A user found in several clusters keeps the
		/// first one seen.
		/// </summary>
		private Dictionary<long, ObreZoCluster> userClusters;
		private Dictionary<string, ObreZoCluster> clusters;
		private ObreZoCluster currentCluster;
		/// <summary>
		/// Holds users that failed the rate while the current seed's cluster was being built.
		/// </summary>
		private HashSet<long> rejectedUsers;
		private ObreZoCluster.eClusterType clusterType;
		private HashSet<long> unassignedUsers;
		private HashSet<long> newUsers;
		/// <summary>
		/// The fraction of current members a candidate must share friendship with. getClusters
		/// forces it to 1 for CLIQUE, which means every member.
		/// </summary>
		private float attachmentRate;
		private long accountId;
		public GraphClustersAnalyzer(long accountID, Dictionary<long, HashSet<long>> mutualFriends, Dictionary<string, ObreZoCluster> clusters, HashSet<long> newUsers, float attachmentRate)
		{
			this.accountId = accountID;
			this.clusters = clusters;
			this.mutualFriends = mutualFriends;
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
			foreach (ObreZoCluster current in this.clusters.Values)
			{
				foreach (long current2 in current.members.Keys)
				{
					if (!this.userClusters.ContainsKey(current2))
					{
						this.userClusters.Add(current2, current);
					}
				}
			}
		}
		/// <summary>
		/// clusterType must be set here before buildClusters, which uses it for the cluster names.
		/// </summary>
		public Dictionary<string, ObreZoCluster> getClusters(ObreZoCluster.eClusterType clusterType)
		{
			this.clusterType = clusterType;
			if (this.clusterType == ObreZoCluster.eClusterType.CLIQUE)
			{
				this.attachmentRate = 1f;
			}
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
		/// Ties keep the cluster enumerated first, because the comparison is strict. Matches are
		/// collected in a list and removed afterwards, since removing from a HashSet while
		/// enumerating it throws.
		/// </summary>
		private void attachFamilyToCluster()
		{
			ObreZoCluster obreZoCluster = null;
			// A cluster qualifies with more than two potential family members; the one with the
			// most wins.
			int num = 2;
			foreach (ObreZoCluster current in this.clusters.Values)
			{
				int num2 = 0;
				foreach (long current2 in current.members.Keys)
				{
					if (this.potentialFamily.Contains(current2))
					{
						num2++;
					}
				}
				if (num < num2)
				{
					num = num2;
					obreZoCluster = current;
				}
			}
			if (obreZoCluster == null)
			{
				return;
			}
			List<long> list = new List<long>();
			foreach (long current3 in this.unassignedUsers)
			{
				if (this.potentialFamily.Contains(current3))
				{
					obreZoCluster.append(current3);
					list.Add(current3);
				}
			}
			foreach (long current4 in list)
			{
				this.unassignedUsers.Remove(current4);
			}
		}
		/// <summary>
		/// The source set is copied first because the loop adds to and removes from
		/// unassignedUsers, which is itself the source when validateNew is false.
		/// </summary>
		private void processUsers(bool validateNew)
		{
			HashSet<long> hashSet = this.unassignedUsers;
			if (validateNew)
			{
				hashSet = this.newUsers;
			}
			HashSet<long> hashSet2 = new HashSet<long>();
			foreach (long current in hashSet)
			{
				hashSet2.Add(current);
			}
			foreach (long current2 in hashSet2)
			{
				// Counts how many of the user's mutual friends fall in each cluster by name. The
				// best cluster has the highest count, clusters of one member are skipped, and on
				// an equal count a cluster at least as large replaces the current best. For
				// example, friends met in the order A(5), B(3), A, B give A a count of 2 and B a
				// count of 2, and A stays the best.
				Dictionary<string, int> dictionary = new Dictionary<string, int>();
				int num = 0;
				if (this.mutualFriends.ContainsKey(current2))
				{
					ObreZoCluster obreZoCluster = null;
					HashSet<long> hashSet3 = this.mutualFriends[current2];
					foreach (long current3 in hashSet3)
					{
						if (this.userClusters.ContainsKey(current3))
						{
							ObreZoCluster obreZoCluster2 = this.userClusters[current3];
							int num2 = 1;
							if (!dictionary.ContainsKey(obreZoCluster2.name))
							{
								dictionary.Add(obreZoCluster2.name, num2);
							}
							else
							{
								num2 = dictionary[obreZoCluster2.name];
								num2++;
								dictionary[obreZoCluster2.name] = num2;
							}
							if (obreZoCluster2.members.Count > 1 && num2 > 0 && (num2 > num || (num2 == num && (obreZoCluster == null || obreZoCluster2.members.Count >= obreZoCluster.members.Count))))
							{
								num = num2;
								obreZoCluster = obreZoCluster2;
							}
						}
					}
					if (obreZoCluster != null)
					{
						ObreZoCluster obreZoCluster3 = obreZoCluster;
						if (validateNew)
						{
							// Share of the cluster that are mutual friends: 3 of 4 members gives
							// 0.75. Below the rate, the user leaves its cluster and becomes
							// unassigned; at the rate, it joins the cluster.
							float num3 = (float)num / (float)obreZoCluster3.members.Count;
							if (num3 < this.attachmentRate)
							{
								if (this.userClusters.ContainsKey(current2))
								{
									this.userClusters[current2].members.Remove(current2);
									this.userClusters.Remove(current2);
								}
								this.unassignedUsers.Add(current2);
							}
							else if (!this.userClusters.ContainsKey(current2))
							{
								obreZoCluster3.append(current2);
								this.userClusters.Add(current2, obreZoCluster3);
							}
						}
						else if (num > 1 || (num > 0 && hashSet3.Count > 1))
						{
							obreZoCluster3.append(current2);
							if (!this.userClusters.ContainsKey(current2))
							{
								this.userClusters.Add(current2, obreZoCluster3);
								this.unassignedUsers.Remove(current2);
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
		private void buildClusters()
		{
			this.sortedUsers = new List<long>(this.mutualFriends.Keys);
			// Each user still unclustered, taken in this comparer's order, seeds a new cluster.
			this.sortedUsers.Sort(new DegreeAndFamilyComparer(this.mutualFriends, this.potentialFamily));
			// The prefix stays empty for any type other than these three.
			string text = string.Empty;
			switch (this.clusterType)
			{
			case ObreZoCluster.eClusterType.STRONGLY_CONNECTED:
				text = "SC_Cluster";
				break;
			case ObreZoCluster.eClusterType.CONNECTED:
				text = "C_Cluster";
				break;
			case ObreZoCluster.eClusterType.CLIQUE:
				text = "CLIQUE_Cluster";
				break;
			}
			this.currentCluster = new ObreZoCluster();
			this.currentCluster.clusterType = this.clusterType;
			// buildClusters runs only when the dictionary is empty, so the names start at 1, for
			// example C_Cluster1.
			int num = this.clusters.Count + 1;
			foreach (long current in this.sortedUsers)
			{
				if (!this.userClusters.ContainsKey(current))
				{
					this.currentCluster.append(current);
					this.userClusters.Add(current, this.currentCluster);
					// Rejections are cleared for each seed, so a user rejected by one cluster can
					// still join a later one.
					this.rejectedUsers.Clear();
					this.expandCluster(current);
					// Groups of one or two are discarded, and their members go back to the
					// unassigned set.
					if (this.currentCluster.members.Count > 2)
					{
						this.currentCluster.name = text + num.ToString();
						this.clusters.Add(this.currentCluster.name, this.currentCluster);
						num++;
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
		/// Gathers the edges among the user's neighbours that are unclaimed, not rejected, and
		/// mutual friends of each other. Only those triangle partners become candidates. Candidates
		/// are tried in comparer order; each one that is accepted joins at once, which raises the
		/// denominator for the next one. For example, with members {seed, a}, a candidate who is
		/// friends with the seed alone scores 1/2 = 0.5. Accepted users are then expanded
		/// recursively.
		/// </summary>
		private void expandCluster(long userId)
		{
			if (!this.mutualFriends.ContainsKey(userId))
			{
				return;
			}
			HashSet<long> hashSet = this.mutualFriends[userId];
			Dictionary<long, HashSet<long>> dictionary = new Dictionary<long, HashSet<long>>();
			long[] array = hashSet.ToArray<long>();
			for (int i = 0; i < array.Length; i++)
			{
				long num = array[i];
				if (!this.userClusters.ContainsKey(num) && !this.rejectedUsers.Contains(num))
				{
					for (int j = i + 1; j < array.Length; j++)
					{
						long num2 = array[j];
						if (!this.userClusters.ContainsKey(num2) && !this.rejectedUsers.Contains(num2) && this.mutualFriends[num].Contains(num2))
						{
							this.addMutualEdge(num, num2, ref dictionary);
						}
					}
				}
			}
			if (dictionary.Count == 0)
			{
				return;
			}
			List<long> list = new List<long>(dictionary.Keys);
			list.Sort(new DegreeAndFamilyComparer(dictionary, this.potentialFamily));
			HashSet<long> hashSet2 = new HashSet<long>();
			foreach (long current in list)
			{
				if (this.mutualFriends.ContainsKey(current))
				{
					int num3 = 0;
					HashSet<long> hashSet3 = this.mutualFriends[current];
					foreach (long current2 in this.currentCluster.members.Keys)
					{
						if (hashSet3.Contains(current2))
						{
							num3++;
						}
					}
					float num4 = (float)num3 / (float)this.currentCluster.members.Count;
					if (num4 >= this.attachmentRate)
					{
						hashSet2.Add(current);
						this.currentCluster.append(current);
						this.userClusters.Add(current, this.currentCluster);
					}
					else
					{
						this.rejectedUsers.Add(current);
					}
				}
			}
			foreach (long current3 in hashSet2)
			{
				this.expandCluster(current3);
			}
		}
		/// <summary>
		/// Records the edge in both directions so that the degree comparer sees it from each end.
		/// </summary>
		private void addMutualEdge(long first, long second, ref Dictionary<long, HashSet<long>> graph)
		{
			this.addNeighbor(first, second, ref graph);
			this.addNeighbor(second, first, ref graph);
		}
		/// <summary>
		/// The first neighbour creates the set; after that, duplicates are ignored.
		/// </summary>
		private void addNeighbor(long userId, long neighborId, ref Dictionary<long, HashSet<long>> graph)
		{
			if (!graph.ContainsKey(userId))
			{
				HashSet<long> hashSet = new HashSet<long>();
				hashSet.Add(neighborId);
				graph.Add(userId, hashSet);
				return;
			}
			HashSet<long> hashSet2 = graph[userId];
			if (!hashSet2.Contains(neighborId))
			{
				hashSet2.Add(neighborId);
			}
		}
	}
}
