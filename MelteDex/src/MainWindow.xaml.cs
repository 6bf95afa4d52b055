using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelteDex.FirstTime;
using MelteDex.Infrastructure;
using MelteDex.Panels;
using MelteDex.SettingsGUI;
using SelvaZo;
using WinForms = System.Windows.Forms;

namespace MelteDex
{
    /// <summary>
    /// The program's window: the overview tiles, the warnings list and the two settings tabs in a
    /// MainPanel, and the tray icon. It starts the engine and is the engine's way back to the
    /// interface (IUIActions). Closing it only hides it; the tray menu's Exit ends the program.
    /// </summary>
    public partial class MainWindow : Window, IUIActions
    {
        private WinForms.NotifyIcon m_TrayIcon;
        private WarningsPanel m_WarningsPanel;
        private GeneralSettingsControl m_GeneralSettings;
        private TabItem m_GeneralSettingsTab;
        private DispatcherTimer m_UpdateTimer;
        private readonly HashSet<ISettingsControl> m_ChangedSettings = new HashSet<ISettingsControl>();

        /// <summary>
        /// Runs before any window exists: the UI thread takes the chosen interface language.
        /// </summary>
        public static void SetInitialLanguage()
        {
            LanguageHandler.SetLanguage();
        }

        public MainWindow()
        {
            InitializeComponent();

            // WPF makes the first window created the main one, and the licence window, the welcome
            // window or a message box can come first; the panels look this window up there.
            Application.Current.MainWindow = this;
            Title = Properties.Resources.ProductNameUI;
            sampleBandText.Text = Properties.Resources.UI_Sample_Red_Band;
            addAccountButton.Content = Properties.Resources.UI_Sample_Add_Account_Button_Label;
            FacebookThread.SetBanner(typeof(UserControlProductBanner));
        }

        /// <summary>
        /// Called once, at start-up. While no account is monitored it runs the welcome window and
        /// the first-run set-up (the demo choice opens the sample account); then it starts the
        /// engine, builds the tabs and the tray icon, and shows the window unless the program was
        /// started minimised, when only the tray icon shows.
        /// </summary>
        public void OpenUI()
        {
            // Loads the stores, so that the accounts are known before the set-up is offered.
            FacebookThread.InitMainThread();
            if (!SelectAccount())
            {
                Exit();
                return;
            }

            ObreZoStarter.Start(this);
            UIPopulator.FullScanCompleted += FullScanCompleted;
            BuildTabs();
            ShowSampleBand();
            CreateTrayIcon();
            m_UpdateTimer = new DispatcherTimer(TimeSpan.FromDays(1), DispatcherPriority.Normal, (s, e) => GetUpdate(), Dispatcher);

            if (App.startupState != WindowState.Minimized && IsPasswordOK(true))
            {
                Show();
                Activate();
            }
        }

        private bool SelectAccount()
        {
            while (FacebookThread.repository.GetAccountsID().Count == 0)
            {
                if (LicenseHelper.IsWelcomeScreenOn)
                {
                    WelcomeWindow welcome = new WelcomeWindow();
                    // Closing it other than by its buttons ends the process.
                    welcome.ShowDialog();
                    if (welcome.welcomeResult == WelcomeWindow.WelcomeWindowResult.DEMO)
                        return OpenSampleAccount();
                }

                WinForms.DialogResult result = RunFirstTimeSetup();
                // Retry is the "see demo" answer to the set-up's abort question.
                if (result == WinForms.DialogResult.Retry)
                    return OpenSampleAccount();
                if (result != WinForms.DialogResult.OK)
                    return false;
            }

            // The sample account is chosen only while it is the only one.
            FacebookThread.CurrentAccount = FacebookThread.repository.GetMainUserUid();
            return true;
        }

        private static WinForms.DialogResult RunFirstTimeSetup()
        {
            using (FormFirstTime firstTime = new FormFirstTime())
                return firstTime.ShowDialog();
        }

        private static bool OpenSampleAccount()
        {
            SampleAccount.CreateOnce();
            FacebookThread.CurrentAccount = ObreZoUser.SAMPLE_ACCOUNT_UID;
            return true;
        }

