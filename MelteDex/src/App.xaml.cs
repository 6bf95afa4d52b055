/*
 * Starts the application as a single instance, prepares the data folder, warns about weak graphics
 * hardware and then runs the license check that leads to the main window. OnStartup reads the
 * command line, hands off to an already running instance and quits if one exists, then calls
 * createDataFiles, starts tracing and launches an asynchronous WMI query over the video
 * controllers. The two watcher callbacks share m_Message and m_Print: watcher_ObjectReady adds a
 * warning for each problem it finds, and watcher_Completed shows them once, after every adapter
 * has been reported. runFirst then shows the license window or opens the main window directly.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Windows;
using SelvaZo;
using SelvaZo.Properties;

namespace MelteDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Set from the command line in OnStartup. When arguments exist but the first is not
        /// "-Min", this keeps its default value, which is WindowState.Normal.
        /// </summary>
        internal static WindowState startupState;
        /// <summary>
        /// Text of the unsupported-graphics dialog, built up across the WMI callbacks. Each warning
        /// is added at most once.
        /// </summary>
        private string m_Message = "";
        /// <summary>
        /// Set by watcher_ObjectReady when any check fails; watcher_Completed shows the dialog only
        /// when this is true.
        /// </summary>
        private bool m_Print = false;

        /// <summary>
        /// The order of steps matters: the single-instance hand-off runs before any files are
        /// written, the data folder is created before Tracer.Init points at it, and the graphics
        /// query starts before runFirst opens any window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            //check for command line tags.
            if (e.Args != null && e.Args.Count() > 0)
            {
                if (e.Args[0] == "-Min")
                {
                    startupState = WindowState.Minimized;
                }
            }
            else
            {
                startupState = WindowState.Normal;
            }

            // Runs the base startup before this method's own steps.
            base.OnStartup(e);
            
            try
            {
                // Turns off the HTTP 100-Continue handshake, so web requests send their body
                // without first waiting for a 100 reply from the server.
                ServicePointManager.Expect100Continue = false;
                
                //check if there is an instance of app running, open it UI and quit.
                string procName = Process.GetCurrentProcess().ProcessName;
                Process[] sameNamedProcesses = Process.GetProcessesByName(procName);
                // The list includes this process, so a count above one means another copy is
                // already running.
                if (sameNamedProcesses.Length > 1)
                {
                    try
                    {
                        // Get BHO port & Open it UI.
                        int port;
                        // Reads the port under the same company and product names that runFirst
                        // registers, so the proxy reaches the instance that is already running.
                        BHO.BHOParams.GetPort(out port, SelvaZo.Properties.Resources.CompanyNameShort, SelvaZo.Properties.Resources.ProductNameShort);

                        //initiate proxy to BHO dll.
                        BHO.BHOClient.init(port);

                        //open the UI window using the function in our proxy class.
                        BHO.BHOClient.openUI();

                        //close our current instance.
                        Environment.Exit(0);

                    }
                    catch (Exception ex)
                    {
                       // The second instance quits even when the hand-off fails, so two copies
                       // never run side by side.
                       Environment.Exit(0);
                    }

                }

                // handleBackup runs inside this call, so a backup data folder is restored before
                // tracing starts writing into the data folder.
                createDataFiles();
                Tracer.Init(AppGeneralInfo.DataFolder());
                MelteDex.MainWindow.SetInitialLanguage();                

                #region Online

                #region Unsupported Graphics Info
                try
                {   
                    // Seeds the message with its heading. Warnings are appended to it later, from
                    // the WMI callbacks.
                    m_Message = TextUtils.NormalizeText(MelteDex.Properties.Resources.UI_Unsupported_MainMessage) + System.Environment.NewLine + System.Environment.NewLine;
                    ManagementObjectSearcher searcher =
                                    new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");

                    ManagementOperationObserver watcher = new ManagementOperationObserver();
                    watcher.ObjectReady += new ObjectReadyEventHandler(watcher_ObjectReady);
                    watcher.Completed += new CompletedEventHandler(watcher_Completed);
                    // The query runs asynchronously: this call returns at once, and startup
                    // carries on while the callbacks arrive.
                    searcher.Get(watcher);
                }
                catch (Exception ex)
                {
                    Tracer.Debug(ex);
                }
                #endregion

                // Any failure up to here is logged, and startup continues without the steps that
                // were skipped.
                DirectEmail.Init();

                //run script before all loads
                if (!runFirst())
                {
                    // runFirst returns false only when it threw, so the application quits instead
                    // of running without a window.
                    Environment.Exit(0);
                    return;
                }

                #endregion


            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }

        }

        /// <summary>
        /// Runs once, after every video controller has been reported. Answering Yes stops
        /// ObreZoStarter and ends the process; No lets startup continue.
        /// </summary>
        void watcher_Completed(object sender, System.Management.CompletedEventArgs e)
        {
            if (m_Print)
            {
                Tracer.Debug("Displaying unsupported graphics information:\r\n" + m_Message);
                
                // Appends the exit question only when the dialog is about to be shown, so the
                // stored message stays free of it until then.
                m_Message += TextUtils.NormalizeText(MelteDex.Properties.Resources.UI_Exit_Question);

                MessageBoxResult result = Infrastructure.LanneLorMessageBox.Show(m_Message, System.Windows.MessageBoxButton.YesNo,
                   System.Windows.MessageBoxResult.Yes, "Yes", "No");

                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    SelvaZo.ObreZoStarter.Stop();
                    
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Called once for each video controller. It checks the adapter against the minimum
        /// requirements and logs the adapter's details. A failure on one adapter is logged and does
        /// not affect the others.
        /// </summary>
        void watcher_ObjectReady(object s, ObjectReadyEventArgs args)
        {
            try
            {
                if (args.NewObject.Properties["Name"].Value != null)
                {
                    // 67108864 bytes is 64 MiB. For example, an adapter reporting 33554432 bytes
                    // (32 MiB) gets the display-adapter warning.
                    if (args.NewObject.Properties["AdapterRAM"] != null &&
                        args.NewObject.Properties["AdapterRAM"].Value != null &&
                        ((uint)args.NewObject.Properties["AdapterRAM"].Value) < 67108864)
                    {
                        // The Contains check stops the same warning being added twice when a
                        // machine has several adapters.
                        if (!m_Message.Contains(MelteDex.Properties.Resources.UI_Unsupported_DisplayAdapter))
                        {
                            m_Message += MelteDex.Properties.Resources.UI_Unsupported_DisplayAdapter + System.Environment.NewLine + System.Environment.NewLine;
                        }
                        m_Print = true;
                    }

                    // Screens narrower than 1024 pixels get the resolution warning. For example,
                    // an 800-pixel-wide screen fails this check.
                    if (args.NewObject.Properties["CurrentHorizontalResolution"] != null &&
                        args.NewObject.Properties["CurrentHorizontalResolution"].Value != null &&
                        ((uint)args.NewObject.Properties["CurrentHorizontalResolution"].Value) < 1024)
                    {
                        if (!m_Message.Contains(MelteDex.Properties.Resources.UI_Unsupported_ScreenResolution))
                        {
                            m_Message += MelteDex.Properties.Resources.UI_Unsupported_ScreenResolution + System.Environment.NewLine + System.Environment.NewLine;
                        }
                        m_Print = true;
                    }
                    String output = "Name: " + args.NewObject.Properties["Name"].Value.ToString() + System.Environment.NewLine;;
                    
                    if (args.NewObject.Properties["VideoModeDescription"].Value != null)
                    {
                        output += "Video Mode Description: " + args.NewObject.Properties["VideoModeDescription"].Value.ToString() + System.Environment.NewLine;
                    }
                    
                    PropertyData driverDate = args.NewObject.Properties["DriverDate"];
                    if (driverDate != null && driverDate.Type == CimType.DateTime && driverDate.Value != null)
                    {
                        try
                        {
                            // Parses the WMI date form, such as 20060315000000.000000-000. A value
                            // with a different time-zone suffix fails to parse, and the catch
                            // block logs the raw string instead.
                            DateTime datetime = DateTime.ParseExact(driverDate.Value.ToString(), "yyyyMMddHHmmss.ffffff-000", System.Globalization.CultureInfo.InvariantCulture);
                        
                            output += "Driver Date: " + datetime.ToString() + System.Environment.NewLine;

                            System.OperatingSystem osInfo = System.Environment.OSVersion;
                            // Version 5.1 on the NT platform is Windows XP. On that system, a
                            // driver dated before 2007 adds the old-driver warning.
                            if (osInfo.Platform == System.PlatformID.Win32NT && osInfo.Version.Major == 5 && osInfo.Version.Minor == 1 && datetime.Year < 2007)
                            {
                                m_Print = true;
                                if (!m_Message.Contains(MelteDex.Properties.Resources.UI_Unsupported_DisplayAdapterOld))
                                {
                                    m_Message += MelteDex.Properties.Resources.UI_Unsupported_DisplayAdapterOld + System.Environment.NewLine + System.Environment.NewLine;
                                }
                            }
                        
                        }
                        catch (Exception ex)
                        {
                            output += "Driver Date: " + driverDate.Value.ToString() + System.Environment.NewLine;
                        }
                    }
                    
                    if (args.NewObject.Properties["DriverVersion"].Value != null)
                    {
                        output += "Driver Version: " + args.NewObject.Properties["DriverVersion"].Value.ToString() + System.Environment.NewLine;
                    }
                    
                    if (args.NewObject.Properties["LastErrorCode"].Value != null)
                    {
                        output += "Last Error Code: " + args.NewObject.Properties["LastErrorCode"].Value.ToString() + System.Environment.NewLine;
                    }
                    if (args.NewObject.Properties["ErrorDescription"].Value != null)
                    {
                        output += "Error Description: " + args.NewObject.Properties["ErrorDescription"].Value.ToString() + System.Environment.NewLine;
                    }
                    if (args.NewObject.Properties["ErrorCleared"].Value != null)
                    {
                        output += "Error Cleared: " + args.NewObject.Properties["ErrorCleared"].Value.ToString() + System.Environment.NewLine;
                    }
                 
                    Tracer.Debug("Displaying graphics information:\r\n" + output);
                }
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }

        }

        /// <summary>
        /// Returns true once the license window or the main window has been started. It returns
        /// false only when an exception escapes, which makes OnStartup quit.
        /// </summary>
        private bool runFirst()
        {
            bool returnValue;
            try
            {
                try
                {
                    // A failure to start licensing is logged, and the steps below then use
                    // whatever state LicenseHelper has.
                    LicenseHelper.Start();
                }
                catch (Exception ex)
                {
                    Tracer.Debug(ex);
                }

                // Registers port 5452 under the company and product names that a later instance
                // reads back with GetPort, so that instance can reach this one.
                BHO.BHOParams.RegisterPort(5452, SelvaZo.Properties.Resources.CompanyNameShort, SelvaZo.Properties.Resources.ProductNameShort);

                LicenseWindow licenseWindow = null;
				if ( LicenseHelper.LicenseMode == SylaRix.PRODUCT_RUNNING_MODE.ONEDAY &&
					( LicenseHelper.LicenseMode != SylaRix.PRODUCT_RUNNING_MODE.ONEDAY ||
							LicenseHelper.IsPaidVersion ) )
				{
                    licenseWindow = new LicenseWindow() { Topmost = true };
                    licenseWindow.Show();
                    // Decides what happens when the license window closes. The five listed modes
                    // end the process; any other mode collapses the window and opens the main
                    // window.
                    licenseWindow.Closing += (s, e) =>
                    {
                        switch (LicenseHelper.LicenseMode)
                        {
                            case SylaRix.PRODUCT_RUNNING_MODE.DENIED:
                            case SylaRix.PRODUCT_RUNNING_MODE.EXCEEDED:
                            case SylaRix.PRODUCT_RUNNING_MODE.WRONG_COMPUTER:
                            case SylaRix.PRODUCT_RUNNING_MODE.EXPIRED:
                            case SylaRix.PRODUCT_RUNNING_MODE.RM_INVALID:
                                Environment.Exit(0);
                                return;
                            default:
                                (s as System.Windows.Window).Visibility = System.Windows.Visibility.Collapsed;
                                OpenMainWindow();
                                return;
                        }
                    };
                    returnValue = true;
                }
				else
                {
                    OpenMainWindow();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// The main window is created and opened here in both paths of runFirst.
        /// </summary>
        private static void OpenMainWindow()
        {
            MainWindow mainWindow = new MainWindow();
            mainWindow.OpenUI();
        }

        /// <summary>
        /// Register or Unregister the BHO dll in the system.
        /// </summary>
        /// <returns>Zero if OK, Not Zero otherwise</returns>
        private static int RegisterBHO(bool register)
        {
            // Zero means success. It holds InstallHelper's exit code, or 1 when any step throws.
            int ret = 0;
            try
            {
                //note: due to problem with register, we try and clean this _before_ try to create again.
                BHO.BHOParams.registerBHO(5452, SelvaZo.Properties.Resources.CompanyNameShort, SelvaZo.Properties.Resources.ProductNameShort);

                //append the installer
                System.Diagnostics.Process process = new System.Diagnostics.Process();

                process.StartInfo.CreateNoWindow = false;
                // InstallHelper.exe is expected in the folder of the running executable, which is
                // also used as the working directory.
                process.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\InstallHelper.exe";
                //start as admin
                if (!IsAdminRights())
                {
                    // The runas verb asks Windows to elevate the helper when the current user is
                    // not already an administrator.
                    process.StartInfo.Verb = "runas";
                }

                if (register)
                {
                    // The helper's only argument is "reg" or "unreg", chosen by the register flag.
                    process.StartInfo.Arguments = "reg";
                }
                else
                {
                    process.StartInfo.Arguments = "unreg";
                }

                process.StartInfo.WorkingDirectory = System.Windows.Forms.Application.StartupPath;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                process.Start();
                // Blocks until the helper exits, so its exit code can be read.
                process.WaitForExit();
                ret = process.ExitCode;

                process.Close();
                process.Dispose();
            }
            catch (Exception ex)
            {
                ret = 1;
            }

            return ret;
        }

        //check if bho is indeed registered in the system.
        private static bool IsBHORegistered()
        {
            // Returns true only when the CLSID key exists, its CodeBase points at a folder holding
            // ObreZoBHO.dll, and the last subkey under InprocServer32 matches that DLL's product
            // version.
            bool returnValue = false;
            Microsoft.Win32.RegistryKey regKeyCLSID = null;

            string Wow6432Node = "";
            string programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            // A ProgramFiles(x86) folder marks a 64-bit Windows, so the lookups go through the
            // Wow6432Node view of the CLSID keys.
            if (System.IO.Directory.Exists(programFilesX86))
            {
                //this is 64 bit..
                Wow6432Node = "Wow6432Node\\";
            }

            try
            {
                //open the part of the installer information...
                regKeyCLSID = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Wow6432Node + "CLSID\\{E145AE0C-D4CE-495e-92A4-5D4AA0D6ABB0}");
                // If the key is missing, OpenSubKey returns null and Close throws. The catch then
                // leaves regKeyCLSID null, which is the not-found signal tested below.
                regKeyCLSID.Close();

            }
            catch (Exception e)
            {
                //doesnt exist..
            }

            // if CLSID key is found, check if the version is the latest.
            if (regKeyCLSID != null)
            {
                string path = "";
                Microsoft.Win32.RegistryKey myKey;
                object installDir;
                try
                {
                    myKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Wow6432Node + "CLSID\\{E145AE0C-D4CE-495e-92A4-5D4AA0D6ABB0}\\InprocServer32");

                    installDir = myKey.GetValue("CodeBase");
                    if (installDir == null)
                    {
                        myKey.Close();
                        return false;
                    }
                    path = Convert.ToString(installDir.ToString());
                    myKey.Close();

                    string path1 = System.Text.RegularExpressions.Regex.Replace(path, "file:///", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    path = System.Text.RegularExpressions.Regex.Replace(path1, "/ObreZoBHO.dll", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                }
                catch (Exception e)
                {
                    //doesnt exist..
                }

                FileVersionInfo fileVersionInfo = null;

                // Resets the variable so the same reference can be reused for the version check
                // below.
                regKeyCLSID = null;

                try
                {
                    // A code base whose folder lacks the DLL throws here and counts as not
                    // registered.
                    fileVersionInfo = FileVersionInfo.GetVersionInfo(path + "\\ObreZoBHO.dll");
                    regKeyCLSID = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(Wow6432Node + "CLSID\\{E145AE0C-D4CE-495e-92A4-5D4AA0D6ABB0}\\InprocServer32");
                    if (regKeyCLSID.GetSubKeyNames().GetValue(regKeyCLSID.SubKeyCount - 1).ToString() == fileVersionInfo.ProductVersion.ToString()) //update version if changed
                    {
                        returnValue = true;
                    }

                    regKeyCLSID.Close();
                }
                catch (Exception e)
                {
                    //doesn't exist.. this may mean that the bho has a different name.
                }
            }

            return returnValue;
        }

        private static bool IsAdminRights()
        {
            System.Security.Principal.WindowsPrincipal wp =
                new System.Security.Principal.WindowsPrincipal(
                System.Security.Principal.WindowsIdentity.GetCurrent());
            // True when the current Windows identity is in the built-in Administrators role.
            return (wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator));
        }

        /// <summary>
        /// A folder named like the app-data folder with a trailing "0" acts as a backup. When it
        /// exists, it replaces the current folder. The current folder is deleted first, because
        /// Directory.Move fails if the target already exists.
        /// </summary>
        private static void handleBackup()
        {
            string appDataFolder = AppGeneralInfo.SGAppDataFolder();
            string backupAppDataFolder = AppGeneralInfo.SGAppDataFolder() + "0";

            try
            {
                if (!System.IO.Directory.Exists(backupAppDataFolder))
                {
                    return;
                }

                if (System.IO.Directory.Exists(appDataFolder))
                {
                    System.IO.Directory.Delete(appDataFolder, true);
                }

                System.IO.Directory.Move(backupAppDataFolder, appDataFolder);
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }

        /// <summary>
        /// Create datafiles from resources to working folder
        /// </summary>
        private void createDataFiles()
        {


            //bad words files
            try
            {
                //create/check for LanneLor folder under ProgramData
                String dataFolder = AppGeneralInfo.DataFolder() + "\\";
                // Runs before the folder checks, so a restored backup is the folder that gets
                // filled below.
                handleBackup();

                //check if file folder exists.
                if (!Directory.Exists(dataFolder))
                {
                    System.IO.Directory.CreateDirectory(dataFolder);
                }

                //create images folder to store images for users.
                string imagesFolder = dataFolder + "images";
                if (!Directory.Exists(imagesFolder))
                {
                    System.IO.Directory.CreateDirectory(imagesFolder);
                }

                // FileMode.Create overwrites the file, so the word lists are rewritten from the
                // embedded resources on every start.
                using (System.IO.FileStream BadWordsFileStream = new FileStream(dataFolder + "BadWords.txt", System.IO.FileMode.Create))
                {
                    using (StreamSecureWriter sWriter = new StreamSecureWriter(BadWordsFileStream, System.Text.Encoding.UTF8))
                    {
                        sWriter.Write(MelteDex.Properties.Resources.BadWords, true);
                    }
                }

                using (System.IO.FileStream BadWordsFileStream = new FileStream(dataFolder + "BadWords.ja.txt", System.IO.FileMode.Create))
                {
                    using (StreamSecureWriter sWriter = new StreamSecureWriter(BadWordsFileStream, System.Text.Encoding.UTF8))
                    {
                        sWriter.Write(MelteDex.Properties.Resources.BadWords_ja, true);
                    }
                }
                //create default images
                MelteDex.Properties.Resources.big_no_image.Save(imagesFolder + @"\big_no_image.gif");
                // The images are saved again on every start. Because everything in this method
                // sits in one try block, a failure on any file skips the remaining files and
                // NotesHandler.Init.
                MelteDex.Properties.Resources.square_no_image.Save(imagesFolder + @"\square_no_image.bmp");
                MelteDex.Properties.Resources.big_no_image_female.Save(imagesFolder + @"\big_no_image_female.gif");
                MelteDex.Properties.Resources.sqr_female.Save(imagesFolder + @"\sqr_female.gif");
                MelteDex.Properties.Resources.square_suspect.Save(imagesFolder + @"\square_suspect.bmp");
                MelteDex.Properties.Resources.big_square_suspect.Save(imagesFolder + @"\big_square_suspect.bmp");
                MelteDex.Properties.Resources.Emily_square.Save(imagesFolder + @"\sample_account_square.bmp");
                MelteDex.Properties.Resources.Emily_large.Save(imagesFolder + @"\sample_account_large.png");
                MelteDex.Properties.Resources.Sample_User_Female_1.Save(imagesFolder + @"\sample_female_1_square.png");
                MelteDex.Properties.Resources.Sample_User_Female_1_Large.Save(imagesFolder + @"\sample_female_1_large.png");
                MelteDex.Properties.Resources.Sample_User_Female_2.Save(imagesFolder + @"\sample_female_2_square.png");
                MelteDex.Properties.Resources.Sample_User_Female_2_Large.Save(imagesFolder + @"\sample_female_2_large.png");
                MelteDex.Properties.Resources.Sample_User_Male_1.Save(imagesFolder + @"\sample_male_1_square.png");
                MelteDex.Properties.Resources.Sample_User_Male_1_Large.Save(imagesFolder + @"\sample_male_1_large.png");
                MelteDex.Properties.Resources.Sample_User_Male_2.Save(imagesFolder + @"\sample_male_2_square.png");
                MelteDex.Properties.Resources.Sample_User_Male_2_Large.Save(imagesFolder + @"\sample_male_2_large.png");
                // Runs only after all the files above have been written without an error.
                SelvaZo.NotesHandler.Init();
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }

        }

    }
}
