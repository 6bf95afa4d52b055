using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SelvaZo;
using Xunit;

public class DataTests : IDisposable
{
    const long Acc1 = 1001, Acc2 = 1002;
    static readonly string file = FacebookThread.Path + "repository.xml";
    readonly Dictionary<string, byte[]> oldFiles = new Dictionary<string, byte[]>();

    public DataTests()
    {
        LicenseHelper.Start();
        foreach (string name in new[] { file, file + Tags.BackupPostFix, AppGeneralInfo.DataFolder() + Tags.PolicyFile })
        {
            oldFiles[name] = File.Exists(name) ? File.ReadAllBytes(name) : null;
            File.Delete(name);
        }
    }

    // the user's store is put back as it was
    public void Dispose()
    {
        foreach (KeyValuePair<string, byte[]> old in oldFiles)
        {
            if (old.Value == null)
                File.Delete(old.Key);
            else
                File.WriteAllBytes(old.Key, old.Value);
        }
    }

    static DataRepository SavedRepository()
    {
        DataRepository repo = new DataRepository();
        foreach (long acc in new[] { Acc1, Acc2 })
        {
            repo.SetMyUserSession(acc, "token" + acc);
            repo.SetFirstTimeState(acc, FirstTimeHandler.eFirstTimeState.DONE);
            repo.GetUserOrCreateNew(acc, acc + 1000).SetFamiliairty(acc, ObreZoFamiliarity.eFamiliartity.FRIEND);
        }
        repo.GetMyUser(Acc1).firstName = "Ann";
        repo.GetMyUser(Acc1).name = "Ann Lee";
        repo.AddFriendshipRelations(Acc1, 2001, new HashSet<string> { "2001->2002" });
        ObreZoCluster cluster = new ObreZoCluster { name = "school", clusterType = ObreZoCluster.eClusterType.CONNECTED };
        cluster.append(2001);
        repo.SetClusters(Acc1, new Dictionary<string, ObreZoCluster> { { cluster.name, cluster } }, cluster.clusterType);
        repo.appendApp(new SelvaZolication { appID = 77 });
        ObreZoUrl link = new ObreZoUrl { url = "http://example.org/a", isMalicious = true, firstTime = DateTime.UtcNow };
        link.dictUIDs[2001] = new ObreZoURLContext { id = 2001, accountID = Acc1, idType = StringEnum.GetStringValue(EN_STRINGS.STRING_UID) };
        repo.urlRepository.AppendSampleUrl(link);
        Assert.True(repo.save());
        return repo;
    }

    [Fact]
    public void A_saved_repository_reloads_whole()
    {
        SavedRepository();
        DataRepository repo = new DataRepository();
        Assert.True(repo.load());

        Assert.Equal(new List<long> { Acc1, Acc2 }, repo.GetAccountsID());
        string token;
        repo.GetMyUserSession(Acc2, out token);
        Assert.Equal("token" + Acc2, token);
        Assert.Equal("Lee", repo.GetMyUser(Acc1).familyName);
        Assert.Equal(FirstTimeHandler.eFirstTimeState.DONE, repo.GetFirstTimeState(Acc1));
        Assert.Single(repo.GetUsers(Acc1, false));
        Assert.Equal(2001, repo.GetUsers(Acc1, false)[0].uid);
        Assert.Equal(2002, repo.GetUsers(Acc2, false)[0].uid);
        Assert.Equal(new HashSet<long> { 2002 }, repo.GetFriends(Acc1)[2001]);
        Assert.True(repo.GetClusters(Acc1, ObreZoCluster.eClusterType.CONNECTED)["school"].members.ContainsKey(2001));
        Assert.Equal(77, repo.getApps(false)[0].appID);
        Assert.True(repo.urlRepository.isMalicousUrl("http://example.org/a"));
    }

    [Fact]
    public void Nested_objects_reload_by_their_type_tags()
    {
        ObreZoCluster cluster = new ObreZoCluster { name = "team" };
        cluster.append(7);
        ObreZoUser user = new ObreZoUser { uid = 5 };
        user.SetFamiliairty(Acc1, ObreZoFamiliarity.eFamiliartity.FORMER_FRIEND);
        XmlDocument doc = new XmlDocument();
        XmlNode clusterNode, userNode;
        Assert.True(cluster.save(doc, out clusterNode));
        Assert.True(user.save(doc, out userNode));

        ObreZoCluster loadedCluster = new ObreZoCluster();
        ObreZoUser loadedUser = new ObreZoUser();
        Assert.True(loadedCluster.load(doc, clusterNode), loadedCluster.getError());
        Assert.True(loadedUser.load(doc, userNode), loadedUser.getError());
        Assert.True(loadedCluster.members.ContainsKey(7));
        Assert.True(loadedUser.IsFormerFriend(Acc1));
    }

    [Fact]
    public void A_damaged_file_is_replaced_by_its_backup()
    {
        SavedRepository();
        File.WriteAllText(file, "damaged");
        DataRepository repo = new DataRepository();
        Assert.True(repo.load());
        Assert.Equal(2, repo.CountAccounts());
        Assert.True(repo.IsProtectedAccount(Acc2));
    }

