using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Facebook.Rest;
using Facebook.Schema;
using Facebook.Utility;

namespace SelvaZo
{
    /// <summary>
    /// Scans one account: the account holder's profile, the friends and the profiles that changed
    /// (all of them on a rescan), the posts and comments on the wall, the messages, friend
    /// requests and groups with the people behind them, and the apps and links the texts carry.
    /// What it finds is stored in the repository and handed to Inspector.
    /// </summary>
    public class FacebookDataHandler
    {
        public bool isReScan;
        private FacebookThread owner;
        private DataRepository repository;
        // Texts up to this time were handled by an earlier scan of this run.
        private DateTime lastDate;

        private const string USER_FIELDS = "uid, name, first_name, sex, pic_square, pic_big, profile_url, birthday_date, " +
            "locale, current_location, hometown_location, hs_info, education_history, work_history";
        private static XmlSerializer userSerializer = new XmlSerializer(typeof(user));

        public FacebookDataHandler(FacebookThread owner, DataRepository repository)
        {
            this.owner = owner;
            this.repository = repository;
            isReScan = false;
            lastDate = DateTime.MinValue;
        }

        /// <summary>
        /// Reads the account holder's own profile into the stored account; isBig fetches the big
        /// picture instead of the small one.
        /// </summary>
        public bool getMyUserInfo(bool isBig)
        {
            try
            {
                long accountID = owner.accountID;
                List<KeyValuePair<Dictionary<string, string>, user>> rows = queryUsers(new Api(owner.getSession()), new long[] { accountID });
                if (rows.Count == 0)
                    return false;
                ObreZoMyUser myUser = repository.GetMyUser(accountID);
                updateUser(myUser, rows[0].Key, rows[0].Value, isBig);
                myUser.SetFamiliairty(accountID, ObreZoFamiliarity.eFamiliartity.SELF);
                return true;
            }
            catch (Exception ex)
            {
                handleError(ex);
            }
            return false;
        }

