/*
 * Tests the engine's start-up and shutdown pieces against the real registry, data folder and
 * static state. The hand-off test registers a local listener's port, opens the UI through
 * BHOClient, and puts the old port back afterwards. The tray test puts progress fields into
 * FacebookResults by reflection before building the status form. The licence test forces an
 * expired trial, polls the shared status until the scan reports it, and then restores the trial
 * length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BHO;
using SelvaZo;
using SelvaZo.Properties;
using SylaRix;
using Xunit;

// The engine as the app starts and stops it: the plug-in hand-off, ObreZoStarter, the tray status
// form and the licence gate. BHOServer's request loop names WPF types, so ObreZoStarter.Start is
// not run here.
public class EngineTests
{
    [Fact]
    public void BHOClient_open_request_reaches_the_listener_on_the_registered_port()
    {
        // Port 0 lets the system pick a free port, which is then registered for the client.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int oldPort, port;
        // Stores the registered port so that the finally block can put it back.
        BHOParams.GetPort(out oldPort, Resources.CompanyNameShort, Resources.ProductNameShort);
        try
        {
            BHOParams.RegisterPort(((IPEndPoint)listener.LocalEndpoint).Port, Resources.CompanyNameShort, Resources.ProductNameShort);
            // Reads the port back from the registry, so the client is set up the way the plug-in
            // would find it.
            BHOParams.GetPort(out port, Resources.CompanyNameShort, Resources.ProductNameShort);
            BHOClient.init(port);
            BHOClient.openUI();
            // AcceptTcpClient waits for the client to connect, and ReadToEnd reads until the
            // client closes, so the whole message is compared.
            using (TcpClient client = listener.AcceptTcpClient())
                Assert.Equal(BHOParams.callForOpenCmd, new StreamReader(client.GetStream(), Encoding.ASCII).ReadToEnd());
        }
        finally
        {
            BHOParams.RegisterPort(oldPort, Resources.CompanyNameShort, Resources.ProductNameShort);
            listener.Stop();
        }
    }

    /// <summary>
    /// Maps each file path to its contents in Base64, so two snapshots compare equal only if no
    /// file was added, removed or changed.
    /// </summary>
    static Dictionary<string, string> Snapshot(string folder)
    {
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            .ToDictionary(f => f, f => Convert.ToBase64String(File.ReadAllBytes(f)));
    }

    [Fact]
    public void Stop_before_Start_leaves_the_files_on_disk_as_they_were()
    {
        string folder = AppGeneralInfo.DataFolder();
        // Makes sure the folder exists, because Directory.GetFiles throws on a missing directory.
        Directory.CreateDirectory(folder);
        Dictionary<string, string> before = Snapshot(folder);

        ObreZoStarter.Stop();

        Assert.Equal(before, Snapshot(folder));
    }

    static void Set(FacebookResults.ProgressInfo progress, string field, object value)
    {
        // Writes a non-public instance field. If the field name no longer matches, GetField
        // returns null and the test fails here.
        typeof(FacebookResults.ProgressInfo).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(progress, value);
    }

    [Fact]
    public void Tray_status_form_shows_the_status_and_progress_of_facebookResults()
    {
        FacebookResults.ProgressInfo progress = new FacebookResults.ProgressInfo();
        Set(progress, "progress", 3);
        Set(progress, "downloads", 8);
        Set(progress, "currentDownload", "School friends");
        FacebookThread.facebookResults.setStatus("Getting Data...", progress);

        using (FormTrayIconStatus form = new FormTrayIconStatus())
        {
            form.Show();
            Assert.False(form.IsClosed);
            Assert.Equal("Getting Data...", form.Controls["_txtStatus"].Text);
            // Progress 3, downloads 8 and the current download name give "Analyzing group 3 of 8
            // (School friends)...".
            Assert.Equal("Analyzing group 3 of 8 (School friends)...", form.Controls["_lblAddInfo"].Text);
            ProgressBar bar = (ProgressBar)form.Controls["_progressBar"];
            Assert.True(bar.Visible);
            Assert.Equal(8, bar.Maximum);
            Assert.Equal(3, bar.Value);
        }
    }

    [Fact]
    public void An_expired_trial_stops_the_scan_and_the_link_checks()
    {
        const long account = 4242;
        // A trial length of zero days takes effect only after LicenseHelper.Start works out the
        // mode again.
        TimeBomb.TrialDays = 0;
        try
        {
            LicenseHelper.Start();
            Assert.Equal(PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED, LicenseHelper.LicenseMode);

            // the account's poller runs getData at once
            FacebookThread.Instance(account);
            string status = null;
            // Polls for at most 100 × 50 ms, about five seconds, until the status shows the
            // purchase message.
            for (int i = 0; i < 100 && (status == null || !status.StartsWith("Please go to your control panel")); ++i)
            {
                Thread.Sleep(50);
                status = FacebookThread.facebookResults.getStatus();
            }
            // The poller is stopped before the assertion, so a failure does not leave it running.
            FacebookThread.AbortThread(account);
            Assert.StartsWith("Please go to your control panel to purchase", status);

            UrlRepository links = FacebookThread.repository.urlRepository;
            Assert.Equal(0, links.processUrls());
            ObreZoUrl link = new ObreZoUrl();
            link.url = "http://example.com/";
            Assert.False(links.processExternalUrl(link));
        }
        finally
        {
            TimeBomb.TrialDays = 7;
            // Works out the licence mode again, so later tests do not run in the expired state.
            LicenseHelper.Start();
        }
    }
}