        private void ShowSampleBand()
        {
            sampleBand.Visibility = FacebookThread.CurrentAccount == ObreZoUser.SAMPLE_ACCOUNT_UID ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The band's button adds a real account through the first-run set-up, which then becomes
        /// the current one; "see demo" stays in the sample, and the set-up's other ends close the
        /// program as they do at start-up.
        /// </summary>
        private void addAccountButton_Click(object sender, RoutedEventArgs e)
        {
            WinForms.DialogResult result = RunFirstTimeSetup();
            if (result == WinForms.DialogResult.OK)
            {
                FacebookThread.CurrentAccount = FacebookThread.repository.GetMainUserUid();
                mainPanel.Tabs.Clear();
                BuildTabs();
                ShowSampleBand();
            }
            else if (result != WinForms.DialogResult.Retry)
            {
                Exit();
            }
        }

        private void BuildTabs()
        {
            m_WarningsPanel = new WarningsPanel();

            UniformGrid tiles = new UniformGrid { Columns = 3 };
            ObreZoAccountPolicy policy = FacebookThread.policyManager.GetAccountPolicy(FacebookThread.CurrentAccount, true);
            foreach (ObreZoAlertType alertType in Enum.GetValues(typeof(ObreZoAlertType)))
            {
                // FACE_TAG is raised by nothing and has no policy entry, as in AlertsRepository.
                if (alertType == ObreZoAlertType.NONE || alertType == ObreZoAlertType.FACE_TAG)
                    continue;
                OverviewItem tile = new OverviewItem();
                tile.Initialize(policy, alertType);
                tile.JumpToWarningsRequest += (s, e) => m_WarningsPanel.JumpTo();
                tiles.Children.Add(tile);
            }

            UserPolicySettingsControl policySettings = new UserPolicySettingsControl();
            policySettings.Initialize();
            m_GeneralSettings = new GeneralSettingsControl();
            m_GeneralSettingsTab = new TabItem { Header = Properties.Resources.UI_Tab_GeneralSettings, Content = m_GeneralSettings };

            // Subscribed after Initialize, whose own changes are not the user's.
            foreach (ISettingsControl settings in new ISettingsControl[] { policySettings, m_GeneralSettings })
                settings.SettingChanged += (s, e) => m_ChangedSettings.Add((ISettingsControl)s);

            mainPanel.Tabs.Add(new TabItem { Header = Properties.Resources.UI_Tab_Overview, Content = tiles });
            mainPanel.Tabs.Add(new TabItem { Header = Properties.Resources.UI_Tab_Warnings, Content = m_WarningsPanel });
            mainPanel.Tabs.Add(new TabItem { Header = Properties.Resources.UI_Tab_AccountOptions, Content = policySettings });
            mainPanel.Tabs.Add(m_GeneralSettingsTab);
        }

        /// <summary>
        /// Leaving a settings tab with changes asks whether to save them: No puts the stored values
        /// back; Yes saves, and a Save that refuses the input returns to the tab.
        /// </summary>
        private void mainPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem leftTab = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as TabItem : null;
            ISettingsControl settings = leftTab == null ? null : leftTab.Content as ISettingsControl;
            if (settings == null || !m_ChangedSettings.Remove(settings))
                return;

            if (LanneLorMessageBox.Show(Properties.Resources.UI_Settings_Save_Question, MessageBoxButton.YesNo, MessageBoxResult.Yes,
                    Properties.Resources.Yes, Properties.Resources.No) != MessageBoxResult.Yes)
            {
                settings.Reset();
                // Putting the stored values back raises SettingChanged too.
                m_ChangedSettings.Remove(settings);
            }
            else if (settings.Save())
            {
                FacebookThread.policyManager.SaveAsynch();
            }
            else
            {
                m_ChangedSettings.Add(settings);
                Dispatcher.BeginInvoke(new Action(() => leftTab.IsSelected = true));
            }
        }

        public void OpenGeneralSettings(bool setEmailFocus)
        {
            m_GeneralSettingsTab.IsSelected = true;
            if (setEmailFocus)
                m_GeneralSettings.SetEmailFocus();
        }

