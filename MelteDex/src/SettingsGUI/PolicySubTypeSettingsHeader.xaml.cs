/*
 * Code-behind for a settings header holding a warn-by-email text. Each time its visibility
 * changes, it asks the policy manager for an email address. With none, it greys the text and
 * appends a clickable link that opens the general settings; with one, it strips the link and
 * restores the fixed styling. While loaded, it also copies the current account's first name into
 * WarnByMail.Tag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MelteDex.SettingsGUI {
	/// <summary>
	/// Interaction logic for PolicySubTypeSettingsHeader.xaml
	/// </summary>
	public partial class PolicySubTypeSettingsHeader : System.Windows.Controls.UserControl {
		/// <summary>
		/// Follows the long-lived account event only while on screen, so a header taken out of
		/// the window is not kept alive by it; shown again, it catches up with the current account.
		/// </summary>
		public PolicySubTypeSettingsHeader() {
			this.InitializeComponent();
            warnParentText.Text = MelteDex.Properties.Resources.UI_Settings_WarnByEmailHeader;

            this.Loaded += (s, e) =>
            {
                SelvaZo.FacebookThread.CurrentAccountChanged += FacebookThread_CurrentAccountChanged;
                // Called once by hand, so the Tag reflects the account that is current at load,
                // not only after the next change.
                FacebookThread_CurrentAccountChanged(null, EventArgs.Empty);
            };
            this.Unloaded += (s, e) => SelvaZo.FacebookThread.CurrentAccountChanged -= FacebookThread_CurrentAccountChanged;

            // IsVisibleChanged fires on hide as well as show, so a newly set email is picked up
            // the next time the header appears.
            this.IsVisibleChanged += PolicySubTypeSettingsHeader_IsVisibleChanged;
		}

	    private void PolicySubTypeSettingsHeader_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
	        bool exists;
	        string email;

            SelvaZo.FacebookThread.policyManager.GetEmail(out exists, out email);

            if (!exists || String.IsNullOrEmpty(email))
                
	        {
	            // The flag stops a second link run and a second click handler being added while
	            // the email stays missing.
	            if (!linkAvailable)
	            {
	                warnParent.Foreground = Brushes.Gray;
	                Inline setEmailLink = new Run(Environment.NewLine + MelteDex.Properties.Resources.UI_SetEmailAddressLink)
	                                    {
	                                        Foreground = System.Windows.Application.Current.Resources["linkBrush"] as Brush, 
                                            TextDecorations = new TextDecorationCollection() {new TextDecoration()},
                                            FontSize = 10
	                                    };


	                warnParent.Inlines.Add(setEmailLink);
	                warnParent.Cursor = System.Windows.Input.Cursors.Hand;
                    warnParent.MouseLeftButtonDown += warnParent_MouseLeftButtonDown;
                    linkAvailable = true;
	            }
	        }
	        else
	        {
	            // Keeps only the first inline, dropping the link run appended while no email was
	            // set.
	            Inline fixedText = warnParent.Inlines.First();
                warnParent.Inlines.Clear(); 
                warnParent.Inlines.Add(fixedText);
	            warnParent.Foreground = new SolidColorBrush(Color.FromRgb(60, 137, 195));
                warnParent.Cursor = null;

                // The handler is removed only if it was added, matching the linkAvailable flag.
                if (linkAvailable)
	            {
	                warnParent.MouseLeftButtonDown -= warnParent_MouseLeftButtonDown;
                    linkAvailable = false;
	            }
	        }
	    }


	    void warnParent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
	        (System.Windows.Application.Current.MainWindow as MainWindow).OpenGeneralSettings(true);
	    }

	    void FacebookThread_CurrentAccountChanged(object sender, EventArgs e) {
            // An account id of 0 leaves the Tag unchanged.
            if (SelvaZo.FacebookThread.CurrentAccount != 0) {
                WarnByMail.Tag = SelvaZo.FacebookThread.repository.GetMyUser(SelvaZo.FacebookThread.CurrentAccount).firstName;
            }
		}

	    /// <summary>
	    /// True while the link run is shown and warnParent_MouseLeftButtonDown is subscribed.
	    /// </summary>
	    private bool linkAvailable = false;
	}
}