        /// <summary>
        /// One scan of the account. Returns false when the social network could not be read.
        /// </summary>
        public bool getDataFromFacebook()
        {
            long accountID = owner.accountID;
            try
            {
                FacebookThread.facebookResults.setStatus("Retrieving news and profile data.");
                if (!getMyUserInfo(false))
                    return false;
                if (isReScan)
                    repository.SignalFullScanStart(accountID);

                Api api = new Api(owner.getSession());
                ObreZoAccountPolicy accountPolicy = FacebookThread.policyManager.GetAccountPolicy(accountID, true);
                Inspector inspector = new Inspector(accountID);

                // Friends, and the profiles that changed since they were stored
                HashSet<long> friends = new HashSet<long>();
                foreach (Dictionary<string, string> row in select(api, "uid2", "friend", "uid1=" + accountID))
                    friends.Add(getLong(row, "uid2"));
                Dictionary<long, DateTime> updateTimes = new Dictionary<long, DateTime>();
                if (friends.Count > 0)
                    FacebookUtils.loadUsersProfileUpdateTime(api.Fql.Query("SELECT uid, profile_update_time FROM user WHERE uid IN (" +
                        string.Join(",", friends) + ")"), out updateTimes);

                HashSet<long> newFriends = new HashSet<long>();
                List<long> changedUsers = new List<long>();
                foreach (long uid in friends)
                {
                    ObreZoUser storedUser;
                    if (!repository.getUser(uid, out storedUser) || storedUser == null || !storedUser.IsFriend(accountID))
                        newFriends.Add(uid);
                    if (isReScan || newFriends.Contains(uid) ||
                        isProfileChanged(storedUser, accountID, updateTimes.ContainsKey(uid) ? updateTimes[uid] : DateTime.MaxValue))
                        changedUsers.Add(uid);
                }
                foreach (ObreZoUser friend in storeUsers(api, changedUsers, accountID, ObreZoFamiliarity.eFamiliartity.FRIEND, updateTimes))
                {
                    friend.isNew = newFriends.Contains(friend.uid);
                    inspector.inspectAge(friend, accountPolicy);
                }
                foreach (ObreZoUser formerFriend in repository.GetUsers(accountID, false))
                {
                    if (formerFriend.IsFriend(accountID) && !friends.Contains(formerFriend.uid))
                        formerFriend.SetFamiliairty(accountID, ObreZoFamiliarity.eFamiliartity.FORMER_FRIEND);
                }

                // Texts since the last scan, the people behind them and the apps they came from
                FacebookThread.facebookResults.setStatus("Getting Data...");
                string since = FacebookUtils.getTime(lastDate).ToString();
                DateTime newest = lastDate;
                Dictionary<long, ObreZoUserActivity> usersFound = new Dictionary<long, ObreZoUserActivity>();
                HashSet<long> contacts = new HashSet<long>();
                Dictionary<string, DateTime> ownPosts = new Dictionary<string, DateTime>();
                foreach (Dictionary<string, string> row in select(api, "post_id, source_id, actor_id, message, created_time, app_id", "stream",
                    "(source_id=" + accountID + " OR actor_id=" + accountID + ") AND created_time>" + since))
                {
                    DateTime time = getTime(row, "created_time", ref newest);
                    long actorID = getLong(row, "actor_id");
                    // someone writing on the account's wall, or the account writing on another's
                    if (actorID != accountID)
                        addActivity(accountID, actorID, ObreZoUserActivity.eActivitySource.WALL_DIRECT, time, usersFound, contacts);
                    else
                    {
                        ownPosts[getText(row, "post_id")] = time;
                        addActivity(accountID, getLong(row, "source_id"), ObreZoUserActivity.eActivitySource.POST_TARGET, time, usersFound, contacts);
                    }
                    handleText(accountID, actorID, getText(row, "message"), time, inspector, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL);
                    if (getLong(row, "app_id") > 0)
                    {
                        app_info app = new app_info();
                        app.app_id = getLong(row, "app_id");
                        SelvaZosHandler.handleApp(app);
                    }
                }
                foreach (Dictionary<string, string> row in select(api, "fromid, text, time", "comment",
                    "post_id IN (SELECT post_id FROM stream WHERE source_id=" + accountID + ") AND time>" + since))
                {
                    DateTime time = getTime(row, "time", ref newest);
                    addActivity(accountID, getLong(row, "fromid"), ObreZoUserActivity.eActivitySource.POST_COMMENT_SOURCE_DIRECT, time, usersFound, contacts);
                    handleText(accountID, getLong(row, "fromid"), getText(row, "text"), time, inspector, ObreZoAlertSubType.VERBAL_ABUSE_ON_COMMENT);
                }
                if (ownPosts.Count > 0)
                {
                    foreach (Dictionary<string, string> row in select(api, "post_id, user_id", "like", "post_id IN ('" + string.Join("','", ownPosts.Keys) + "')"))
                        addActivity(accountID, getLong(row, "user_id"), ObreZoUserActivity.eActivitySource.POST_LIKE_DIRECT, ownPosts[getText(row, "post_id")], usersFound, contacts);
                }
                foreach (Dictionary<string, string> row in select(api, "author_id, recipient_id, body, created_time", "message",
                    "(author_id=" + accountID + " OR recipient_id=" + accountID + ") AND created_time>" + since))
                {
                    DateTime time = getTime(row, "created_time", ref newest);
                    long authorID = getLong(row, "author_id");
                    if (authorID == accountID)
                        addActivity(accountID, getLong(row, "recipient_id"), ObreZoUserActivity.eActivitySource.OUTBOX, time, usersFound, contacts);
                    else
                        addActivity(accountID, authorID, ObreZoUserActivity.eActivitySource.INBOX_SOURCE, time, usersFound, contacts);
                    handleText(accountID, authorID, getText(row, "body"), time, inspector, ObreZoAlertSubType.VERBAL_ABUSE_ON_INBOX);
                }
                foreach (Dictionary<string, string> row in select(api, "uid_from, time", "friend_request", "uid_to=" + accountID + " AND time>" + since))
                {
                    DateTime time = getTime(row, "time", ref newest);
                    addActivity(accountID, getLong(row, "uid_from"), ObreZoUserActivity.eActivitySource.FRIEND_REQUEST, time, usersFound, contacts);
                    repository.appendFriendRequest(accountID, new ObreZoFriendRequest { strangerUid = getLong(row, "uid_from"), isIncoming = true });
                }
                handleGroups(api, accountID, usersFound, contacts);
                SelvaZosHandler.handleApps(api);

                // People who are not friends: the new ones are stored with what they did
                contacts.ExceptWith(friends);
                foreach (ObreZoUser stranger in storeUsers(api, new List<long>(usersFound.Keys), accountID, ObreZoFamiliarity.eFamiliartity.STRANGER, null))
                {
                    stranger.familiarityInfo[accountID]._activity.AddActivity(usersFound[stranger.uid]);
                }
                foreach (long uid in contacts)
                {
                    ObreZoUser stranger;
                    if (repository.getUser(uid, out stranger) && stranger != null)
                        inspector.inspectStrangerInteraction(stranger, accountPolicy);
                }

                if (newFriends.Count > 0)
                    new AsynchSocialCirclesBuilder(newFriends, accountID).Start();
                lastDate = newest;
                return true;
            }
            catch (Exception ex)
            {
                handleError(ex);
            }
            return false;
        }

