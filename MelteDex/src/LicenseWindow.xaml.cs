using System.Windows;
using SelvaZo;
using SylaRix;

namespace MelteDex
{
    /// <summary>
    /// The licence status and the entry of a licence key, which the licensing server checks.
    /// </summary>
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();

            Title = Properties.Resources.ProductNameUI;
            instructionsText.Text = Properties.Resources.UI_License_Instructions;
            submitButton.Content = Properties.Resources.UI_License_Submit_Key;
            closeButton.Content = Properties.Resources.UI_License_Close;
            statusText.Text = StatusText();
        }

        private static string StatusText()
        {
            if (LicenseHelper.IsPaidVersion)
                return Properties.Resources.UI_License_Paid_Key;

            switch (LicenseHelper.LicenseMode)
            {
                case PRODUCT_RUNNING_MODE.RM_TRIAL:
                    return string.Format(Properties.Resources.UI_License_Trial_Days, new TimeBomb().GetRemainingTrialDays());
                case PRODUCT_RUNNING_MODE.ONEDAY:
                case PRODUCT_RUNNING_MODE.RM_BETA:
                case PRODUCT_RUNNING_MODE.RM_SUBSCRIPTION:
                    return Properties.Resources.UI_License_Status_Active;
                case PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED:
                    return Properties.Resources.UI_License_Status_Trial_Expired;
                case PRODUCT_RUNNING_MODE.RM_BETA_EXPIRED:
                case PRODUCT_RUNNING_MODE.RM_SUBSCRIPTION_EXPIRED:
                case PRODUCT_RUNNING_MODE.EXPIRED:
                    return Properties.Resources.UI_License_Status_Subscription_Expired;
                default:
                    return Properties.Resources.UI_License_Status_Error;
            }
        }

        /// <summary>
        /// A refused key leaves the running mode as it is.
        /// </summary>
        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
            string key = keyBox.Text.Trim();
            if (key.Length == 0)
                errorText.Text = Properties.Resources.UI_License_Missing_Key;
            else if (!LicenseServer.ActivateKey(key, LicenseHelper.PRODUCT_CODE))
                errorText.Text = Properties.Resources.UI_License_Invalid_Key;
            statusText.Text = StatusText();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
