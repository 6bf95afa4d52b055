using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SelvaZo
{
    /// <summary>
    /// The engine's data store: the monitored accounts, the contacts seen by scans, friendships,
    /// clusters, friend requests, groups, apps, pictures and (through urlRepository) links. Pollers, the
    /// periodic thread, async callbacks and the UI use it at once, so every member takes the
    /// store's own lock. No member calls PolicyManager while holding it.
    /// Everything is kept in one encrypted file under FacebookThread.Path, with a backup copy that
    /// load falls back to when the main file cannot be read.
    /// </summary>
    public class DataRepository
    {
        private const string RepositoryFile = "repository.xml";
        private const string AccountTag = "account";

        private readonly object _lock = new object();
        private Dictionary<long, ObreZoMyUser> accounts = new Dictionary<long, ObreZoMyUser>();
        private Dictionary<long, ObreZoUser> users = new Dictionary<long, ObreZoUser>();
        private Dictionary<long, ObreZoFriendshipList> friendships = new Dictionary<long, ObreZoFriendshipList>();
        private Dictionary<long, Dictionary<ObreZoCluster.eClusterType, Dictionary<string, ObreZoCluster>>> clusters =
            new Dictionary<long, Dictionary<ObreZoCluster.eClusterType, Dictionary<string, ObreZoCluster>>>();
        private Dictionary<long, List<ObreZoFriendRequest>> friendRequests = new Dictionary<long, List<ObreZoFriendRequest>>();
        private Dictionary<long, Dictionary<long, ObreZoGroup>> groups = new Dictionary<long, Dictionary<long, ObreZoGroup>>();
        private Dictionary<long, SelvaZolication> apps = new Dictionary<long, SelvaZolication>();
        private Dictionary<string, ObreZoImage> images = new Dictionary<string, ObreZoImage>();
        // Outstanding mutual-friend requests per account; not stored.
        private Dictionary<long, int> pendingMutualCalcs = new Dictionary<long, int>();

        public UrlRepository urlRepository;

        /// <summary>
        /// Host prefixes of link shorteners, whose links UrlRepository resolves.
        /// </summary>
        public readonly ICollection<string> URLShortenerCollection = new HashSet<string> {
            "http://bit.ly/", "http://tinyurl.com/", "http://goo.gl/", "http://ow.ly/", "http://is.gd/", "http://t.co/", "http://fb.me/" };

        public DataRepository()
        {
            urlRepository = new UrlRepository(this);
        }

        private static string FileName
        {
            get { return FacebookThread.Path + RepositoryFile; }
        }

        #region load and save

        /// <summary>
        /// Replaces the whole store with the file's content. A missing file is an empty store. A
        /// file that cannot be read is replaced by the backup copy, which is then read.
        /// </summary>
        public bool load()
        {
            lock (_lock)
            {
                try
                {
                    loadFile();
                    return true;
                }
                catch (FileNotFoundException)
                {
                    return true;
                }
                catch (DirectoryNotFoundException)
                {
                    return true;
                }
                catch (Exception e)
                {
                    Tracer.Debug(e);
                    // try backup file
                    try
                    {
                        File.Copy(FileName + Tags.BackupPostFix, FileName, true);
                        loadFile();
                        return true;
                    }
                    catch (Exception e2)
                    {
                        Tracer.Debug(e2);
                        clearAll();
                    }
                }
                return false;
            }
        }

        private void clearAll()
        {
            accounts.Clear();
            users.Clear();
            friendships.Clear();
            clusters.Clear();
            friendRequests.Clear();
            groups.Clear();
            apps.Clear();
            images.Clear();
            urlRepository.removeAll();
        }

        private void loadFile()
        {
            clearAll();
            using (XmlSecureDocument doc = new XmlSecureDocument())
            {
                doc.Load(FileName);
                loadNodes(doc, doc.DocumentElement, 0);
            }
        }

        private static T loadObject<T>(XmlDocument doc, XmlNode node) where T : DataObject, new()
        {
            T obj = new T();
            if (obj.load(doc, node))
                return obj;
            Tracer.Debug(new Exception("Object not loaded: " + obj.getError()));
            return null;
        }

        /// <summary>
        /// Top-level objects are created by their type tag; objects inside an account element
        /// belong to that account. An object that fails to load is skipped.
        /// </summary>
        private void loadNodes(XmlDocument doc, XmlNode parent, long acc)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Attributes == null)
                    continue;
                if (node.Name == AccountTag)
                {
                    loadNodes(doc, node, long.Parse(node.Attributes["id"].Value));
                    continue;
                }
                XmlAttribute type = node.Attributes["type"];
                switch (type == null ? string.Empty : type.Value)
                {
                    case "MyUser":
                        ObreZoMyUser myUser = loadObject<ObreZoMyUser>(doc, node);
                        if (myUser != null)
                            accounts[acc] = myUser;
                        break;
                    case "User":
                        ObreZoUser user = loadObject<ObreZoUser>(doc, node);
                        if (user != null)
                            users[user.uid] = user;
                        break;
                    case "FriendshipList":
                        ObreZoFriendshipList friends = loadObject<ObreZoFriendshipList>(doc, node);
                        if (friends != null)
                            friendships[acc] = friends;
                        break;
                    case "Cluster":
                        ObreZoCluster cluster = loadObject<ObreZoCluster>(doc, node);
                        if (cluster != null)
                            clusterSet(acc, cluster.clusterType)[cluster.name] = cluster;
                        break;
                    case "FriendRequest":
                        ObreZoFriendRequest request = loadObject<ObreZoFriendRequest>(doc, node);
                        if (request != null)
                            requestList(acc).Add(request);
                        break;
                    case "Group":
                        ObreZoGroup group = loadObject<ObreZoGroup>(doc, node);
                        if (group != null)
                            groupSet(acc)[group.gid] = group;
                        break;
                    case "SelvaZolication":
                        SelvaZolication app = loadObject<SelvaZolication>(doc, node);
                        if (app != null)
                            apps[app.appID] = app;
                        break;
                    case "Image":
                        ObreZoImage image = loadObject<ObreZoImage>(doc, node);
                        if (image != null)
                            images[imageKey(image.id, image.isBigger)] = image;
                        break;
                    case "Url":
                        ObreZoUrl url = loadObject<ObreZoUrl>(doc, node);
                        if (url != null)
                            urlRepository.insert(url);
                        break;
                }
            }
        }

        private static void appendObject(XmlDocument doc, XmlNode parent, DataObject obj)
        {
            XmlNode node;
            if (obj.save(doc, out node) && node != null)
                parent.AppendChild(node);
        }

        /// <summary>
        /// Writes the whole store, then refreshes the backup copy from the file just written.
        /// </summary>
        public bool save()
        {
            lock (_lock)
            {
                try
                {
                    using (XmlSecureDocument doc = new XmlSecureDocument())
                    {
                        XmlElement root = doc.CreateElement("repository");
                        doc.AppendChild(root);
                        foreach (KeyValuePair<long, ObreZoMyUser> account in accounts)
                            appendObject(doc, accountElement(doc, root, account.Key), account.Value);
                        foreach (KeyValuePair<long, ObreZoFriendshipList> friends in friendships)
                            appendObject(doc, accountElement(doc, root, friends.Key), friends.Value);
                        foreach (var byAccount in clusters)
                            foreach (Dictionary<string, ObreZoCluster> set in byAccount.Value.Values)
                                foreach (ObreZoCluster cluster in set.Values)
                                    appendObject(doc, accountElement(doc, root, byAccount.Key), cluster);
                        foreach (KeyValuePair<long, List<ObreZoFriendRequest>> requests in friendRequests)
                            foreach (ObreZoFriendRequest request in requests.Value)
                                appendObject(doc, accountElement(doc, root, requests.Key), request);
                        foreach (KeyValuePair<long, Dictionary<long, ObreZoGroup>> byAccount in groups)
                            foreach (ObreZoGroup group in byAccount.Value.Values)
                                appendObject(doc, accountElement(doc, root, byAccount.Key), group);
                        foreach (ObreZoUser user in users.Values)
                            appendObject(doc, root, user);
                        foreach (SelvaZolication app in apps.Values)
                            appendObject(doc, root, app);
                        foreach (ObreZoImage image in images.Values)
                            appendObject(doc, root, image);
                        List<XmlNode> urlNodes;
                        urlRepository.saveUrlsToXml(doc, out urlNodes);
                        foreach (XmlNode node in urlNodes)
                            root.AppendChild(node);

                        Directory.CreateDirectory(FacebookThread.Path);
                        doc.Save(FileName);
                    }
                    // A failed backup copy is only logged. The save still counts as successful.
                    try
                    {
                        File.Copy(FileName, FileName + Tags.BackupPostFix, true);
                    }
                    catch (Exception e)
                    {
                        Tracer.Debug(e);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Tracer.Debug(e);
                    return false;
                }
            }
        }

        private static XmlNode accountElement(XmlDocument doc, XmlNode root, long acc)
        {
            foreach (XmlNode node in root.ChildNodes)
                if (node.Name == AccountTag && node.Attributes["id"].Value == acc.ToString())
                    return node;
            XmlElement accountNode = doc.CreateElement(AccountTag);
            accountNode.SetAttribute("id", acc.ToString());
            root.AppendChild(accountNode);
            return accountNode;
        }

        public void saveBeforeAbort()
        {
            save();
        }

        #endregion

        #region accounts

        private ObreZoMyUser account(long acc)
        {
            ObreZoMyUser myUser;
            accounts.TryGetValue(acc, out myUser);
            return myUser;
        }

        /// <summary>
        /// An account is created when it is first given a session or a first-run state.
        /// </summary>
        private ObreZoMyUser accountOrCreate(long acc)
        {
            ObreZoMyUser myUser = account(acc);
            if (myUser == null)
            {
                myUser = new ObreZoMyUser();
                myUser.uid = acc;
                accounts[acc] = myUser;
            }
            return myUser;
        }

        public List<long> GetAccountsID()
        {
            lock (_lock)
                return accounts.Keys.ToList();
        }

        public int CountAccounts()
        {
            lock (_lock)
                return accounts.Count;
        }

        /// <summary>
        /// The first stored real account, else the sample account, or 0 when there is none.
        /// </summary>
        public long GetMainUserUid()
        {
            lock (_lock)
                return accounts.Keys.OrderBy(acc => acc < 0).FirstOrDefault();
        }

        public bool IsProtectedAccount(long uid)
        {
            lock (_lock)
                return accounts.ContainsKey(uid);
        }

        /// <summary>
        /// Drops the account with its friendships, clusters, friend requests, links and its
        /// familiarity records on the contacts.
        /// </summary>
        public void DeleteAccount(long acc)
        {
            lock (_lock)
            {
                accounts.Remove(acc);
                friendships.Remove(acc);
                clusters.Remove(acc);
                friendRequests.Remove(acc);
                groups.Remove(acc);
                pendingMutualCalcs.Remove(acc);
                foreach (ObreZoUser user in users.Values)
                    user.familiarityInfo.Remove(acc);
            }
            urlRepository.RemoveUrlsOfAccount(acc);
        }

        public FirstTimeHandler.eFirstTimeState GetFirstTimeState(long acc)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                return myUser == null ? FirstTimeHandler.eFirstTimeState.NONE : myUser.firstTimeState;
            }
        }

        public void SetFirstTimeState(long acc, FirstTimeHandler.eFirstTimeState state)
        {
            lock (_lock)
                accountOrCreate(acc).firstTimeState = state;
        }

        /// <summary>
        /// The account's own profile. For an unknown account an empty profile that is not stored,
        /// since callers do not check for null.
        /// </summary>
        public ObreZoMyUser GetMyUser(long acc)
        {
            lock (_lock)
                return account(acc) ?? new ObreZoMyUser();
        }

        public void GetMyUserSession(long acc, out string accessToken)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                accessToken = myUser == null ? string.Empty : myUser.sessionData.accessToken;
            }
        }

        public void GetMyUserSession(long acc, out string sessionKey, out string sessionSecret)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                sessionKey = myUser == null ? string.Empty : myUser.sessionData.sessionKey;
                sessionSecret = myUser == null ? string.Empty : myUser.sessionData.sessionSecret;
            }
        }

        public void SetMyUserSession(long acc, string accessToken)
        {
            lock (_lock)
                accountOrCreate(acc).sessionData.accessToken = accessToken ?? string.Empty;
        }

        public Dictionary<long, string> GetAccessTokensByAccounts()
        {
            lock (_lock)
                return accounts.ToDictionary(a => a.Key, a => a.Value.sessionData.accessToken);
        }

        public void SetAuthorized(long acc, bool isAuthorized, bool isLoginSuccess)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                if (myUser == null)
                    return;
                myUser.isAuthorized = isAuthorized;
                myUser.isLoginSuccess = isLoginSuccess;
            }
        }

        /// <summary>
        /// Null when the account is unknown or was never authorized or refused.
        /// </summary>
        public bool? IsAuthorized(long acc, out bool isLoginSuccess)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                isLoginSuccess = myUser != null && myUser.isLoginSuccess;
                return myUser == null ? null : myUser.isAuthorized;
            }
        }

        public bool GetReScan(long acc)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                return myUser != null && myUser.reScan;
            }
        }

        /// <summary>
        /// Asks for a full scan of the account, which its poller makes at its next pass, or right
        /// after the pass that is running.
        /// </summary>
        public void SetReScan(long acc)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                if (myUser != null)
                    myUser.reScan = true;
            }
        }

        /// <summary>
        /// Records the start of a full scan as the account's scan time: the alerts found again
        /// during it are touched at that time (PolicyManager.isNewAlert), so the ones touched
        /// before it were not found again.
        /// </summary>
        public void SignalFullScanStart(long acc)
        {
            lock (_lock)
                accountOrCreate(acc).scanTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Records the end of a full scan and tells the interface, which reports the scan's
        /// results and offers to delete the alerts not found again. A scan that ended logged out
        /// did not complete: the rescan stays requested.
        /// </summary>
        public void SignalFullScanCompletion(long acc, bool stillLoggedOut)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                if (myUser == null || stillLoggedOut)
                    return;
                myUser.reScan = false;
            }
            try
            {
                UIPopulator.InvokeFullScanCompleted(true);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
        }

        public DateTime GetScanTime(long acc)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                return myUser == null ? DateTime.MinValue : myUser.scanTime;
            }
        }

        public List<KeyValuePair<long, DateTime>> GetAllAccountsScanTime()
        {
            lock (_lock)
                return accounts.Select(a => new KeyValuePair<long, DateTime>(a.Key, a.Value.scanTime)).ToList();
        }

        #endregion

        #region users

        /// <summary>
        /// Finds a contact or an account's own profile.
        /// </summary>
        public bool getUser(long uid, out ObreZoUser user)
        {
            lock (_lock)
            {
                user = findUser(uid);
                return user != null;
            }
        }

        private ObreZoUser findUser(long uid)
        {
            ObreZoUser user;
            if (users.TryGetValue(uid, out user))
                return user;
            return account(uid);
        }

        /// <summary>
        /// Creates an unknown contact as a stranger of the account. Returns null for ids that can
        /// not be a user.
        /// </summary>
        public ObreZoUser GetUserOrCreateNew(long acc, long uid)
        {
            if (uid == ObreZoUser.UNKNOWN_UID)
                return ObreZoUser.CreateUnknownUser();
            lock (_lock)
            {
                ObreZoUser user = findUser(uid);
                if (user == null && uid > 0)
                {
                    user = new ObreZoUser();
                    user.uid = uid;
                    user.isNew = true;
                    user.SetFamiliairty(acc, ObreZoFamiliarity.eFamiliartity.STRANGER);
                    users[uid] = user;
                }
                return user;
            }
        }

        /// <summary>
        /// Stores a contact as it is, also one with an id that GetUserOrCreateNew refuses.
        /// </summary>
        internal void appendUser(ObreZoUser user)
        {
            lock (_lock)
                users[user.uid] = user;
        }

        /// <summary>
        /// The contacts known to the account: all of them with includeNonFriends, else its
        /// friends only.
        /// </summary>
        public List<ObreZoUser> GetUsers(long acc, bool includeNonFriends)
        {
            lock (_lock)
                return users.Values.Where(u => includeNonFriends ? u.familiarityInfo.ContainsKey(acc) : u.IsFriend(acc)).ToList();
        }

        public List<ObreZoUser> GetUsers(IEnumerable<long> uids)
        {
            lock (_lock)
                return uids.Select(findUser).Where(u => u != null).ToList();
        }

        public string GetUserProfileUrl(long uid)
        {
            lock (_lock)
            {
                ObreZoUser user = findUser(uid);
                return user == null ? string.Empty : user.profileUrl;
            }
        }

        /// <summary>
        /// Name and picture file of each known uid.
        /// </summary>
        public void getUsernamesAndImagesFilenames(IEnumerable<long> uids, bool isBig, out Dictionary<long, KeyValuePair<string, string>> result)
        {
            result = new Dictionary<long, KeyValuePair<string, string>>();
            lock (_lock)
            {
                foreach (long uid in uids)
                {
                    ObreZoUser user = findUser(uid);
                    if (user != null)
                        result[uid] = new KeyValuePair<string, string>(user.name, imagePath(uid, userImageType(user), isBig));
                }
            }
        }

        public void markNewUsers(List<long> uids, bool isNew)
        {
            lock (_lock)
            {
                foreach (ObreZoUser user in GetUsers(uids))
                    user.isNew = isNew;
            }
        }

        private ObreZoFamiliarity familiarity(long acc, long uid, bool create)
        {
            ObreZoUser user = findUser(uid);
            if (user == null)
                return null;
            if (!user.familiarityInfo.ContainsKey(acc))
            {
                if (!create)
                    return null;
                user.SetFamiliairty(acc, ObreZoFamiliarity.eFamiliartity.STRANGER);
            }
            return user.familiarityInfo[acc];
        }

        /// <summary>
        /// Counts the activity on a known user that has a familiarity record for the account.
        /// </summary>
        public bool setUserActivity(long acc, long uid, ObreZoUserActivity.eActivitySource activitySource, DateTime activityTime)
        {
            lock (_lock)
            {
                ObreZoFamiliarity fam = familiarity(acc, uid, false);
                if (fam == null)
                    return false;
                fam._activity.Increment(activitySource, activityTime);
                return true;
            }
        }

        public void SetFriendlyAdult(long acc, long uid, bool isFriendlyAdult)
        {
            lock (_lock)
            {
                ObreZoFamiliarity fam = familiarity(acc, uid, isFriendlyAdult);
                if (fam != null)
                    fam.isFriendlyAdult = isFriendlyAdult;
            }
        }

        /// <summary>
        /// Creates the familiarity record if missing. The birthday is set too, because load works
        /// the estimated age out from it.
        /// </summary>
        public void SetEstimatedAge(long acc, long uid, int age)
        {
            lock (_lock)
            {
                ObreZoFamiliarity fam = familiarity(acc, uid, true);
                if (fam == null)
                    return;
                fam.haveEstimatedAge = true;
                ObreZoUser user = findUser(uid);
                user.ageInfo.estimatedAge = age;
                user.ageInfo.estimatedBirthday = ObreZoUserAge.getBirthdayByAge(age);
            }
        }

        #endregion

        #region friendships and clusters

        private ObreZoFriendshipList friendshipList(long acc)
        {
            ObreZoFriendshipList list;
            if (!friendships.TryGetValue(acc, out list))
            {
                list = new ObreZoFriendshipList();
                friendships[acc] = list;
            }
            return list;
        }

        public int NumOfMutualFriends(long uid)
        {
            return NumOfMutualFriends(FacebookThread.CurrentAccount, uid);
        }

        /// <summary>
        /// Uses the count cached on the familiarity record, and counts again when it is stale.
        /// </summary>
        public int NumOfMutualFriends(long acc, long uid)
        {
            lock (_lock)
            {
                ObreZoFamiliarity fam = familiarity(acc, uid, false);
                if (fam != null && fam.cachedNumOfMutualFriends >= 0)
                    return fam.cachedNumOfMutualFriends;
                HashSet<long> mutual;
                int count = friendshipList(acc).getFriends().TryGetValue(uid, out mutual) ? mutual.Count : 0;
                if (fam != null)
                    fam.cachedNumOfMutualFriends = count;
                return count;
            }
        }

        /// <summary>
        /// The account's mutual-friend graph: each uid with the uids it is connected to.
        /// </summary>
        public Dictionary<long, HashSet<long>> GetFriends(long acc)
        {
            lock (_lock)
                return friendshipList(acc).getFriends().ToDictionary(f => f.Key, f => new HashSet<long>(f.Value));
        }

        /// <summary>
        /// The known users connected to uid in the account's graph, that is the mutual friends of
        /// the account and uid.
        /// </summary>
        public List<ObreZoUser> GetFriends(long acc, long uid)
        {
            lock (_lock)
            {
                HashSet<long> mutual;
                if (!friendshipList(acc).getFriends().TryGetValue(uid, out mutual))
                    return new List<ObreZoUser>();
                return GetUsers(mutual);
            }
        }

        /// <summary>
        /// Relations come as "uid->uid" and are stored as connected pairs.
        /// </summary>
        public void AddFriendshipRelations(long acc, long uid, HashSet<string> relations)
        {
            lock (_lock)
            {
                ObreZoFriendshipList list = friendshipList(acc);
                foreach (string relation in relations)
                {
                    string[] pair = relation.Split(new string[] { "->" }, StringSplitOptions.None);
                    bool isNew;
                    list.Add(long.Parse(pair[0]), long.Parse(pair[1]), out isNew);
                }
                foreach (ObreZoUser user in users.Values)
                    user.CleanCacheNumOfMutualFriends();
            }
        }

        /// <summary>
        /// Each given uid keeps only the connections in its new set.
        /// </summary>
        public void RemoveFormerFriends(long acc, Dictionary<long, HashSet<long>> mutualFriends)
        {
            lock (_lock)
            {
                ObreZoFriendshipList list = friendshipList(acc);
                foreach (KeyValuePair<long, HashSet<long>> entry in mutualFriends)
                {
                    HashSet<long> connected;
                    if (!list.getFriends().TryGetValue(entry.Key, out connected))
                        continue;
                    foreach (long former in connected.Where(f => !entry.Value.Contains(f)).ToList())
                        list.Remove(entry.Key, former);
                }
                foreach (ObreZoUser user in users.Values)
                    user.CleanCacheNumOfMutualFriends();
            }
        }

        public void updateUsersWithNoMutualFriends(long acc, HashSet<long> uids)
        {
            lock (_lock)
            {
                foreach (long uid in uids)
                {
                    ObreZoFamiliarity fam = familiarity(acc, uid, false);
                    if (fam != null)
                        fam.cachedNumOfMutualFriends = 0;
                }
            }
        }

        public void MarkMutualCalcInit(long acc, int pending)
        {
            lock (_lock)
                pendingMutualCalcs[acc] = pending;
        }

        /// <summary>
        /// A failed request counts as finished; true when it was the last outstanding one.
        /// </summary>
        public bool MarkMutualCalcError(long acc)
        {
            return MarkMutualCalcEnd(acc);
        }

        /// <summary>
        /// True for the request that finishes the account's outstanding ones.
        /// </summary>
        public bool MarkMutualCalcEnd(long acc)
        {
            lock (_lock)
            {
                int pending;
                if (!pendingMutualCalcs.TryGetValue(acc, out pending) || pending <= 0)
                    return false;
                pendingMutualCalcs[acc] = --pending;
                return pending == 0;
            }
        }

        private Dictionary<string, ObreZoCluster> clusterSet(long acc, ObreZoCluster.eClusterType clusterType)
        {
            Dictionary<ObreZoCluster.eClusterType, Dictionary<string, ObreZoCluster>> byType;
            if (!clusters.TryGetValue(acc, out byType))
                clusters[acc] = byType = new Dictionary<ObreZoCluster.eClusterType, Dictionary<string, ObreZoCluster>>();
            Dictionary<string, ObreZoCluster> set;
            if (!byType.TryGetValue(clusterType, out set))
                byType[clusterType] = set = new Dictionary<string, ObreZoCluster>();
            return set;
        }

        /// <summary>
        /// A copy of the account's clusters of that type, keyed by name; empty when there are none.
        /// </summary>
        public Dictionary<string, ObreZoCluster> GetClusters(long acc, ObreZoCluster.eClusterType clusterType)
        {
            lock (_lock)
                return new Dictionary<string, ObreZoCluster>(clusterSet(acc, clusterType));
        }

        /// <summary>
        /// All the account's clusters, of every type.
        /// </summary>
        public IEnumerable<ObreZoCluster> GetClusters(long acc)
        {
            lock (_lock)
            {
                Dictionary<ObreZoCluster.eClusterType, Dictionary<string, ObreZoCluster>> byType;
                if (!clusters.TryGetValue(acc, out byType))
                    return new List<ObreZoCluster>();
                return byType.Values.SelectMany(set => set.Values).ToList();
            }
        }

        public void SetClusters(long acc, Dictionary<string, ObreZoCluster> newClusters, ObreZoCluster.eClusterType clusterType)
        {
            lock (_lock)
            {
                Dictionary<string, ObreZoCluster> set = clusterSet(acc, clusterType);
                set.Clear();
                foreach (KeyValuePair<string, ObreZoCluster> cluster in newClusters)
                    set[cluster.Key] = cluster.Value;
            }
        }

        public bool isUserDetached(long acc, long uid, ObreZoCluster.eClusterType clusterType)
        {
            lock (_lock)
                return !clusterSet(acc, clusterType).Values.Any(c => c.members.ContainsKey(uid));
        }

        /// <summary>
        /// The account's friends who share its family name.
        /// </summary>
        public HashSet<long> GetPotentialFamily(long acc)
        {
            lock (_lock)
            {
                ObreZoMyUser myUser = account(acc);
                if (myUser == null || string.IsNullOrEmpty(myUser.familyName))
                    return new HashSet<long>();
                return new HashSet<long>(users.Values.Where(u => u.uid != acc && u.IsFriend(acc) &&
                    string.Equals(u.familyName, myUser.familyName, StringComparison.OrdinalIgnoreCase)).Select(u => u.uid));
            }
        }

        private List<ObreZoFriendRequest> requestList(long acc)
        {
            List<ObreZoFriendRequest> list;
            if (!friendRequests.TryGetValue(acc, out list))
                friendRequests[acc] = list = new List<ObreZoFriendRequest>();
            return list;
        }

        /// <summary>
        /// Adds the request, or replaces the account's earlier one from the same user.
        /// </summary>
        public void appendFriendRequest(long acc, ObreZoFriendRequest request)
        {
            lock (_lock)
            {
                List<ObreZoFriendRequest> list = requestList(acc);
                list.RemoveAll(r => r.strangerUid == request.strangerUid);
                list.Add(request);
            }
        }

        private Dictionary<long, ObreZoGroup> groupSet(long acc)
        {
            Dictionary<long, ObreZoGroup> set;
            if (!groups.TryGetValue(acc, out set))
                groups[acc] = set = new Dictionary<long, ObreZoGroup>();
            return set;
        }

        /// <summary>
        /// Adds the account's group, or replaces the one with the same gid.
        /// </summary>
        public void appendGroup(long acc, ObreZoGroup group)
        {
            lock (_lock)
                groupSet(acc)[group.gid] = group;
        }

        public bool IsRequestingFriendship(long acc, long uid)
        {
            lock (_lock)
                return requestList(acc).Any(r => r.strangerUid == uid && r.isIncoming);
        }

        #endregion

        #region apps

        /// <summary>
        /// Blocking is a policy matter kept by PolicyManager; the store holds no blocked state, so
        /// every app is returned either way.
        /// </summary>
        public List<SelvaZolication> getApps(bool includeBlocked)
        {
            lock (_lock)
                return apps.Values.ToList();
        }

        /// <summary>
        /// Adds the app, or replaces the one with the same appID.
        /// </summary>
        public void appendApp(SelvaZolication app)
        {
            lock (_lock)
                apps[app.appID] = app;
        }

        public void deleteApp(SelvaZolication app)
        {
            lock (_lock)
                apps.Remove(app.appID);
        }

        public int countApps()
        {
            lock (_lock)
                return apps.Count;
        }

        #endregion

        #region images

        private static string imageKey(long id, bool isBig)
        {
            return id.ToString() + (isBig ? "L" : "S");
        }

        private static eObjectType userImageType(ObreZoUser user)
        {
            return user.gender == eGender.FEMALE ? eObjectType.USER_FEMALE : eObjectType.USER;
        }

        private static string placeholder(eObjectType type, bool isBig)
        {
            if (type == eObjectType.USER_FEMALE)
                return ObreZoImage.ImagesFolder + (isBig ? "big_no_image_female.gif" : "sqr_female.gif");
            return ObreZoImage.ImagesFolder + (isBig ? "big_no_image.gif" : "square_no_image.bmp");
        }

        /// <summary>
        /// Records a downloaded (or failed) picture.
        /// </summary>
        internal void appendImage(ObreZoImage image)
        {
            lock (_lock)
                images[imageKey(image.id, image.isBigger)] = image;
        }

        /// <summary>
        /// Gives the stored remote URL of the picture, and returns its local path.
        /// </summary>
        public string getImageAndURL(long id, eObjectType type, bool isBig, out string url)
        {
            lock (_lock)
            {
                ObreZoImage image;
                url = images.TryGetValue(imageKey(id, isBig), out image) ? image.imgURL : string.Empty;
                return imagePath(id, type, isBig);
            }
        }

        /// <summary>
        /// The downloaded picture file, or a placeholder.
        /// </summary>
        public string getImagePath(long uid, eObjectType type, bool isBig)
        {
            lock (_lock)
                return imagePath(uid, type, isBig);
        }

        private string imagePath(long id, eObjectType type, bool isBig)
        {
            ObreZoImage image;
            if (images.TryGetValue(imageKey(id, isBig), out image) && !string.IsNullOrEmpty(image.fileName))
                return ObreZoImage.ImagesFolder + image.fileName;
            return placeholder(type, isBig);
        }

        /// <summary>
        /// Forgets a picture file that could not be shown, so it is downloaded again, and returns
        /// the placeholder.
        /// </summary>
        public string ResetImage(long uid, bool large)
        {
            lock (_lock)
            {
                ObreZoImage image;
                if (images.TryGetValue(imageKey(uid, large), out image))
                    image.fileName = string.Empty;
                ObreZoUser user = findUser(uid);
                return placeholder(user == null ? eObjectType.USER : userImageType(user), large);
            }
        }

        /// <summary>
        /// Downloads again, outside the lock, every picture whose file is missing.
        /// </summary>
        public void handleUndownloadedImages()
        {
            List<ObreZoImage> pending;
            lock (_lock)
                pending = images.Values.Where(i => !string.IsNullOrEmpty(i.imgURL) &&
                    (string.IsNullOrEmpty(i.fileName) || !File.Exists(ObreZoImage.ImagesFolder + i.fileName))).ToList();
            foreach (ObreZoImage image in pending)
                image.loadImage(false);
        }

        #endregion
    }
}