        /// <summary>
        /// A profile is read again when it was never stored for this account or the social network
        /// reports a change after the stored time.
        /// </summary>
        internal static bool isProfileChanged(ObreZoUser storedUser, long accountID, DateTime profileUpdateTime)
        {
            return storedUser == null || !storedUser.familiarityInfo.ContainsKey(accountID) ||
                storedUser.familiarityInfo[accountID].updateTime < FacebookUtils.getTime(profileUpdateTime);
        }

        private void handleGroups(Api api, long accountID, Dictionary<long, ObreZoUserActivity> usersFound, HashSet<long> contacts)
        {
            List<Dictionary<string, string>> rows = select(api, "gid, name, creator, group_type, group_subtype, privacy, description, recent_news, " +
                "update_time, pic_small, website", "group", "gid IN (SELECT gid FROM group_member WHERE uid=" + accountID + ")");
            int count = 0;
            foreach (Dictionary<string, string> row in rows)
            {
                ObreZoGroup group = new ObreZoGroup();
                group.gid = getLong(row, "gid");
                group.name.text = getText(row, "name");
                group.creatorUid = getLong(row, "creator");
                group.groupType = getText(row, "group_type");
                group.groupSubtype = getText(row, "group_subtype");
                group.privacyType = getText(row, "privacy");
                group.description.text = getText(row, "description");
                group.recentNews.text = getText(row, "recent_news");
                group.website.text = getText(row, "website");
                group.updateTime = FacebookUtils.getTime(getLong(row, "update_time"));
                group.smallImageUrl = getText(row, "pic_small");

                FacebookResults.ProgressInfo progress = new FacebookResults.ProgressInfo();
                progress.progress = ++count;
                progress.downloads = rows.Count;
                progress.currentDownload = group.name.text;
                FacebookThread.facebookResults.setStatus(null, progress);

                HashSet<string> urls = new HashSet<string>();
                group.extractUrls(ref urls);
                foreach (string url in urls)
                {
                    long urlID;
                    repository.urlRepository.appendUrl(accountID, url, eObjectType.GROUP, group.gid, group.updateTime, string.Empty, string.Empty, out urlID);
                }
                FacebookUtils.handleImage(group.gid, eObjectType.GROUP, false, group.smallImageUrl);
                repository.appendGroup(accountID, group);
                if (group.updateTime > lastDate)
                    addActivity(accountID, group.creatorUid, ObreZoUserActivity.eActivitySource.GROUP_CREATOR, group.updateTime, usersFound, contacts);
            }
        }

        /// <summary>
        /// Reads the profiles of uids and stores them for the account with the given familiarity;
        /// updateTimes (may be null) gives the time of each profile.
        /// </summary>
        private List<ObreZoUser> storeUsers(Api api, List<long> uids, long accountID, ObreZoFamiliarity.eFamiliartity familiarity,
            Dictionary<long, DateTime> updateTimes)
        {
            List<ObreZoUser> users = new List<ObreZoUser>();
            foreach (KeyValuePair<Dictionary<string, string>, user> row in queryUsers(api, uids))
            {
                ObreZoUser zoUser = repository.GetUserOrCreateNew(accountID, getLong(row.Key, "uid"));
                if (zoUser == null)
                    continue;
                updateUser(zoUser, row.Key, row.Value, false);
                zoUser.SetFamiliairty(accountID, familiarity);
                if (updateTimes != null && updateTimes.ContainsKey(zoUser.uid))
                    zoUser.familiarityInfo[accountID].updateTime = FacebookUtils.getTime(updateTimes[zoUser.uid]);
                users.Add(zoUser);
            }
            return users;
        }

