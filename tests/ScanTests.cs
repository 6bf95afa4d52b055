using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Facebook.Schema;
using SelvaZo;
using Xunit;

// A scan of the stand-in's example account (stubs/Facebook/example-network.xml: Emma, 1001) by
// FacebookDataHandler, signed in as FacebookThread signs in, and the age rules it rests on.
// Signing in itself is covered by SocialNetworkTests. What the scan hands to Inspector ends in
// PolicyManager.Notify, whose body names UIUser (a WPF binding), so it is not run here.
public class ScanTests : IDisposable
{
    const long Emma = 1001;
    readonly string network = Path.GetTempFileName();
    readonly string oldNetwork = Environment.GetEnvironmentVariable("SOCIAL_NETWORK_DATA");
    readonly FacebookDataHandler scanner;
    readonly DataRepository repository = FacebookThread.repository;

    public ScanTests()
    {
        LicenseHelper.Start();
        string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "Facebook", "example-network.xml");
        File.Copy(example, network, true);
        Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", network);
        FacebookThread.SetBanner(typeof(Panel));
        bool isMultiple;
        Assert.Equal(Emma, FacebookThread.CreateNewAccount(out isMultiple));
        scanner = FacebookThread.Instance(Emma).facebookDataHandler;
    }

    public void Dispose()
    {
        FacebookThread.AbortThread(Emma);
        // the mutual friends of a scan are read in the background until the clusters are made
        Clusters();
        repository.DeleteAccount(Emma);
        repository.save();
        Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", oldNetwork);
        File.Delete(network);
        File.Delete(network + ".changed");
    }

    internal static int Age(int year, int month, int day)
    {
        DateTime today = DateTime.Today;
        return today.Year - year - (today.Month < month || (today.Month == month && today.Day < day) ? 1 : 0);
    }

    Dictionary<string, ObreZoCluster> Clusters()
    {
        Dictionary<string, ObreZoCluster> clusters = null;
        Wait(() => (clusters = repository.GetClusters(Emma, ObreZoCluster.eClusterType.CONNECTED)).Count > 0);
        return clusters;
    }

    static bool Wait(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); ++i)
            Thread.Sleep(100);
        return condition();
    }

    ObreZoUser User(long uid)
    {
        ObreZoUser user;
        Assert.True(repository.getUser(uid, out user));
        return user;
    }

    [Fact]
    public void A_scan_stores_the_profile_and_friends_with_ages_activity_apps_and_links()
    {
        Assert.True(scanner.getDataFromFacebook());

        ObreZoMyUser emma = repository.GetMyUser(Emma);
        Assert.Equal("Emma Carter", emma.name);
        Assert.Equal(Age(2013, 5, 14), emma.ageInfo.age);
        Assert.Equal(22, repository.GetUsers(Emma, false).Count);
        Assert.Equal(Age(1980, 4, 2), User(1012).ageInfo.age);
        Assert.True(User(1003).isPublicDirect(Emma));      // wrote on her wall
        Assert.True(User(1002).isPrivateDirect(Emma));     // wrote to her
        Assert.True(User(1024).IsFriend(Emma) == false && User(1024).isPrivateDirect(Emma));  // asked to be her friend
        Assert.True(repository.IsRequestingFriendship(Emma, 1024));

        SelvaZolication app = repository.getApps(true).Single(a => a.appID == 2001);
        Assert.True(app.isResolved);
        Assert.Equal("Farm Friends", app.name.text);

        List<XmlNode> links;
        using (XmlSecureDocument doc = new XmlSecureDocument())
            Assert.True(repository.urlRepository.saveUrlsToXml(doc, out links));
        Assert.Contains(links, l => l.OuterXml.Contains("chat-meetup.example"));
    }

    [Fact]
    public void Only_profiles_changed_since_the_last_scan_are_read_again()
    {
        Assert.True(scanner.getDataFromFacebook());
        File.WriteAllText(network + ".changed", File.ReadAllText(network)
            .Replace("name=\"Olivia Brown\"", "name=\"Olivia Green\"")
            .Replace("name=\"Liam Smith\" first_name=\"Liam\" last_name=\"Smith\" sex=\"male\" birthday_date=\"07/21/2012\" locale=\"en_US\" profile_update_time=\"1796040000\"",
                     "name=\"Liam Jones\" first_name=\"Liam\" last_name=\"Jones\" sex=\"male\" birthday_date=\"07/21/2012\" locale=\"en_US\" profile_update_time=\"1797000000\""));
        Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", network + ".changed");

        Assert.True(scanner.getDataFromFacebook());

        Assert.Equal("Olivia Brown", User(1002).name);
        Assert.Equal("Liam Jones", User(1003).name);
    }

    // The tray's full scan, as MainWindow.FullScan asks for it while the account's poller waits.
    [Fact]
    public void A_full_scan_request_wakes_the_poller_for_a_full_scan()
    {
        // started as the first-run set-up starts it; a new account starts with a full scan
        FacebookThread poller = FacebookThread.Instance(Emma);
        poller.start();
        Assert.True(Wait(() => !repository.GetReScan(Emma)));
        DateTime firstScan = repository.GetScanTime(Emma);

        repository.SetReScan(Emma);
        poller.TriggerFullScanNow();

        Assert.True(Wait(() => repository.GetScanTime(Emma) > firstScan && !repository.GetReScan(Emma)));
    }

    [Fact]
    public void An_aborted_poller_is_dropped_after_repeated_scan_requests()
    {
        FacebookThread poller = FacebookThread.Instance(Emma);
        poller.TriggerFullScanNow();    // its scan semaphore is now full
        FacebookThread.AbortThread(Emma);
        Assert.NotSame(poller, FacebookThread.Instance(Emma));
    }

    [Fact]
    public void Mutual_friends_give_the_friendship_list_and_the_clusters()
    {
        Assert.True(scanner.getDataFromFacebook());

        Dictionary<string, ObreZoCluster> clusters = Clusters();
        Assert.Contains(1003L, repository.GetFriends(Emma)[1002]);
        Assert.DoesNotContain(1024L, repository.GetFriends(Emma).Keys);
        string school = ObreZoCluster.getClusterNameForUser(1002, clusters);
        Assert.False(string.IsNullOrEmpty(school));
        Assert.Equal(school, ObreZoCluster.getClusterNameForUser(1011, clusters));
        Assert.NotEqual(school, ObreZoCluster.getClusterNameForUser(1014, clusters));
    }
}

