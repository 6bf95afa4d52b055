/*
 * A first-run window that asks the user to log in or view a demo, and records the choice in
 * welcomeResult for the caller to read. The login and demo buttons set the result and close the
 * window through DialogResult. Closing it any other way leaves CLOSE in place, and Window_Closed
 * then ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelvaZo;

namespace MelteDex
{
    /// <summary>
    /// Interaction logic for WelcomeWindow.xaml
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        public enum WelcomeWindowResult { LOGIN, DEMO, CLOSE };

        /// <summary>
        /// Starts as CLOSE in the constructor. Only the two buttons change it.
        /// </summary>
        public WelcomeWindowResult welcomeResult;

        public WelcomeWindow()
        {
            welcomeResult = WelcomeWindowResult.CLOSE;
            InitializeComponent();
            
            Title = TextUtils.NormalizeText(MelteDex.Properties.Resources.UI_FirstTimeSetup_Caption);
            FacebookThread.policyManager.SendStats(false, "welcome_start");

            // A one-day scan hides the demo button and the text that describes it, which leaves
            // only the login path.
            if (AppGeneralInfo.IsOneDayScan())
            {
                headerText.Text = MelteDex.Properties.Resources.Welcome_to_your_Free_Scan;
                SampleButton.Visibility = Visibility.Hidden;
				LabelSecondOption.Visibility = Visibility.Hidden;
            }

            // Rebuilds the label with bold words only when it still starts with this exact English
            // wording. Any other text is left as it is.
            if (LabelFirstOption.Text.StartsWith("Login using Your or Your Kid’s Facebook Account info."))
            {
                // Clearing Text removes the existing inlines, so the Add calls below are not
                // appended after the old wording.
                LabelFirstOption.Text = "";     // Set to empty for Clear Text
                LabelFirstOption.Inlines.Add("Login using ");
                LabelFirstOption.Inlines.Add(new Bold(new Run("Your")));
                LabelFirstOption.Inlines.Add(" or ");
                LabelFirstOption.Inlines.Add(new Bold(new Run("Your Kid’s")));
                LabelFirstOption.Inlines.Add(" Facebook Account info." + Environment.NewLine + "We suggest starting with ");
                LabelFirstOption.Inlines.Add(new Bold(new Run("Your")));
                LabelFirstOption.Inlines.Add(" Account if you have one.");
            }

            if (LabelSecondOption.Text.StartsWith("If you don’t have Facebook login info right now,"))
            {
                LabelSecondOption.Text = "";     // Set to empty for Clear Text
                LabelSecondOption.Inlines.Add("If ");
                LabelSecondOption.Inlines.Add(new Bold(new Run("You")));
                LabelSecondOption.Inlines.Add(" don’t have Facebook login info right now, click See Demo.");
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            welcomeResult = WelcomeWindowResult.LOGIN;
            // Setting DialogResult closes the window. Login returns true and the demo returns
            // false, and welcomeResult tells the two apart.
            this.DialogResult = true;
        }

        private void SampleButton_Click(object sender, RoutedEventArgs e)
        {
			welcomeResult = WelcomeWindowResult.DEMO;
			FacebookThread.policyManager.SendStats(false, "sample_intro_start");
            this.DialogResult = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Only closing with neither button chosen ends the whole application.
            if (welcomeResult == WelcomeWindowResult.CLOSE)
            {
                System.Environment.Exit(0);
            }
        }
    }
}
