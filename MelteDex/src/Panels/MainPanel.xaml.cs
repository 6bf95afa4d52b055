/*
 * Code-behind for the main panel. It forwards the tab control's own selection changes. It slides a
 * collapsible help border down to a strip and re-places that strip whenever the main window
 * changes state. It also switches HelpManager's active help text while the pointer is over the
 * share button or hyperlink. The share and support handlers build URLs, open them through the
 * shell, and pass any exception to Tracer.Debug.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SelvaZo;
using System.Windows.Threading;
using MelteDex.Infrastructure;
using System.Collections.ObjectModel;
using MelteDex.Managers;

namespace MelteDex.Panels
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel
    {
        /// <summary>
        /// This is the backing list for Tabs, and the setter swaps it without raising any change
        /// notification.
        /// </summary>
        private ObservableCollection<TabItem> m_Tabs = new ObservableCollection<TabItem>();


        #region Ctor
        public MainPanel()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Private Methods

        private void tabControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Paired with the subscription in tabControl_Loaded, so the handler is attached only
            // while the tab control is loaded.
            UsersHolder.BatchUserDetailsOrWarningsChanged -= new BatchObjectChangedEventHandler(UsersHolder_BatchUserDetailsOrWarningsChanged);
        }

        private void tabControl_Loaded(object sender, RoutedEventArgs e)
        {
            UsersHolder.BatchUserDetailsOrWarningsChanged += new BatchObjectChangedEventHandler(UsersHolder_BatchUserDetailsOrWarningsChanged);
        }

        private void UsersHolder_BatchUserDetailsOrWarningsChanged()
        {
        }

        #endregion

        #region Public Properties
        public ObservableCollection<TabItem> Tabs
        {
            get { return m_Tabs; }
            set { m_Tabs = value; }
        }
        #endregion

        #region events
        // Routed events are a Windows Presentation Foundation (WPF) feature for handling events that are hosted only by certain controls.
        // In WPF apps, typically you will work with the UserControl rather than accessing any controls in template directly.
        // Just handle forwarding routed events that are important to the user of your user control.
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes from selectors nested inside the tabs also bubble up to this
            // handler, and comparing with OriginalSource forwards only those raised by the tab
            // control itself.
            if (sender == e.OriginalSource)
                if (SelectionChanged != null)
                {
                    SelectionChanged(sender, e);
                }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Set by Border_Collapsed and read by MainWindow_StateChanged, which is only subscribed
        /// after that assignment.
        /// </summary>
        private new FrameworkElement border;
        private double lastHeight;

        /// <summary>
        /// Wired to Expander.Collapsed in XAML: it slides the help border down so that only a
        /// 65-pixel strip stays at the bottom of the grid cell.
        /// </summary>
        private void Border_Collapsed(object sender, RoutedEventArgs e)
        {
            border = sender as FrameworkElement;
            // The top margin is the parent's height minus 65, e.g. a 300-pixel parent gives a top
            // margin of 235, with 5 kept on the other sides.
            ThicknessAnimation marginAnimation = new ThicknessAnimation(new Thickness(5, ((border.Parent as FrameworkElement).ActualHeight - 65), 5, 5),
                new Duration(TimeSpan.FromSeconds(0.4)));
            lastHeight = border.ActualHeight;
            (sender as FrameworkElement).BeginAnimation(UserControl.MarginProperty, marginAnimation);
            // While collapsed, the strip is re-placed on every window state change, such as
            // maximize or restore. Each collapse adds one subscription, and Border_Expanded
            // removes one.
            Application.Current.MainWindow.StateChanged += new EventHandler(MainWindow_StateChanged);
        }

        /// <summary>
        /// Wired to Expander.Expanded in XAML: animates the margin back to 5 on all sides.
        /// </summary>
        private void Border_Expanded(object sender, RoutedEventArgs e)
        {
            ThicknessAnimation marginAnimation = new ThicknessAnimation(new Thickness(5, 5, 5, 5),
                new Duration(TimeSpan.FromSeconds(0.4)));
            (sender as FrameworkElement).BeginAnimation(UserControl.MarginProperty, marginAnimation);
            try
            {
                // Removing with a new delegate works because delegates to the same method on the
                // same instance compare equal, and removing one that is not attached does nothing.
                Application.Current.MainWindow.StateChanged -= new EventHandler(MainWindow_StateChanged);
            }
            catch (Exception)
            {
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // A zero-interval DispatcherTimer runs its tick on a later dispatcher pass at
            // background priority, after the window has laid out in its new state, so the parent's
            // ActualHeight read there is already the new one.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler((_sender, _e) =>
                {
                    // A zero-duration animation snaps the margin straight to the new parent height
                    // minus 65, replacing the collapse animation.
                    ThicknessAnimation marginAnimation = new ThicknessAnimation(new Thickness(5, ((border.Parent as FrameworkElement).ActualHeight - 65), 5, 5),
                                                                                    new Duration(TimeSpan.FromSeconds(0)));
                    // The timer stops itself after one tick, so each state change re-places the
                    // strip once.
                    border.BeginAnimation(UserControl.MarginProperty, marginAnimation);
                    (_sender as DispatcherTimer).Stop();
                }
                );
            timer.Interval = TimeSpan.FromMilliseconds(0);
            timer.Start();
        }

        private void ShareButton_MouseEnter(object sender, MouseEventArgs e)
        {
            HelpManager.Instance.ActiveHelp = Properties.Resources.HelpShare;
        }

        private void ShareButton_MouseLeave(object sender, MouseEventArgs e)
        {
            HelpManager.Instance.ActiveHelp = Properties.Resources.Original_Help;
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The share is counted before the URL is built, so it is recorded even if starting
                // the process later throws.
                FacebookThread.policyManager.IncrementCounter(ObreZoStats.eStatActions.SHARE);

                Process process = new Process();
                process.StartInfo.UseShellExecute = true;
                // The image and redirect values are stored already percent-encoded, the resource
                // texts below are encoded with UrlEncode at run time, and HU100 is appended
                // unencoded.
                string imageLocation = @"http%3A%2F%2Fdownload.vendor.example%2Fbin%2Fimages%2Fbox-shot%2Flannelor%2FLanneLor_Box_Shot.jpg";
                string siteRedirect = @"http%3A%2F%2Fwww.vendor.example%2Flannelor%2Fme?hu100=" + LicenseHelper.HU100;
                string description = System.Web.HttpUtility.UrlEncode(Properties.Resources.UI_Share_Description);
                string caption = System.Web.HttpUtility.UrlEncode(Properties.Resources.UI_Share_Caption);
                string personalMessage = System.Web.HttpUtility.UrlEncode(Properties.Resources.UI_Share_PersonalMessage);

                // With UseShellExecute set, starting a URL opens it through the shell's default
                // handler, normally the browser.
                process.StartInfo.FileName = @"http://www.facebook.com/dialog/feed?_path=feed&app_id=" + SelvaZo.Properties.Settings.Default.APPID +
                                             @"&redirect_uri=" + siteRedirect + @"&display=page&link=+http%3A%2F%2Fwww.vendor.example%2Flannelor%2F?hu100-referrer=" + LicenseHelper.HU100 +
                                             @"&description=" + description + @"&picture=" + imageLocation + @"&caption=" + caption + @"&message=" + personalMessage + @"&from_login=1";
                process.Start();
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }




        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            HelpManager.Instance.ActiveHelp = Properties.Resources.HelpLink;
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            HelpManager.Instance.ActiveHelp = Properties.Resources.Original_Help;
        }

        private void background_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // First throws InvalidOperationException when no TextBlock named helpBlock is found
            // under the sender.
            TextBlock block = WPFHelper.FindChildrenOfType<TextBlock>(sender as DependencyObject).First(p => p.Name == "helpBlock");

            // Below 200 pixels of height the help text uses size 10, and from 200 up it uses size
            // 12.
            if (e.NewSize.Height < 200)
            {
                block.FontSize = 10;
                return;
            }
            block.FontSize = 12;
        }

        /// <summary>
        /// Makes HelpManager.Instance the data context for the help text. The mouse enter and leave
        /// handlers switch its ActiveHelp between a specific help string and Original_Help.
        /// </summary>
        private void helpBlock_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).DataContext = HelpManager.Instance;
        }

        internal void HelpLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.UseShellExecute = true;
                string strModeRedirect = LicenseHelper.GetRedirectMode();
                // Substring throws for a culture string shorter than two characters, and the catch
                // below then logs it and opens nothing.
                string strLanguageCodeShort = LanguageHandler.Instance.Culture.Substring(0, 2); //lowercase two-letter language code defined in ISO 639-1. Required.
                // The support URL carries the OEM code, the product code, the license-derived
                // redirect mode and the two-letter language.
                process.StartInfo.FileName = @"http://redirect.vendor.example/redirect/route?oem=" + AppGeneralInfo.OEMCode() + "&prod=" + LicenseHelper.PRODUCT_CODE +
                                                @"&mode=" + strModeRedirect + @"&app=inclient&lang=" + strLanguageCodeShort + @"&date=1&link_id=3&dest=support";
                process.Start();
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }
        #endregion
    }
}