// The age rules of FacebookUtils.calculateAge that the scan applies to each profile.
public class AgeRuleTests
{
    static int Age(int year, int month, int day)
    {
        return ScanTests.Age(year, month, day);
    }

    [Fact]
    public void Age_comes_from_the_birthday_and_is_unknown_without_its_year()
    {
        ObreZoUserAge age = new ObreZoUserAge();
        user u = new user();
        u.birthday_date = "05/14/2013";
        FacebookUtils.calculateAge(u, ref age, new ObreZoTextList("job"), new ObreZoTextList("school"));
        Assert.Equal(Age(2013, 5, 14), age.age);

        u.birthday_date = "08/19";
        FacebookUtils.calculateAge(u, ref age, new ObreZoTextList("job"), new ObreZoTextList("school"));
        Assert.Equal(-1, age.age);
    }

    [Fact]
    public void Age_is_estimated_from_school_with_the_adult_age_of_the_country()
    {
        ObreZoUserAge age = new ObreZoUserAge();
        ObreZoTextList schools = new ObreZoTextList("school");
        user u = new user();
        u.locale = "pt_BR";
        u.education_history = new education_history();
        u.education_history.education_info = new List<education_info> { new education_info { name = "Riverside College", year = 2008 } };
        FacebookUtils.calculateAge(u, ref age, new ObreZoTextList("job"), schools);

        // 2008 less the adult age of Brazil (21) less 3 years of study
        Assert.Equal(new DateTime(1984, 1, 1), age.estimatedBirthday);
        Assert.Equal(Age(1984, 1, 1), age.estimatedAge);
        Assert.Equal("Riverside College", Assert.Single(schools.list).text);
    }

    [Fact]
    public void Age_is_estimated_from_the_first_of_several_jobs_even_when_one_has_no_start()
    {
        ObreZoUserAge age = new ObreZoUserAge();
        ObreZoTextList jobs = new ObreZoTextList("job");
        user u = new user();
        u.work_history = new work_history();
        u.work_history.work_info = new List<work_info> {
            new work_info { company_name = "Riverside Motors", start_date = "2010-04" },
            new work_info { company_name = "QuickFix Repairs" },
            new work_info { company_name = "City Garage", start_date = "2014-02" } };
        FacebookUtils.calculateAge(u, ref age, jobs, new ObreZoTextList("school"));

        // the first job at 15
        Assert.Equal(2010, age.yearFirstJob);
        Assert.Equal(new DateTime(1995, 1, 1), age.estimatedBirthday);
        Assert.Equal(3, jobs.list.Count);
    }
}
