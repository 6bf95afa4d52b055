/*
 * A WPF user control that shows one alert type's status: a switch bound to the account policy, a
 * list of up to 11 found users, their count and a scanning indicator with animated progress
 * characters. Initialize must run before the item reacts to scanning, account or size changes,
 * because it creates the progress timer, subscribes to those events, loads the users and sets
 * m_UserSet so later switch changes are written to the policy. Refresh derives IsOn from the
 * policy, and the IsOn change callback picks one of four item container styles (medium or small,
 * colour or grayscale) from shouldUseMediumImages, which follows the main window's state.
 * UpdateScanningStatus queues work on the dispatcher that rereads the policy and swaps
 * StatusScanning and StatusOK, and StatusScanning's visibility in turn starts and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SelvaZo;
using MelteDex.Infrastructure;
using MelteDex.Managers;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// Interaction logic for OverviewItem.xaml
/// </summary>
namespace MelteDex.Panels
{
    public partial class OverviewItem : UserControl, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Policy last passed to Refresh, or reread in onoff_Checked just before it is changed and
        /// saved.
        /// </summary>
        private ObreZoAccountPolicy m_Policy;
        /// <summary>
        /// Stays false until Initialize has loaded users and count; onoff_Checked ignores switch
        /// changes while it is false.
        /// </summary>
        private bool m_UserSet = false;
        /// <summary>
        /// Cached result of the WarningsPanel property lookup.
        /// </summary>
        private WarningsPanel m_WarningsPanel;
        /// <summary>
        /// Created in Initialize with a one-second interval; StatusScanning_IsVisibleChanged starts
        /// and stops it, so that handler depends on Initialize having run.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_Timer;

        /// <summary>
        /// Number of extra progress characters for the next tick, kept in the range 0 to 2.
        /// </summary>
        private int m_DotCount;

        /// <summary>
        /// True only after the main window was maximized on a screen taller than 900 device pixels;
        /// selects medium instead of small container styles.
        /// </summary>
        private bool shouldUseMediumImages = false;

        #endregion Private Fields

        #region Private (Locked) Properties

        private BulkObservableCollection<SelvaZo.UIUser> WarnedUsers { get; set; }

        /// <summary>
        /// Looked up on first access by walking the main panel's tabs; while no WarningsPanel tab
        /// is found the field stays null and the search repeats on the next access.
        /// </summary>
        private WarningsPanel WarningsPanel
        {
            get
            {
                if (m_WarningsPanel == null)
                {
                    MainPanel mainPanel = WPFHelper.FindChildOfType<MainPanel>(Application.Current.MainWindow);
#pragma warning disable 219
                    m_WarningsPanel = null;
                    // Double check because WPFHelper could have returned a wrong object
                    foreach (System.Windows.Controls.TabItem tab in mainPanel.Tabs)
                    {
                        // The first tab whose content is a WarningsPanel is used and the loop
                        // stops there.
                        if (tab.Content is WarningsPanel)
                        {
                            m_WarningsPanel = (WarningsPanel)tab.Content;
                            break;
                        }
                    }
#pragma warning restore 219
                }
                return m_WarningsPanel;
            }
        }

        #endregion Private (Locked) Properties

        /// <summary>
        /// Raised when the item's text block is clicked, and only if a handler is attached.
        /// </summary>
        public event EventHandler JumpToWarningsRequest;

        #region Public Properties

        /// <summary>
        /// Set only by Initialize; stays NONE, the registered default, until then.
        /// </summary>
        public SelvaZo.ObreZoAlertType AlertType
        {
            get { return (SelvaZo.ObreZoAlertType)GetValue(AlertTypeProperty); }
            private set { SetValue(AlertTypeProperty, value); }
        }

        [Category("Specific Properties")]
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        [Category("Specific Properties")]
        public bool DisplayWarningSign
        {
            get { return (bool)GetValue(DisplayWarningSignProperty); }
            set { SetValue(DisplayWarningSignProperty, value); }
        }

        [Category("Specific Properties")]
        public string FeatureName
        {
            get { return (string)GetValue(FeatureNameProperty); }
            set { SetValue(FeatureNameProperty, value); }
        }

        [Category("Specific Properties")]
        public UserUpdateableCount UsersNumber
        {
            get { return (UserUpdateableCount)GetValue(UsersNumberProperty); }
            set { SetValue(UsersNumberProperty, value); }
        }



        #endregion Public Properties

        #region Public (DependencyProperty) Fields

        public static readonly DependencyProperty AlertTypeProperty
            = DependencyProperty.Register("AlertType", typeof(SelvaZo.ObreZoAlertType), typeof(OverviewItem),
                                          new UIPropertyMetadata(ObreZoAlertType.NONE));

        /// <summary>
        /// Default is true, and WPF calls OnIsOnChanged only when the value actually changes, so
        /// assigning true to an item that is already on does not restyle it.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty
            = DependencyProperty.Register("IsOn", typeof(bool), typeof(OverviewItem),
                                          new UIPropertyMetadata(true, OnIsOnChanged));

        public static readonly DependencyProperty DisplayWarningSignProperty
            = DependencyProperty.Register("DisplayWarningSign", typeof(bool), typeof(OverviewItem), new UIPropertyMetadata(true));

        public static readonly DependencyProperty FeatureNameProperty
            = DependencyProperty.Register("FeatureName", typeof(string), typeof(OverviewItem), new UIPropertyMetadata(String.Empty));

        public static readonly DependencyProperty UsersNumberProperty
            = DependencyProperty.Register("UsersNumber", typeof(UserUpdateableCount), typeof(OverviewItem), new UIPropertyMetadata(UserUpdateableCount.Empty));

        #endregion Public (DependencyProperty) Fields

        public OverviewItem()
        {
            InitializeComponent();

            // Subscribed in the constructor, so Application.Current.MainWindow must exist when the
            // control is created, and window state changes are handled even before Initialize.
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // The flag is cleared on every state change, so it stays false for minimized windows
            // and for screens 900 pixels tall or less.
            shouldUseMediumImages = false;

            // The height comes from the device bounds of the screen holding the main window; with
            // a height of 1080 the switch below runs, with 768 the container style is left as it
            // was.
            if(WpfScreen.GetScreenFrom(Application.Current.MainWindow).DeviceBounds.Height > 900)
            {
                switch (((Window)sender).WindowState)
                {
                    // Maximized picks the medium style, Normal the small one, each in grayscale
                    // when IsOn is false; other states change nothing.
                    case WindowState.Maximized:
                        shouldUseMediumImages = true;
                        if (IsOn)
                            FoundUsersPanel.ItemContainerStyle = Resources["MediumUserContainerStyle"] as Style;
                        else
                            FoundUsersPanel.ItemContainerStyle = Resources["MediumUserContainerStyleGrayscale"] as Style;
                        break;
                    case WindowState.Normal:
                        if (IsOn)
                            FoundUsersPanel.ItemContainerStyle = Resources["SmallUserContainerStyle"] as Style;
                        else
                            FoundUsersPanel.ItemContainerStyle = Resources["SmallUserContainerStyleGrayscale"] as Style;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A null policy is stored and nothing else changes, so IsOn keeps its old value.
        /// DISABLE turns the switch off, DETECT and BLOCK turn it on, and any other action
        /// leaves it unchanged.
        /// </summary>
        public void Refresh(ObreZoAccountPolicy policy, ObreZoAlertType alertType)
        {
            m_Policy = policy;

            if (m_Policy == null)
            {
                return;
            }

            // Refresh UI
            ObreZoPolicyAction obreZoAction = m_Policy.getActionForUI(alertType, ObreZoAlertSubType.NONE);

            // Assigning IsOn here runs OnIsOnChanged only if the new value differs from the
            // current one.
            switch (obreZoAction.policyAction)
            {
                case ObreZoAccountPolicy.ePolicyAction.DISABLE: IsOn = false; break;
                case ObreZoAccountPolicy.ePolicyAction.DETECT: IsOn = true; break;
                case ObreZoAccountPolicy.ePolicyAction.BLOCK: IsOn = true; break;
                default: break;
            }
        }

        public void Initialize(ObreZoAccountPolicy policy, ObreZoAlertType alertType)
        {
            // Set up scanning progress timer

            m_Timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(1),
                                                                   System.Windows.Threading.DispatcherPriority.Background,
                                                                   m_Timer_Tick, Dispatcher);
            // The counter starts at zero, so the first tick shows the word followed by one
            // progress character.
            m_DotCount = 0;

            // Set up UI
            AlertType = alertType;
            FeatureName = TextUtils.GetWarningStringByType(alertType, true, false);


            // Subscribing here rather than in the constructor means scanning-state and account
            // changes reach the item only after Initialize.
            UIPopulator.ScanningStateUpdated +=UIPopulator_ScanningStateUpdated;
            FacebookThread.CurrentAccountChanged += new EventHandler(FacebookThread_CurrentAccountChanged);

            // Refresh runs while m_UserSet is still false, so the IsOn it sets is not written back
            // through onoff_Checked.
            Refresh(policy, alertType);

            // Only up to 11 users for this alert type are shown in the panel.
            FoundUsersPanel.ItemsSource = UsersHolder.Instance.GetUsersByAlertAndAmount(alertType, 11);

            UsersNumber = UsersHolder.Instance.GetUsersCountByAlert(alertType);


            // The count object raises PropertyChanged when it changes; the handler ignores its
            // arguments, so calling it directly with null on the next line applies the initial
            // count.
            UsersNumber.PropertyChanged += UsersNumber_PropertyChanged;
            UsersNumber_PropertyChanged(null, EventArgs.Empty);

            m_UserSet = true;


            // The initial scanning state is read for the current account and this item's alert
            // type.
            bool isScanning = FacebookThread.policyManager.IsScanningState(FacebookThread.CurrentAccount, alertType);
            UpdateScanningStatus(isScanning);

            this.SizeChanged += OverviewItem_SizeChanged;
        }

        private void OverviewItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Below 60 pixels of height the scanning grid gives way to the plain number, for
            // example 50 shows the number and 60 shows the grid.
            if (ActualHeight < 60)
            {
                scanningGrid.Visibility = Visibility.Collapsed;
                showNumber.Visibility = Visibility.Visible;
            }
            else
            {
                scanningGrid.Visibility = Visibility.Visible;
                showNumber.Visibility = Visibility.Collapsed;
            }
        }

        private void UsersNumber_PropertyChanged(object sender, EventArgs e)
        {
            // A count of zero disables the text blocks, hides the user list and shows the OK
            // panel; any other count does the reverse.
            if (UsersNumber.Count == 0)
            {
                textBlocks.IsEnabled = false;
                FoundUsersPanel.Visibility = Visibility.Collapsed;
                OkPanel.Visibility = Visibility.Visible;
            }
            else
            {
                textBlocks.IsEnabled = true;
                FoundUsersPanel.Visibility = Visibility.Visible;
                OkPanel.Visibility = Visibility.Collapsed;
            }
        }

        void FacebookThread_CurrentAccountChanged(object sender, EventArgs e)
        {
            // After an account switch the scanning state is reread for the new account.
            bool isScanning = FacebookThread.policyManager.IsScanningState(FacebookThread.CurrentAccount, AlertType);
            UpdateScanningStatus(isScanning);
        }

        private void UIPopulator_ScanningStateUpdated(object sender, EventArgs e)
        {
            // The scanning state arrives boxed in the sender argument; events sent with any other
            // sender are ignored.
            if (sender is bool)
            {
                UpdateScanningStatus(((bool)sender));
            }
        }

        /// <summary>
        /// m_DotCount cycles 0, 1, 2, so the text gets 1, 2, 3 progress characters on successive
        /// one-second ticks and then starts again at 1.
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            // The text is rebuilt from scratch on each tick, so with m_DotCount at 2 it becomes
            // the word plus three progress characters instead of growing without end.
            StatusScanning.Text = Properties.Resources.UI_Scanning_Progress_Word + Properties.Resources.UI_Scanning_Progress_Character;
            for (int i = 0; i < m_DotCount; i++)
            {
                StatusScanning.Text += Properties.Resources.UI_Scanning_Progress_Character;
            }
            ++m_DotCount;
            if (m_DotCount > 2)
            {
                m_DotCount = 0;
            }
        }

        private void FoundUsersPanel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless a WarningsPanel tab exists and a user is selected; JumpTo
            // runs before SelectUser.
            if (WarningsPanel != null)
            {
                if (FoundUsersPanel.SelectedValue != null)
                {
                    this.WarningsPanel.JumpTo();
                    WarningsPanel.SelectUser(this.FoundUsersPanel.SelectedValue as UIUser);
                }
            }
        }


        #region Property Handlers

        private void InvokePropertyChanged(String propertyName)
        {
            // Raises PropertyChanged only when invocation is not suppressed and a handler is
            // attached.
            if (!DisablePropertyChangedInvocation && PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool DisablePropertyChangedInvocation = false;

        #endregion Property Handlers

        #region Dependency Property Handlers

        private static void OnIsOnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The static callback receives the control whose IsOn changed.
            OverviewItem overviewItem = (OverviewItem)sender;

            // True chooses the colour style, false the grayscale one; shouldUseMediumImages then
            // picks medium or small, so an off item in a maximized window on a tall screen gets
            // MediumUserContainerStyleGrayscale.
            if ((bool)(e.NewValue))
            {
                if (overviewItem.shouldUseMediumImages)
                    overviewItem.FoundUsersPanel.ItemContainerStyle = overviewItem.Resources["MediumUserContainerStyle"] as Style;
                else
                    overviewItem.FoundUsersPanel.ItemContainerStyle = overviewItem.Resources["SmallUserContainerStyle"] as Style;
            }
            else
            {
                if (overviewItem.shouldUseMediumImages)
                    overviewItem.FoundUsersPanel.ItemContainerStyle = overviewItem.Resources["MediumUserContainerStyleGrayscale"] as Style;
                else
                    overviewItem.FoundUsersPanel.ItemContainerStyle = overviewItem.Resources["SmallUserContainerStyleGrayscale"] as Style;
            }

            overviewItem.UpdateOnOffLook();
        }

        #endregion Dependency Property Handlers

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Raising the event is left to whoever subscribed; with no handler the click does
            // nothing.
            if (JumpToWarningsRequest != null)
            {
                JumpToWarningsRequest(this, EventArgs.Empty);
            }
        }

        private void UpdateOnOffLook()
        {
            bool isLoginSuccess;
            FacebookThread.repository.IsAuthorized(FacebookThread.CurrentAccount, out isLoginSuccess);

            // When off, the feature text and status are greyed and StatusOK reads Inactive; a
            // visible scanning indicator is swapped for StatusOK, which also stops the timer
            // through StatusScanning_IsVisibleChanged.
            if (IsOn == false)
            {
                featureText.Foreground = Brushes.Gray;

                StatusScanning.Foreground = Brushes.LightGray;
                StatusOK.Foreground = Brushes.Gray;

                StatusOK.Text = Properties.XamlLocalization.Inactive;

                if (StatusScanning.Visibility == Visibility.Visible)
                {
                    StatusScanning.Visibility = Visibility.Collapsed;
                    StatusOK.Visibility = Visibility.Visible;
                }

            }
            else
            {
                BrushConverter brushConverter = new BrushConverter();

                // The feature text and the OK status use fixed hex colours converted by
                // BrushConverter.
                featureText.Foreground = (Brush)brushConverter.ConvertFrom("#3C89C3");

                // When on, StatusOK reads No_Problems but is only made visible if the scanning
                // indicator is not showing.
                StatusOK.Text = Properties.XamlLocalization.No_Problems;

                if (StatusScanning.Visibility != Visibility.Visible)
                {
                    StatusOK.Visibility = Visibility.Visible;
                }

                StatusOK.Foreground = (Brush)brushConverter.ConvertFrom("#FF94C84F");
                StatusScanning.Foreground = Brushes.Gray;
            }
        }

        private void featureText_Loaded(object sender, RoutedEventArgs e)
        {
            // Same enable rule as UsersNumber_PropertyChanged, applied when the text loads, so a
            // zero count starts disabled.
            if (UsersNumber.Count == 0)
            {
                textBlocks.IsEnabled = false;
            }
            else
            {
                textBlocks.IsEnabled = true;
            }
        }

        private void DockPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // The help text starts with the feature name and a colon; an extra blank line follows
            // only when the culture is en-US.
            string message = FeatureName + ":" + Environment.NewLine;

            if (LanguageHandler.Instance.Culture == "en-US")
            {
                message += Environment.NewLine;
            }

            if (sender is OnOffButton)
            {
                // An on switch shows the help for turning it off, and an off switch the help for
                // turning it on.
                if (((sender as OnOffButton).IsOn))
                {
                    message += Properties.Resources.HelpOff;
                }
                else
                {
                    message += Properties.Resources.HelpOn;
                }
            }
            else if (sender is TextBlock)
            {
                // Only a text block reading exactly "Settings..." adds settings help; other text
                // blocks leave just the heading.
                if (((sender as TextBlock).Text == "Settings..."))
                    message += Properties.Resources.HelpSettings;

            }
            else
            {
                // Any other element gets the tooltip text for this alert type with subtype NONE.
                message += ObreZoAlert.getTypeTooltip(AlertType, ObreZoAlertSubType.NONE);
            }

            HelpManager.Instance.ActiveHelp = message;
        }

        private void DockPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the panel restores the help text saved as ActiveHelpOriginal.
            HelpManager.Instance.ActiveHelp = HelpManager.Instance.ActiveHelpOriginal;
        }

        private void UpdateScanningStatus(bool isScanning)
        {
            // The work is queued on the control's dispatcher, so UI elements are changed on its
            // thread and this method returns before the work runs.
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                                                            {
                                                                ObreZoAccountPolicy accountPolicy = FacebookThread.policyManager.GetAccountPolicy(FacebookThread.CurrentAccount, true);
                                                                // Rereading the policy first can change IsOn, which
                                                                // the visibility choices below then use.
                                                                Refresh(accountPolicy, AlertType);

                                                                // Determine login state
                                                                bool isLoginSuccess;
                                                                FacebookThread.repository.IsAuthorized(FacebookThread.CurrentAccount, out isLoginSuccess);

                                                                // Scanning and on shows the scanning indicator;
                                                                // scanning and off shows StatusOK with Inactive; not
                                                                // scanning always hides the indicator and shows
                                                                // StatusOK with Inactive or No_Problems.
                                                                if (isScanning)
                                                                {
                                                                    if (IsOn == false)
                                                                    {
                                                                        StatusScanning.Visibility = Visibility.Collapsed;
                                                                        StatusOK.Visibility = Visibility.Visible;
                                                                        StatusOK.Text = Properties.XamlLocalization.Inactive;
                                                                    }
                                                                    else
                                                                    {
                                                                        StatusOK.Visibility = Visibility.Collapsed;
                                                                        StatusScanning.Visibility = Visibility.Visible;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (IsOn == false)
                                                                    {
                                                                        StatusOK.Visibility = Visibility.Visible;
                                                                        StatusOK.Text = Properties.XamlLocalization.Inactive;
                                                                    }
                                                                    else
                                                                    {
                                                                        StatusOK.Visibility = Visibility.Visible;
                                                                        StatusOK.Text = Properties.XamlLocalization.No_Problems;
                                                                    }

                                                                    StatusScanning.Visibility = Visibility.Collapsed;
                                                                }


                                                            }), null);
        }


        private void FoundUsersPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the selection when the pointer leaves means a double click acts only on a
            // user selected while the pointer is over the list.
            this.FoundUsersPanel.SelectedIndex = -1;
        }

        private void StatusScanning_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The progress timer runs only while the scanning indicator is visible.
            if ((bool)(e.NewValue))
            {
                m_Timer.Start();
            }
            else
            {
                m_Timer.Stop();
            }
        }

        private void FoundUsersPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the same four-way style choice as OnIsOnChanged when the list loads, since
            // that callback does not run if IsOn keeps its default of true.
            if (IsOn)
            {
                if (shouldUseMediumImages)
                    FoundUsersPanel.ItemContainerStyle = Resources["MediumUserContainerStyle"] as Style;
                else
                    FoundUsersPanel.ItemContainerStyle = Resources["SmallUserContainerStyle"] as Style;
            }
            else
            {
                if (shouldUseMediumImages)
                    FoundUsersPanel.ItemContainerStyle = Resources["MediumUserContainerStyleGrayscale"] as Style;
                else
                    FoundUsersPanel.ItemContainerStyle = Resources["SmallUserContainerStyleGrayscale"] as Style;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible rereads the current account's policy and refreshes IsOn; becoming
            // hidden does nothing.
            if ((bool)(e.NewValue))
            {
                OverviewItem overviewItem = (OverviewItem)sender;
                ObreZoAccountPolicy accountPolicy = FacebookThread.policyManager.GetAccountPolicy(FacebookThread.CurrentAccount, true);

                overviewItem.Refresh(accountPolicy, overviewItem.AlertType);
            }
        }

        private void onoff_Checked(bool value)
        {
            // Switch changes before Initialize finishes are ignored, so the policy is not written
            // while the item is being set up.
            if (m_UserSet)
            {

                // The policy is reread for the current account rather than using the one stored by
                // the last Refresh.
                m_Policy = FacebookThread.policyManager.GetAccountPolicy(FacebookThread.CurrentAccount, true);

                // The default value is always overwritten below: true maps to DETECT and false to
                // DISABLE, so this switch never sets BLOCK.
                ObreZoAccountPolicy.ePolicyAction policyAction = new ObreZoAccountPolicy.ePolicyAction();
                if (value)
                {
                    policyAction = ObreZoAccountPolicy.ePolicyAction.DETECT;
                }
                else
                {
                    policyAction = ObreZoAccountPolicy.ePolicyAction.DISABLE;
                }

                // The new action is set on the object returned for this alert type with subtype
                // NONE, then the whole policy is handed to SetPolicyForAccount and an asynchronous
                // save is started.
                m_Policy.getActionForUI(AlertType, ObreZoAlertSubType.NONE).policyAction = policyAction;

                FacebookThread.policyManager.SetPolicyForAccount(m_Policy);
                FacebookThread.policyManager.SaveAsynch();
            }
        }
    }
}
