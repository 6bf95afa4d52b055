using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using Microsoft.Win32;
using SelvaZo;
using SelvaZo.Properties;
using Xunit;

// Runs Updater.exe as the app runs it, against the update server stand-in, with a listener on the
// app's port and a process named as the app, which closes when the updater sends sg_close.
public class UpdaterTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly string catalogFolder;
    readonly Stubs.UpdateServer server;
    readonly TcpListener appPort = new TcpListener(IPAddress.Loopback, 0);
    readonly BlockingCollection<string> received = new BlockingCollection<string>();
    readonly Process app;
    readonly int oldPort;
    readonly object oldStatus;

    public UpdaterTests()
    {
        catalogFolder = Path.Combine(folder, "evnonia", "online", "lannelor");
        Directory.CreateDirectory(catalogFolder);
        // what the product's installer writes
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + Resources.CompanyNameShort + "\\" + Resources.ProductNameShort))
        {
            oldStatus = key.GetValue("Status");
            key.SetValue("Status", "Configured");
        }
        BHO.BHOParams.GetPort(out oldPort, Resources.CompanyNameShort, Resources.ProductNameShort);

        server = new Stubs.UpdateServer(folder, 0);
        server.Start();
        appPort.Start();
        BHO.BHOParams.RegisterPort(((IPEndPoint)appPort.LocalEndpoint).Port, Resources.CompanyNameShort, Resources.ProductNameShort);
        new Thread(Listen) { IsBackground = true }.Start();

        string appFile = Path.Combine(folder, Resources.ProductNameUIShort);
        File.Copy("/bin/sleep", appFile);
        app = Process.Start(appFile, "120");
    }

    public void Dispose()
    {
        if (!app.HasExited)
            app.Kill();
        appPort.Stop();
        server.Stop();
        Directory.Delete(folder, true);
        // puts back the user's registry as it was
        BHO.BHOParams.RegisterPort(oldPort, Resources.CompanyNameShort, Resources.ProductNameShort);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + Resources.CompanyNameShort + "\\" + Resources.ProductNameShort))
        {
            if (oldStatus == null)
                key.DeleteValue("Status", false);
            else
                key.SetValue("Status", oldStatus);
        }
    }

    void Listen()
    {
        try
        {
            while (true)
            {
                using (TcpClient client = appPort.AcceptTcpClient())
                {
                    string message = new StreamReader(client.GetStream(), Encoding.ASCII).ReadToEnd();
                    if (message == BHO.BHOParams.CancelCmd && !app.HasExited)
                        app.Kill();
                    received.Add(message);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    string NextMessage()
    {
        string message;
        return received.TryTake(out message, 10000) ? message : null;
    }

    void Run(string command)
    {
        ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe"), command);
        info.UseShellExecute = false;
        info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + server.Port;
        using (Process updater = Process.Start(info))
            Assert.True(updater.WaitForExit(60000));
    }

    void WriteCatalog(Version installerVersion, string installerName = "setup.exe")
    {
        File.WriteAllText(Path.Combine(catalogFolder, "catalog.xml"),
            "<Catalog><UpdateInfo version=\"" + installerVersion + "\" name=\"" + installerName + "\" /></Catalog>");
    }

    void CheckFindsNewerVersion(string installerName = "setup.exe")
    {
        Version current = new Version(AppGeneralInfo.SGAppVersion());
        WriteCatalog(new Version(current.Major, current.Minor, current.Build + 1, 0), installerName);
        Run("check");
        Assert.Equal("chk_new_version", NextMessage());
    }

    [Fact]
    public void Check_reports_a_newer_version_the_current_one_and_a_missing_catalog()
    {
        CheckFindsNewerVersion();

        WriteCatalog(new Version(AppGeneralInfo.SGAppVersion()));
        Run("check");
        Assert.Equal("chk_no_new_version", NextMessage());

        File.Delete(Path.Combine(catalogFolder, "catalog.xml"));
        Run("check");
        Assert.Equal("chk_error", NextMessage());
    }

    [Fact]
    public void Get_downloads_closes_the_app_and_starts_the_installer()
    {
        string installed = Path.Combine(folder, "installed");
        CompilerParameters installer = new CompilerParameters();
        installer.GenerateExecutable = true;
        installer.OutputAssembly = Path.Combine(catalogFolder, "setup.exe");
        CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(installer,
            "class Setup { static void Main() { System.IO.File.WriteAllText(@\"" + installed + "\", \"\"); } }");
        Assert.Empty(built.Errors);
        CheckFindsNewerVersion();
        Run("get");
        Assert.Equal("sg_close", NextMessage());
        for (int i = 0; i < 100 && !File.Exists(installed); ++i)
            Thread.Sleep(100);
        Assert.True(File.Exists(installed));
        Assert.True(app.HasExited);
    }

    [Fact]
    public void Get_reports_a_download_that_the_signature_check_rejects()
    {
        File.WriteAllText(Path.Combine(catalogFolder, "setup.exe"), "not an installer");
        CheckFindsNewerVersion();
        Run("get");
        Assert.Equal("get_cert_error", NextMessage());
        Assert.False(app.HasExited);
    }

    [Fact]
    public void Get_writes_no_file_outside_the_update_folder()
    {
        // the catalog names an installer one folder up on the server
        File.WriteAllText(Path.Combine(catalogFolder, "..", "setup.exe"), "not an installer");
        CheckFindsNewerVersion("../setup.exe");
        string outside = Path.Combine(AppGeneralInfo.SGAppDataFolder(), "setup.exe");
        File.Delete(outside);
        Run("get");
        Assert.Equal("get_error", NextMessage());
        Assert.False(File.Exists(outside));
    }

    [Fact]
    public void Close_tells_the_app_to_close()
    {
        Run("close");
        Assert.Equal("sg_close", NextMessage());
    }
}