        /// <summary>
        /// The user rows of uids, each with its typed form for the age rules.
        /// </summary>
        private static List<KeyValuePair<Dictionary<string, string>, user>> queryUsers(Api api, IEnumerable<long> uids)
        {
            List<KeyValuePair<Dictionary<string, string>, user>> result = new List<KeyValuePair<Dictionary<string, string>, user>>();
            string ids = string.Join(",", uids);
            if (ids == string.Empty)
                return result;
            List<Dictionary<string, string>> rows;
            api.Fql.UseJson = false;
            string xml = api.Fql.Query("SELECT " + USER_FIELDS + " FROM user WHERE uid IN (" + ids + ")");
            FacebookUtils.loadResults(xml, "user", fieldSet(USER_FIELDS), out rows);
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            XmlNodeList nodes = xmldoc.GetElementsByTagName("user");
            for (int i = 0; i < rows.Count; i++)
                result.Add(new KeyValuePair<Dictionary<string, string>, user>(rows[i],
                    (user)userSerializer.Deserialize(new XmlNodeReader(nodes[i]))));
            return result;
        }

        /// <summary>
        /// Copies a user row onto a stored user: names, gender, locations, schools, jobs and the
        /// ages worked out from them, and the picture.
        /// </summary>
        private static void updateUser(ObreZoUser zoUser, Dictionary<string, string> row, user u, bool isBig)
        {
            zoUser.firstName = getText(row, "first_name");
            zoUser.name = getText(row, "name");
            zoUser.gender = getText(row, "sex") == "female" ? eGender.FEMALE : (getText(row, "sex") == "male" ? eGender.MALE : eGender.UNKNOWN);
            zoUser.profileUrl = getText(row, "profile_url");
            if (u.current_location != null && u.current_location.country != null)
                zoUser.locationCurrent.country = u.current_location.country;
            if (u.hometown_location != null && u.hometown_location.country != null)
                zoUser.locationHometown.country = u.hometown_location.country;
            zoUser.companies.list.Clear();
            zoUser.education.list.Clear();
            FacebookUtils.calculateAge(u, ref zoUser.ageInfo, zoUser.companies, zoUser.education);
            FacebookUtils.handleImage(zoUser, true, isBig, getText(row, isBig ? "pic_big" : "pic_square"));
        }

        /// <summary>
        /// Counts what a contact did; contacts not stored yet are gathered in usersFound.
        /// </summary>
        private static void addActivity(long accountID, long uid, ObreZoUserActivity.eActivitySource source, DateTime time,
            Dictionary<long, ObreZoUserActivity> usersFound, HashSet<long> contacts)
        {
            if (uid <= 0 || uid == accountID)
                return;
            contacts.Add(uid);
            ObreZoUserActivity.setActivity(accountID, uid, usersFound, source, time);
        }

        /// <summary>
        /// Hands a text to Inspector and stores the links in it under its author.
        /// </summary>
        private void handleText(long accountID, long authorID, string text, DateTime time, Inspector inspector, ObreZoAlertSubType subType)
        {
            if (string.IsNullOrEmpty(text))
                return;
            inspector.inspectText(authorID, new ObreZoTextObject("message", text), subType, string.Empty);
            List<string> urls = new List<string>();
            FacebookUtils.extractUrls(text, false, ref urls);
            foreach (string url in urls)
            {
                long urlID;
                repository.urlRepository.appendUrl(accountID, url, eObjectType.USER, authorID, time, string.Empty, text, out urlID);
            }
        }

        /// <summary>
        /// Traces the error; an invalid session (190) is counted by the owner, which stops using
        /// the account after three.
        /// </summary>
        private void handleError(Exception ex)
        {
            Tracer.Debug(ex);
            FacebookException fex = ex as FacebookException;
            if (fex != null && fex.ErrorCode == 190)
                owner.InvalidSessionCounter++;
        }

        // The rows of one table; their elements are named after the table.
        private static List<Dictionary<string, string>> select(Api api, string fields, string table, string where)
        {
            List<Dictionary<string, string>> rows;
            api.Fql.UseJson = false;
            FacebookUtils.loadResults(api.Fql.Query("SELECT " + fields + " FROM " + table + " WHERE " + where), table, fieldSet(fields), out rows);
            return rows;
        }

        private static HashSet<string> fieldSet(string fields)
        {
            return new HashSet<string>(fields.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        // The time of a row's column, also kept in newest when it is later.
        private static DateTime getTime(Dictionary<string, string> row, string field, ref DateTime newest)
        {
            DateTime time = FacebookUtils.getTime(getLong(row, field));
            if (time > newest)
                newest = time;
            return time;
        }

        private static string getText(Dictionary<string, string> row, string field)
        {
            return row.ContainsKey(field) ? row[field] : string.Empty;
        }

        private static long getLong(Dictionary<string, string> row, string field)
        {
            long value;
            long.TryParse(getText(row, field), out value);
            return value;
        }
    }
}