        private void CreateTrayIcon()
        {
            WinForms.ContextMenuStrip menu = new WinForms.ContextMenuStrip();
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_Open, null, (s, e) => CallForOpenUI());
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_FullScan, null, (s, e) => FullScan());
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_PrintNotes, null, (s, e) => PrintNotes());
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_License, null, (s, e) => new LicenseWindow().Show());
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_Help, null, (s, e) => mainPanel.HelpLink_MouseDown(null, null));
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_About, null,
                (s, e) => LanneLorMessageBox.Show(Properties.Resources.ProductNameUI + " " + AppGeneralInfo.SGAppVersion()));
            menu.Items.Add(Properties.Resources.TrayIcon_Menu_Exit, null, (s, e) => CloseApp());

            m_TrayIcon = new WinForms.NotifyIcon
            {
                Icon = Properties.Resources.tray_icon,
                Text = Properties.Resources.ProductNameUI,
                ContextMenuStrip = menu,
                Visible = true
            };
            m_TrayIcon.DoubleClick += (s, e) => CallForOpenUI();
            // A left click shows the scan status pop-up by the tray.
            m_TrayIcon.MouseClick += (s, e) =>
            {
                if (e.Button != WinForms.MouseButtons.Left)
                    return;
                ObreZoStarter.StatusForm.updateLocation(WinForms.Cursor.Position);
                ObreZoStarter.StatusForm.Show();
                ObreZoStarter.StatusForm.IsClosed = false;
            };
        }

        private static void FullScan()
        {
            FacebookThread.repository.SetReScan(FacebookThread.CurrentAccount);
            FacebookThread thread = FacebookThread.Instance(FacebookThread.CurrentAccount);
            if (thread != null)
                thread.TriggerFullScanNow();
        }

        /// <summary>
        /// Reports what a full scan found; when alerts were not found again, the report asks
        /// whether to delete them.
        /// </summary>
        private static void FullScanCompleted(object sender, EventArgs e)
        {
            bool shouldDelete;
            string results = FacebookThread.policyManager.GetFullScanResults(out shouldDelete);
            if (!shouldDelete)
            {
                if (results.Length > 0)
                    LanneLorMessageBox.Show(results);
            }
            else if (LanneLorMessageBox.Show(results, MessageBoxButton.YesNo, MessageBoxResult.Yes,
                         Properties.Resources.Yes, Properties.Resources.No) == MessageBoxResult.Yes)
            {
                FacebookThread.policyManager.DeleteOldWarningsOfFullScan();
            }
        }

        /// <summary>
        /// Prints the current account's warnings and the parent's notes on each contact.
        /// </summary>
        private static void PrintNotes()
        {
            StringBuilder html = new StringBuilder();
            foreach (UIUser user in UIPopulator.GetAllUsers().Where(u => u.HasWarnings))
            {
                html.Append("<h3>" + HttpUtility.HtmlEncode(user.FzUser.name) + "</h3>");
                foreach (ObreZoAlert alert in user.CurrentUserWarnings)
                    html.Append("<p>" + HttpUtility.HtmlEncode(WarningsPanel.WarningText(alert)) + "</p>");
                html.Append("<p><i>" + HttpUtility.HtmlEncode(FacebookThread.policyManager.GetParentNotes(user.FzUser.uid)) + "</i></p>");
            }

            if (html.Length == 0)
                LanneLorMessageBox.Show(Properties.Resources.UI_PrintNoWarningMsg);
            else
                new FormPrintNotes("<html><body>" + html + "</body></html>").Show();
        }

        /// <summary>
        /// Asks for the password when the interface is protected by one (isUILogin: to open it,
        /// otherwise to close the program). A failed password reset ends the program.
        /// </summary>
        private bool IsPasswordOK(bool isUILogin)
        {
            using (FormFirstTime prompt = new FormFirstTime(isUILogin))
            {
                if (!prompt.IsPassProtected())
                    return true;

                WinForms.DialogResult result = prompt.ShowDialog();
                if (result == WinForms.DialogResult.Abort)
                    Exit();
                return result == WinForms.DialogResult.OK;
            }
        }

        private void Exit()
        {
            if (m_TrayIcon != null)
                m_TrayIcon.Dispose();
            ObreZoStarter.Stop();
            Environment.Exit(0);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        #region IUIActions (called from the plug-in server's thread)

        public void CallForOpenUI()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsVisible || IsPasswordOK(true))
                {
                    Show();
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;
                    Activate();
                }
            }));
        }

        public void CallForOpenUIWarnings()
        {
            CallForOpenUI();
            Dispatcher.BeginInvoke(new Action(() => m_WarningsPanel.JumpTo()));
        }

        /// <summary>
        /// Opens the warnings of the contact uid, as seen from the monitored account accountID.
        /// </summary>
        public void CallForOpenUI(long accountID, long uid)
        {
            CallForOpenUIWarnings();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (FacebookThread.repository.GetAccountsID().Contains(accountID))
                    FacebookThread.CurrentAccount = accountID;
                UIUser user = UIPopulator.GetAllUsers().FirstOrDefault(u => u.FzUser.uid == uid);
                if (user != null)
                    m_WarningsPanel.SelectUser(user);
            }));
        }

        public void CloseApp()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsPasswordOK(false))
                    Exit();
            }));
        }

        public void ShowMessage(string msg)
        {
            Dispatcher.BeginInvoke(new Action(() => LanneLorMessageBox.Show(msg)));
        }

        /// <summary>
        /// Starts the updater, which checks for a new version and reports back to the plug-in
        /// server.
        /// </summary>
        public void GetUpdate()
        {
            new Updater().UpdateNow();
        }

        public void ShowNotifier(string msg, string btnYes, string btnNo, MessageBoxButton buttons, MessageBoxResult defaultResult, NotifierClosedCallback callback)
        {
            Dispatcher.BeginInvoke(new Action(() => callback(LanneLorMessageBox.Show(msg, buttons, defaultResult, btnYes, btnNo))));
        }

        /// <summary>
        /// When the next update check runs ("remind me later").
        /// </summary>
        public void SetTimerInterval(TimeSpan interval)
        {
            Dispatcher.BeginInvoke(new Action(() => m_UpdateTimer.Interval = interval));
        }

        #endregion
    }
}
