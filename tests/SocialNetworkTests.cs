using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Facebook.Rest;
using Facebook.Schema;
using Facebook.Session;
using SelvaZo;
using Xunit;

// The engine's reading of the social network (FacebookUtils' FQL and answer loading, FacebookThread's
// sign-in) against the social-network stand-in's example data (stubs/Facebook/example-network.xml).
public class SocialNetworkTests : IDisposable
{
    const long Emma = 1001;
    readonly string network = Path.GetTempFileName();
    readonly string oldNetwork = Environment.GetEnvironmentVariable("SOCIAL_NETWORK_DATA");
    readonly Api api;

    public SocialNetworkTests()
    {
        string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "Facebook", "example-network.xml");
        File.Copy(example, network, true);
        Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", network);
        DesktopSession session = new DesktopSession("", "", false);
        session.Login("", "", "", null, false);
        api = new Api(session);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", oldNetwork);
        File.Delete(network);
    }

    [Fact]
    public void Single_field_query_reads_the_friend_list()
    {
        List<string> friends;
        Assert.True(FacebookUtils.runQuery(api, "friend", "friend", "uid2", "uid1", Emma.ToString(), out friends));
        Assert.Equal(22, friends.Count);
        Assert.Contains("1023", friends);
    }

    [Fact]
    public void Or_conditions_give_a_row_per_match_with_the_asked_fields()
    {
        List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
        conditions.Add(new KeyValuePair<string, string>("uid", "1006"));
        conditions.Add(new KeyValuePair<string, string>("uid", "1012"));
        List<Dictionary<string, string>> rows;
        Assert.True(FacebookUtils.runQuery(api, "user", "user", new HashSet<string> { "uid", "birthday_date" }, conditions, true, out rows));
        Assert.Equal(new[] { "02/11/2015", "04/02/1980" }, rows.ConvertAll(r => r["birthday_date"]));
    }

    [Fact]
    public void And_conditions_match_a_value_holding_a_quote()
    {
        List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
        conditions.Add(new KeyValuePair<string, string>("source_id", "1001"));
        conditions.Add(new KeyValuePair<string, string>("message", "Ava took the quiz 'Which animal are you?' and got: Dolphin"));
        List<Dictionary<string, string>> rows;
        Assert.True(FacebookUtils.runQuery(api, "stream", "stream", new HashSet<string> { "post_id", "app_id" }, conditions, false, out rows));
        Assert.Equal("2002", Assert.Single(rows)["app_id"]);
    }

    [Fact]
    public void Stored_apps_are_resolved_by_id_or_by_canvas_name()
    {
        SelvaZosHandler.handleApp(new app_info { app_id = 2001 });
        SelvaZosHandler.handleApp(new app_info { display_name = "Unknown" });    // neither id nor canvas name
        SelvaZosHandler.handleApps(api);
        Assert.True(FacebookThread.repository.getApps(true).Single(a => a.appID == 2001).isResolved);

        SelvaZosHandler.handleApp(new app_info { canvas_name = "quiztime" });
        SelvaZolication quiz = FacebookThread.repository.getApps(true).Single(a => a.appID <= 0);
        SelvaZosHandler.handleApps(api);
        Assert.True(quiz.isResolved);
        Assert.Equal(2002, quiz.appID);
    }

    [Fact]
    public void A_link_behind_a_search_redirect_is_kept_whole()
    {
        List<string> urls = new List<string>();
        FacebookUtils.extractUrls("look http://www.google.com/url?q=http://chat-meetup.example/room", false, ref urls);
        Assert.Equal(UrlRepository.normalizeUrl("http://chat-meetup.example/room"), Assert.Single(urls));
    }

    [Fact]
    public void Profile_update_times_of_the_friends_are_loaded()
    {
        Dictionary<long, DateTime> times;
        FacebookUtils.loadUsersProfileUpdateTime(api.Fql.Query(
            "SELECT uid, profile_update_time FROM user WHERE uid IN (SELECT uid2 FROM friend WHERE uid1 = " + Emma + ")"), out times);
        Assert.Equal(22, times.Count);
        Assert.Equal(FacebookUtils.getTime(1796904000), times[1023]);
    }

    [Fact]
    public void A_revoked_token_fails_the_query()
    {
        File.WriteAllText(network, File.ReadAllText(network).Replace("emma-1001-token", "revoked"));
        List<string> friends;
        Assert.False(FacebookUtils.runQuery(api, "friend", "friend", "uid2", "uid1", Emma.ToString(), out friends));
        Assert.Contains("Invalid OAuth access token", FacebookUtils.error);
    }

    [Fact]
    public void Signing_in_stores_the_accounts_token_and_a_cancelled_sign_in_adds_no_account()
    {
        FacebookThread.SetBanner(typeof(Panel));
        bool isMultiple;
        long id = FacebookThread.CreateNewAccount(out isMultiple);
        try
        {
            Assert.Equal(Emma, id);
            string token;
            FacebookThread.repository.GetMyUserSession(id, out token);
            Assert.Equal("emma-1001-token", token);

            File.WriteAllText(network, File.ReadAllText(network).Replace("<network login=\"1001\">", "<network>"));
            Assert.Equal(0, FacebookThread.CreateNewAccount(out isMultiple));
        }
        finally
        {
            FacebookThread.AbortThread(Emma);
            FacebookThread.repository.DeleteAccount(Emma);
            FacebookThread.repository.save();
        }
    }
}