    [Fact]
    public void Friendship_relations_keep_only_the_current_mutual_friends()
    {
        DataRepository repo = new DataRepository();
        repo.AddFriendshipRelations(Acc1, 1, new HashSet<string> { "1->2", "1->3" });
        Assert.Equal(new HashSet<long> { 1 }, repo.GetFriends(Acc1)[2]);
        Assert.Equal(2, repo.NumOfMutualFriends(Acc1, 1));

        repo.RemoveFormerFriends(Acc1, new Dictionary<long, HashSet<long>> { { 1, new HashSet<long> { 3 } } });
        Assert.Equal(new HashSet<long> { 3 }, repo.GetFriends(Acc1)[1]);
        Assert.Empty(repo.GetFriends(Acc1)[2]);
    }

    // The demo's data, as MainWindow opens it. Its alerts go through PolicyManager.Notify, which
    // names UIUser (WPF), so under Mono they are not stored and are not checked here.
    [Fact]
    public void The_demo_creates_the_sample_account_once_with_its_contacts_pictures_policy_and_link()
    {
        long sample = ObreZoUser.SAMPLE_ACCOUNT_UID;
        try
        {
            FacebookThread.repository.DeleteAccount(sample);
            SampleAccount.CreateOnce();
            FacebookThread.repository.GetMyUser(sample).firstName = "kept";
            SampleAccount.CreateOnce();
            Assert.Equal("kept", FacebookThread.repository.GetMyUser(sample).firstName);

            DataRepository repo = new DataRepository();
            Assert.True(repo.load());
            Assert.InRange(repo.GetMyUser(sample).ageInfo.realAge, 1, 17);
            Assert.Equal(4, repo.GetUsers(sample, true).Count);
            Assert.Equal(3, repo.GetUsers(sample, false).Count);
            Assert.Single(repo.GetFriends(sample, sample - 2));
            Assert.Equal(ObreZoImage.ImagesFolder + "sample_account_large.png", repo.getImagePath(sample, eObjectType.USER_FEMALE, true));
            Assert.Equal(ObreZoImage.ImagesFolder + "sample_male_2_square.png", repo.getImagePath(sample - 4, eObjectType.USER, false));
            Assert.True(repo.urlRepository.isMalicousUrl("http://sample.example/free-gift"));

            // a minor's policy, with no type left scanning
            ObreZoAccountPolicy policy = FacebookThread.policyManager.GetAccountPolicy(sample);
            Assert.Equal(ObreZoAccountPolicy.ePolicyAction.DETECT, policy.getAction(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.NONE).policyAction);
            Assert.False(FacebookThread.policyManager.IsScanningState(sample, ObreZoAlertType.VERBAL_ABUSE));
        }
        finally
        {
            FacebookThread.policyManager.DeleteAccountAndUserPolicies(sample, new List<long>());
            FacebookThread.repository.DeleteAccount(sample);
        }
    }

    // ObreZoUser with its fields staged as save stages them, for compare
    class StagedUser : ObreZoUser
    {
        public StagedUser Staged() { updateDataToXml(); return this; }
    }

    [Fact]
    public void Compare_reports_attributes_found_on_either_side_only()
    {
        List<DataChange> changes = new List<DataChange>();
        new StagedUser { uid = 5, name = "Ann" }.Staged().compare("user", new StagedUser { uid = 5, profileUrl = "p.png" }.Staged(), ref changes);
        Assert.Contains(changes, c => c.field == "name" && c.action == DataChange.eChangeAction.DELETED);
        Assert.Contains(changes, c => c.field == "profile_pic" && c.action == DataChange.eChangeAction.ADDED);
    }

    [Fact]
    public void Users_with_the_same_uid_are_one_key_and_keep_a_surname_that_starts_with_the_first_name()
    {
        Assert.Contains(new ObreZoUser { uid = 5 }, new HashSet<ObreZoUser> { new ObreZoUser { uid = 5 } });
        ObreZoUser user = new ObreZoUser { firstName = "Ann" };
        user.name = "Ann Annton";
        Assert.Equal("Annton", user.familyName);
    }

    [Fact]
    public void A_group_reloads_its_privacy_type()
    {
        XmlDocument doc = new XmlDocument();
        XmlNode node;
        Assert.True(new ObreZoGroup { gid = 3, privacyType = "CLOSED" }.save(doc, out node));
        ObreZoGroup loaded = new ObreZoGroup();
        Assert.True(loaded.load(doc, node), loaded.getError());
        Assert.Equal("CLOSED", loaded.privacyType);
    }

    [Fact]
    public void A_cloned_new_link_is_still_checked()
    {
        ObreZoUrl link = new ObreZoUrl { url = "http://example.org/b", firstTime = DateTime.UtcNow };
        Assert.True(((ObreZoUrl)link.Clone()).shouldCheckSite());
    }
}
