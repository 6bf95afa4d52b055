/*
 * Tests the alert pipeline end to end. Words set on a PolicyManager decide what Inspector flags,
 * and createAlert turns a finding into an alert under the fixture's ObreZoAccountPolicy. save and
 * load carry policies and alerts through the user's policy file. emailAlerts, DirectEmail and
 * UrlRepository talk HTTP to Stubs.UpdateServer, which WithStandIn installs as the default proxy.
 * FacebookThread.repository and FacebookThread.policyManager are shared by every test, so the
 * constructor records their word lists and the policy file, and Dispose puts them back and deletes
 * the test account. Tests that load alerts save a policy first, since Stored reads the existing
 * policy file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SelvaZo;
using Xunit;

// Alerts, policies and e-mail: Inspector, PolicyManager's policy file and its e-mails to the mail
// service stand-in (Stubs.UpdateServer). PolicyManager.Notify names UIUser (a WPF type), so under
// Mono an alert enters the store the way a restart brings it in: from the policy file.
public class AlertTests : IDisposable
{
    /// <summary>
    /// Ids of the test account and its friend. The constructor creates the friend under the
    /// account, and Dispose removes both and the friend's policies.
    /// </summary>
    const long Account = 7001, Friend = 7002;
    /// <summary>
    /// This is the user's real policy file, which save and load go through, so its bytes are kept
    /// in oldPolicyFile and restored by Dispose.
    /// </summary>
    readonly string policyFile = AppGeneralInfo.DataFolder() + Tags.PolicyFile;
    readonly ObreZoAccountPolicy policy = new ObreZoAccountPolicy(Account);
    readonly byte[] oldPolicyFile;
    /// <summary>
    /// The engine-wide word lists as they were before the test, since tests such as the first one
    /// replace them.
    /// </summary>
    HashSet<string> oldBadWords, oldGoodWords;

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so this set-up and
    /// Dispose bracket every test.
    /// </summary>
    public AlertTests()
    {
        LicenseHelper.Start();
        Directory.CreateDirectory(AppGeneralInfo.DataFolder());
        // Null when there was no policy file, which tells Dispose to delete the one the test
        // wrote.
        oldPolicyFile = File.Exists(policyFile) ? File.ReadAllBytes(policyFile) : null;
        FacebookThread.repository.SetFirstTimeState(Account, FirstTimeHandler.eFirstTimeState.DONE);
        FacebookThread.repository.GetUserOrCreateNew(Account, Friend).profileUrl = "http://www.facebook.com/profile.php?id=7002";
        FacebookThread.policyManager.loadWords(out oldBadWords, out oldGoodWords);

        // Verbal abuse is detected in general and on walls with HIGH severity, while AGE is
        // disabled, so createAlert returns null for an age finding.
        policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, ObreZoAccountPolicy.ePolicyAction.DETECT, true, false);
        policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, false);
        policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, ObreZoAccountPolicy.ePolicyAction.DISABLE, true, true);
    }

    public void Dispose()
    {
        // Undoes what the tests put in the engine-wide stores, so one test's words, policies or
        // account cannot change the next.
        FacebookThread.policyManager.setWords(oldBadWords, oldGoodWords);
        FacebookThread.policyManager.DeleteAccountAndUserPolicies(Account, new List<long> { Friend });
        FacebookThread.repository.DeleteAccount(Account);
        // The category store is a single instance, and the save-and-reload test changes it.
        ObreZoCategories.instance.resetCategoriesToDefault();
        // the user's policy file is put back as it was
        if (oldPolicyFile == null)
            File.Delete(policyFile);
        else
            File.WriteAllBytes(policyFile, oldPolicyFile);
    }

    static ObreZoTextObject Text(string text)
    {
        // Cloning a fresh alert's details gives a text object with the alert's defaults; only its
        // text is then set.
        ObreZoTextObject textObject = (ObreZoTextObject)new ObreZoAlert(Account).details.Clone();
        textObject.text = text;
        return textObject;
    }

    [Fact]
    public void A_friends_text_holding_a_listed_bad_word_is_detected_and_one_without_is_not()
    {
        // The words are set on the engine-wide policy manager, the one the new Inspector is
        // expected to match against; Dispose restores the old lists.
        FacebookThread.policyManager.setWords(new HashSet<string> { "meanword" }, new HashSet<string>());
        Inspector inspector = new Inspector(Account);

        // The trailing '!' shows that punctuation next to the word still matches.
        Assert.True(inspector.inspectText(Friend, Text("you are such a meanword!"), ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, string.Empty));
        Assert.False(inspector.inspectText(Friend, Text("see you at school"), ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, string.Empty));
    }

    [Fact]
    public void A_custom_word_matches_in_any_case_and_a_custom_phrase_taken_off_the_list_no_longer_matches()
    {
        // A private manager, so the engine-wide word lists stay untouched.
        PolicyManager manager = new PolicyManager();
        Dictionary<string, int> found;
        manager.setWords(new HashSet<string> { "MeanWord", "go away now" }, new HashSet<string>());
        Assert.True(manager.isBadString("what a meanword", out found));
        Assert.True(manager.isBadString("just go away now", out found));

        // setWords replaces the whole list rather than adding to it, so the phrase left out no
        // longer matches.
        manager.setWords(new HashSet<string> { "MeanWord" }, new HashSet<string>());
        Assert.False(manager.isBadString("just go away now", out found));
    }

    [Fact]
    public void Inspector_builds_the_alert_the_policy_asks_for_with_one_key_per_finding_and_none_for_a_disabled_type()
    {
        Inspector inspector = new Inspector(Account);
        // Severity HIGH comes from the wall subtype's own setPolicy, not from the type's NONE
        // entry.
        ObreZoAlert alert = inspector.createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "you meanword", policy);

        Assert.Equal(Friend, alert.uid);
        Assert.Equal(ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, alert.alertSubType);
        Assert.Equal(ObreZoAlertSeverity.HIGH, alert.severity);
        Assert.True(alert.forwardEmail);
        // The key is the same for the same friend, subtype and text, and differs when only the
        // text changes. The full-scan test relies on this to tell its two alerts apart.
        Assert.Equal(alert.key, inspector.createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "you meanword", policy).key);
        Assert.NotEqual(alert.key, inspector.createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "another meanword", policy).key);
        Assert.Null(inspector.createAlert(Friend, ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_LIMIT, string.Empty, policy));
        // the first look-up of a type without an action gives the type's own action, the one the settings screen edits
        ObreZoPolicyAction links = policy.getAction(ObreZoAlertType.URLS, ObreZoAlertSubType.NONE);
        Assert.Same(policy.getActionForUI(ObreZoAlertType.URLS, ObreZoAlertSubType.NONE), links);
    }

    [Fact]
    public void A_saved_policy_reloads_with_its_actions_a_blocked_friend_a_custom_bad_word_and_a_blocked_category()
    {
        PolicyManager saved = new PolicyManager();
        // Everything below goes into this manager, and save writes it to the real policy file,
        // which Dispose later restores.
        saved.SetPolicyForAccount(policy);
        ObreZoCategory gambling = new ObreZoCategory("Gambling", "block");
        gambling.accountID = Account;
        // "block" comes back as eCatPolicy.BLOCK for the account in the last assertion.
        saved.SetPolicy(gambling);
        saved.blockUser(Friend, true, false, string.Empty);
        saved.setWords(new HashSet<string> { "meanword" }, new HashSet<string>());
        // a link alert's first look-up stores the links' type action
        Assert.Null(new Inspector(Account).createAlert(Friend, ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_MALICIOUS, "http://a.example", policy));
        Assert.True(saved.save());
        // the category store is one instance: only the file brings the block back
        ObreZoCategories.instance.resetCategoriesToDefault();

        PolicyManager loaded = new PolicyManager();
        Assert.True(loaded.load());
        ObreZoAccountPolicy reloaded = loaded.GetAccountPolicy(Account);
        // Each value checked here comes from the fixture or the set-up above: AGE was DISABLE, and
        // the wall subtype was DETECT with HIGH.
        Assert.Equal(ObreZoAccountPolicy.ePolicyAction.DISABLE, reloaded.getActionForUI(ObreZoAlertType.AGE, ObreZoAlertSubType.NONE).policyAction);
        Assert.NotNull(reloaded.getActionForUI(ObreZoAlertType.URLS, ObreZoAlertSubType.NONE));
        ObreZoPolicyAction wall = reloaded.getActionForUI(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL);
        Assert.Equal(ObreZoAccountPolicy.ePolicyAction.DETECT, wall.policyAction);
        Assert.Equal(ObreZoAlertSeverity.HIGH, wall.severity);
        Assert.Contains(loaded.getBlockedUsers(), blocked => blocked.id == Friend);
        HashSet<string> badWords, goodWords;
        loaded.loadWords(out badWords, out goodWords);
        Assert.Contains("meanword", badWords);
        Assert.Equal(ObreZoCategory.eCatPolicy.BLOCK, loaded.GetPolicy(Account, "Gambling"));
    }

    // a policy manager that loads the alerts from the policy file, as after a restart
    PolicyManager Stored(params ObreZoAlert[] alerts)
    {
        using (XmlSecureDocument document = new XmlSecureDocument())
        {
            document.Load(policyFile);
            foreach (ObreZoAlert alert in alerts)
            {
                XmlNode alertNode;
                Assert.True(alert.save(document, out alertNode));
                document.DocumentElement.AppendChild(alertNode);
            }
            document.Save(policyFile);
        }
        PolicyManager manager = new PolicyManager();
        Assert.True(manager.load());
        return manager;
    }

    [Fact]
    public void After_a_full_scan_the_alerts_not_found_again_are_offered_for_deletion()
    {
        FacebookThread.policyManager.SetPolicyForAccount(policy);
        Assert.True(FacebookThread.policyManager.save());
        Inspector inspector = new Inspector(Account);
        ObreZoAlert foundAgain = inspector.createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "you meanword", policy);
        ObreZoAlert notFound = inspector.createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "another meanword", policy);
        PolicyManager manager = Stored(foundAgain, notFound);

        // Between SignalFullScanStart and GetFullScanResults, the manager is told through
        // isNewAlert which stored alerts are met again.
        FacebookThread.repository.SignalFullScanStart(Account);
        Assert.False(manager.isNewAlert(foundAgain));
        bool shouldDelete;
        // Two alerts are stored and one is seen again, so shouldDelete is true because notFound
        // has not been met in this scan.
        manager.GetFullScanResults(out shouldDelete);
        Assert.True(shouldDelete);

        // Once the second alert is seen too, no stored alert is left unseen, so the same scan now
        // reports false: results build up over the whole scan.
        Assert.False(manager.isNewAlert(notFound));
        manager.GetFullScanResults(out shouldDelete);
        Assert.False(shouldDelete);
    }

    [Fact]
    public void Age_alerts_have_their_group_in_the_alerts_grouping()
    {
        // a user whose only alerts are age alerts is in no other group, "No Findings" included
        Assert.Contains(SelvaZo.UI.UserFilters.AlertsGroup, group => group.GroupCondition == SelvaZo.UI.UserFilters.AgeAlerts);
    }

    [Fact]
    public void An_unblocked_friend_leaves_the_blocked_list()
    {
        PolicyManager manager = new PolicyManager();
        manager.blockUser(Friend, true, false, string.Empty);
        manager.blockUser(Friend, false, false, string.Empty);

        Assert.DoesNotContain(manager.getBlockedUsers(), blocked => blocked.id == Friend);
    }

    [Fact]
    public void emailAlerts_sends_the_unsent_alerts_to_the_parent_through_the_mail_service_also_after_a_failed_round()
    {
        WithStandIn((folder, server) =>
        {
            try
            {
                // the type is e-mailed to the parent and to the child; DirectEmail reads the
                // parent's address from the engine's policy manager
                policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
                FacebookThread.policyManager.SetPolicyForAccount(policy);
                FacebookThread.policyManager.SetEmail(true, "parent@example.com");
                Assert.True(FacebookThread.policyManager.save());

                // The details text is set so the mails can be recognised by it below.
                ObreZoAlert alert = new Inspector(Account).createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "you meanword", policy);
                alert.details.text = "you meanword";
                PolicyManager manager = Stored(alert);

                // a round while the mail service cannot be reached leaves the alert unsent
                IWebProxy standIn = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                manager.emailAlerts(Account);
                WebRequest.DefaultWebProxy = standIn;
                manager.emailAlerts(Account);
                // Only posts to forward_warnings.php count. Record writes the posted URL at the
                // top of each file, which makes this filter work.
                string[] mails = ForwardedWarnings(folder);
                Assert.NotEmpty(mails);
                Assert.All(mails, mail => Assert.Contains("parent@example.com", mail));
                Assert.Contains(mails, mail => mail.Contains("you meanword"));
                // the report is the mail's message
                Assert.Contains(mails, mail => Regex.IsMatch(mail, "<message>[^<]*you meanword"));
                // after the save and the restart the alert is also forwarded to the parent directly, with no message
                Assert.Contains(mails, mail => !Regex.IsMatch(mail, "<message>[^<]") && mail.Contains("you meanword"));

                // A further round adds no forwarded mail, because alerts already sent are not sent
                // again.
                manager.emailAlerts(Account);
                Assert.Equal(mails.Length, ForwardedWarnings(folder).Length);
            }
            finally
            {
                // The parent's address is cleared even when an assertion fails, so later tests
                // send no mail.
                FacebookThread.policyManager.SetEmail(false, string.Empty);
            }
        });
    }

    [Fact]
    public void A_plus_in_the_parent_address_reaches_the_mail_service_intact()
    {
        WithStandIn((folder, server) =>
        {
            const string address = "mom+kids@example.com";
            FacebookThread.policyManager.SetEmail(true, address);
            try
            {
                Assert.True(DirectEmail.Send(address, "subject", "message"));
                Assert.True(DirectEmail.RegisterClient());
                // RegisterClient and the stats that SetEmail sends post on threads of their own
                string[] posts = { };
                // Polls up to 300 times, 100 ms apart (up to 30 seconds), until both the
                // registration post and the stats post have been recorded.
                for (int i = 0; i < 300 && !(posts.Any(post => post.Contains("customeremail")) && posts.Any(post => post.Contains("license=true"))); i++, System.Threading.Thread.Sleep(100))
                    posts = Directory.GetFiles(Path.Combine(folder, "mail")).Select(File.ReadAllText).ToArray();
                // The body starts after the blank line Record writes below the URL.
                // ParseQueryString turns an unescaped '+' into a space, so the address checks pass
                // only if the client percent-encoded the plus.
                var forms = posts.Select(post => System.Web.HttpUtility.ParseQueryString(post.Substring(post.IndexOf("\n\n") + 2))).ToList();
                Assert.Contains(forms, form => form["toaddress"] == address);
                Assert.Contains(forms, form => form["customeremail"] == address && form["from"] == address);
                Assert.Contains(forms, form => form["license"] == "true" && form["email"] == address);
            }
            finally
            {
                FacebookThread.policyManager.SetEmail(false, string.Empty);
            }
        });
    }

    [Fact]
    public void A_link_whose_category_look_up_fails_keeps_its_reputation_verdict()
    {
        WithStandIn((folder, server) =>
        {
            // One host line: spy.example is malicious and its category field is empty, so the
            // categories answer is empty too. The link's host matches it exactly.
            File.WriteAllText(Path.Combine(folder, "links.txt"), "spy.example\tmalicious\t\n");
            UrlRepository links = new DataRepository().urlRepository;
            ObreZoUrl link = new ObreZoUrl { url = "http://spy.example/a", firstTime = DateTime.UtcNow };
            links.AppendSampleUrl(link);
            // the reputation answer is kept; the service then goes down before the category look-up
            Assert.True(links.processExternalUrl(link));
            // Stopping the listener makes the category look-up fail after the reputation has been
            // stored.
            server.Stop();
            Assert.False(links.ProcessUrlAsynch(link.url));
            Assert.True(links.isMalicousUrl(link.url));
            // and the link waits for its retry time before processUrls queues it again
            Assert.False(link.shouldCategorize() || link.shouldCheckSite());
        });
    }

    // runs the action with the HTTP stand-in, serving a fresh folder, as the proxy
    static void WithStandIn(Action<string, Stubs.UpdateServer> action)
    {
        // A unique temporary folder, so mail files from other runs are never counted.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Port 0 lets the system pick a free port, and Port reads back the one actually bound
        // after Start.
        Stubs.UpdateServer server = new Stubs.UpdateServer(folder, 0);
        server.Start();
        IWebProxy oldProxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
        try
        {
            action(folder, server);
        }
        finally
        {
            // The proxy is restored and the folder deleted even when the action throws.
            WebRequest.DefaultWebProxy = oldProxy;
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void An_updated_alert_is_listed_for_its_friend_as_updated()
    {
        FacebookThread.policyManager.SetPolicyForAccount(policy);
        Assert.True(FacebookThread.policyManager.save());
        ObreZoAlert alert = new Inspector(Account).createAlert(Friend, ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, "you meanword", policy);
        PolicyManager manager = Stored(alert);

        // The manager's alert was loaded from the file, so the new severity reaches it only
        // through updateAlert. Single also checks that the update replaced the alert rather than
        // adding a second.
        alert.severity = ObreZoAlertSeverity.LOW;
        manager.updateAlert(alert);
        Assert.Equal(ObreZoAlertSeverity.LOW, manager.getAlertsForUser(Friend).Single().severity);
    }

    [Fact]
    public void The_built_in_bad_words_are_read_while_another_program_reads_their_file()
    {
        string file = AppGeneralInfo.DataFolder() + "BadWords.txt";
        byte[] oldFile = File.Exists(file) ? File.ReadAllBytes(file) : null;
        try
        {
            using (StreamSecureWriter writer = new StreamSecureWriter(File.Create(file), Encoding.UTF8))
                writer.Write("builtinword", true);
            Dictionary<string, int> found;
            // This handle lets others read only, so PolicyManager's read succeeds only if it opens
            // the file for reading and shares read access.
            using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(new PolicyManager().isBadString("what a builtinword", out found));
        }
        finally
        {
            if (oldFile == null)
                File.Delete(file);
            else
                File.WriteAllBytes(file, oldFile);
        }
    }

    static string[] ForwardedWarnings(string folder)
    {
        string mailFolder = Path.Combine(folder, "mail");
        // A missing mail folder means nothing was posted, and the empty array keeps the callers'
        // counts valid.
        if (!Directory.Exists(mailFolder))
            return new string[0];
        return Directory.GetFiles(mailFolder).Select(File.ReadAllText).Where(mail => mail.Contains("forward_warnings.php")).ToArray();
    }
}
