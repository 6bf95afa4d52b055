/*
 * A user popup's content control that opens the user's profile link in the default browser,
 * triggers a scan of the bound user, and navigates to the warnings tab. The warnings tab is found
 * lazily by searching the main window's tabs and then cached for the button handlers and the
 * constructor. Its automation peer reports no children.
 */
#pragma warning disable 1591

namespace MelteDex.Panels
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Diagnostics;
    using System.Collections.Generic;

    using SelvaZo;

    using MelteDex.Infrastructure;

    /// <summary>
    /// Interaction logic for UserTooltip.xaml
    /// </summary>
    public partial class UserTooltip : UserControl
    {

        /// <summary>
        /// Cached once found; stays null and is searched again on each access until a warnings tab
        /// exists.
        /// </summary>
        private WarningsPanel m_WarningsPanel;

        private WarningsPanel WarningsPanel
        {
            get
            {
                if (m_WarningsPanel == null)
                {
                    var mainPanel = WPFHelper.FindChildOfType<MainPanel>(Application.Current.MainWindow);
                    m_WarningsPanel = null;

                    // The first tab whose content is a WarningsPanel wins; later matches are
                    // ignored.
                    foreach (TabItem tabItem in mainPanel.Tabs)
                    {
                        if (tabItem.Content is WarningsPanel)
                        {
                            m_WarningsPanel = (WarningsPanel)tabItem.Content;
                            break;  
                        }
                    }
                }
                return m_WarningsPanel;
            }
        }


        public UserTooltip()
        {
            InitializeComponent();
            this.facebookLink.Content = Properties.Resources.UI_User_Tooltip_FB_Link;
            this.warningsButton.Content = Properties.Resources.UI_Tab_Warnings;

            // Checked only once, at construction, so the button stays hidden even if the warnings
            // tab is left later.
            if (this.WarningsPanel != null && this.WarningsPanel.IsVisible)
            {
                this.warningsButton.Visibility = Visibility.Collapsed;
            }
        }


        private void facebookLink_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                try
                {
                    // The profile URL is opened only if it parses as an absolute http or https
                    // URI, so a relative path or a file URI is skipped without error.
                    var url = ((UIUser)this.DataContext).FzUser.profileUrl;
                    Uri uri;
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        var process = new Process();
                        // Shell execute hands the URL to the system's default handler rather than
                        // starting it as a program.
                        process.StartInfo.UseShellExecute = true;
                        process.StartInfo.FileName = url;    
                        process.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a DataContext that is not a UIUser, is only traced
                    // and never reaches the caller.
                    Tracer.Debug(ex);
                }
            }
        }


        private void approveButton_Click(object sender, EventArgs e)
        {
            if ((UIUser)this.DataContext != null)
            {
                ((UIUser)this.DataContext).Scan();
            }
        }


        private void warningsButton_Click(object sender, EventArgs e)
        {
            // The popup is closed before navigating, so it does not stay over the warnings tab.
            var popup = LogicalTreeHelper.GetParent(this) as Popup;
            popup.IsOpen = false;

            if (this.WarningsPanel != null && (UIUser)this.DataContext != null)
            {
                // The tab is brought forward first, then the same user is selected in its list.
                this.WarningsPanel.JumpTo();
                this.WarningsPanel.SelectUser((UIUser)this.DataContext);   
            }
        }


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            //
            // If any other user control is defined in XAML, we need to override OnCreateAutomationPeer()
            // and return our own class (implemented below)
            //
            return new _FakeUserControlPeer(this);
        }
      
        //
        // It is just needed to be able to return a
        // specific class which will have a null return in the implemented method
        //
        private class _FakeUserControlPeer : UserControlAutomationPeer
        {
            public _FakeUserControlPeer(UserControl userControl)
                : base(userControl)
            {
            }

            /// <summary>
            /// Returning null makes UI automation see this control as having no child elements.
            /// </summary>
            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }
        }
    }
}
