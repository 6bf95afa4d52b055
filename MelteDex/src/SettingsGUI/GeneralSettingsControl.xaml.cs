/*
 * Settings page for password protection, the alert e-mail address, a bad-word list and a
 * fewer-alerts option. Initialize loads the current values from passwordChecker and
 * FacebookThread.policyManager, and Reset simply repeats it. While the user edits, the handlers
 * keep the passwordChanged flag and the question and answer enablement up to date and raise
 * SettingChanged. CheckValid is the shared gate for both leaving the tab and Save, and Save writes
 * back to the same two stores it was loaded from.
 */
using System;
using System.Windows.Controls;
using SelvaZo;
using System.Text.RegularExpressions;
using MelteDex.Infrastructure;
using System.Windows;

namespace MelteDex.SettingsGUI
{
    public partial class GeneralSettingsControl : UserControl, ISettingsControl
    {
        /// <summary>
        /// True once either password box has been edited since the last Initialize; it separates
        /// the placeholder from a real new password.
        /// </summary>
        private bool passwordChanged = false;
        private PasswordChecker passwordChecker = new PasswordChecker();
        public event EventHandler SettingChanged;
        public GeneralSettingsControl()
        {
            this.InitializeComponent();
            this.Initialize();
        }

        /// <summary>
        /// Rules are checked in order and the first failure wins. When both boxes are empty, the
        /// match check passes and the empty check fails.
        /// </summary>
        private bool CheckValid(out string errorMsg)
        {
            if (UsingPassword.IsChecked.Value)
            {
                if (Password.Password != Confirm.Password)
                {
                    errorMsg = MelteDex.Properties.Resources.PasswordWarningSamePassword;
                    return false;
                }
                
                if (String.IsNullOrEmpty(Password.Password))
                {
                    errorMsg = MelteDex.Properties.Resources.PasswordWarningNotEmpty;
                    return false;
                }

                // An answer is only required for a newly typed password. With the unchanged
                // placeholder, a blank answer is accepted.
                if (String.IsNullOrEmpty(Answer.Text.Trim()) && !String.IsNullOrEmpty(Password.Password) && passwordChanged)
                {
                    errorMsg = MelteDex.Properties.Resources.PasswordWarningEmptyAnswer;
                    return false;
                }
            }

            {
                // The e-mail format is checked whether or not password protection is on.
                if (!String.IsNullOrEmpty(EMail.Text.Trim()) &&
                    !Regex.IsMatch(EMail.Text, @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$"))
	            {
                    errorMsg = MelteDex.Properties.Resources.UI_EMail_Settings_Invalid;
                    return false;
                }
            }

            errorMsg = string.Empty;
            return true;
        }

        public void SetEmailFocus()
        {
            // Queued through the dispatcher, so the focus call runs after work already pending
            // rather than at once.
            Dispatcher.BeginInvoke(new Action(() => EMail.Focus()));
        }

        public void Initialize()
        {
            if   (passwordChecker.IsAccessDisabled())
            {                
                Password.Password  = String.Empty;
                Confirm.Password = String.Empty;
                UsingPassword.IsChecked = false;
            }
            else
            {
                // Setting IsChecked first lets UsingPassword_Checked clear and enable the boxes
                // before the placeholder is written. Swapping the order would wipe the
                // placeholder.
                UsingPassword.IsChecked = true;
                Password.Password = "******";
                Confirm.Password = "******";
            }
            // Writing the boxes above raises their PasswordChanged handlers, which set the flag.
            // Resetting it here keeps the loaded state from counting as an edit.
            passwordChanged = false;

            Question.IsEnabled = false;
            Answer.IsEnabled = false;

            bool shouldForwardEmail;
            string email;
            FacebookThread.policyManager.GetEmail(out shouldForwardEmail, out email);
            EMail.Text = email;
            if (String.IsNullOrEmpty(email))
            {
                EMail.Focus();
            }

            Question.Text = passwordChecker.RestoreQuestion();
            PassStrengthImage.Source = null;
            word.Text = String.Empty;

            // Any stored limit above zero shows as checked, matching the 1 or 0 that Save writes.
            if (FacebookThread.policyManager.GetMaxAllowedBadWords() > 0)
            {
                FewerAlerts.IsChecked = true;
            }
            else
            {
                FewerAlerts.IsChecked = false;
            }

            badWordsList.LoadWords();
        }

        private void GeneralSettingsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string errorMsg;
            // Only a selection change raised by the sender itself, with both an old and a new
            // item, counts as a tab switch. This filters out selection events bubbling up from
            // child controls.
            if (e.OriginalSource == sender && e.AddedItems != null && e.AddedItems.Count > 0 && e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                // Validation runs only when the tab being left hosts this control. On failure the
                // message is shown and the selection is forced back to the first tab.
                if ((e.RemovedItems[0] as TabItem).Content == this)
                {
                    if (!CheckValid(out errorMsg))
                    {
                        LanneLorMessageBox.Show(errorMsg, MessageBoxButton.OK, MessageBoxResult.None, "Yes", "No");
                        (sender as TabControl).SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Scores one point for each character class present, from 0 to 4. For example, "abc1"
        /// scores 2. Underscore is a word character, so it adds no point for \W.
        /// </summary>
        private int PassStrength(string password)
        { 
            int score = 0; 
            if (Regex.Match(password, "[a-z]").Success) 
		        score++; 

	        if (Regex.Match(password, "[A-Z]").Success) 
		        score++; 

	        if (Regex.Match(password,"[0-9]").Success) 
		        score++; 

	        if (Regex.Match(password, @"\W").Success) 
		        score++; 

	        return score; 
        }

        private void Password_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            int strength = PassStrength((sender as PasswordBox).Password);

            // A score of 0, such as for an empty box, falls to the default and removes the image.
            switch (strength)
            {
                case 1:
                    PassStrengthImage.Source = ImageHelper.ConvertFromWF(MelteDex.Properties.Resources.Weak);
                    break;
                case 2:
                    PassStrengthImage.Source = ImageHelper.ConvertFromWF(MelteDex.Properties.Resources.Medium);
                    break;
                case 3:
                    PassStrengthImage.Source = ImageHelper.ConvertFromWF(MelteDex.Properties.Resources.Strong);
                    break;
                case 4:
                    PassStrengthImage.Source = ImageHelper.ConvertFromWF(MelteDex.Properties.Resources.VeryStrong);
                    break;
                default:
                    PassStrengthImage.Source = null;
                    break;
            }

            DisableEnableQuestionAnswer();

            passwordChanged = true;
            InvokeSettingChanged();
        }        

        /// <summary>
        /// Returns false and shows the message when validation fails, leaving the stored settings
        /// untouched.
        /// </summary>
        public bool Save()
        {
            string errorMessage;
            if (CheckValid(out errorMessage))
            {
                if (UsingPassword.IsChecked.Value)
                {
                    // With the placeholder unchanged, the stored password, question and answer are
                    // left as they are.
                    if (passwordChanged)
                    {
                        passwordChecker.CreateStorage(Password.Password, Question.Text, Answer.Text);
                        FacebookThread.policyManager.SetPassword(Password.Password);
                        FacebookThread.policyManager.SetShouldRestrictUIByPassword(true);
                    }
                }
                else
                {
                    passwordChecker.DisableAccessGui();
                    FacebookThread.policyManager.SetShouldRestrictUIByPassword(false);
                }

                // The e-mail is saved on every successful Save, with the first argument fixed at
                // true.
                FacebookThread.policyManager.SetEmail(true, EMail.Text);
                FacebookThread.policyManager.setWords(this.badWordsList.BadWords, this.badWordsList.GoodWords);

                if (FewerAlerts.IsChecked.Value)
                {
                    FacebookThread.policyManager.SetMaxAllowedBadWords(1);
                }
                else
                {
                    FacebookThread.policyManager.SetMaxAllowedBadWords(0);
                }

                return true;
            }
            else
            {
                LanneLorMessageBox.Show(errorMessage, System.Windows.MessageBoxButton.OK, MessageBoxResult.None, "Yes", "No");
                return false;
            }
        }

        public void Reset()
        {
            Initialize();
        }

        private void Confirm_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            DisableEnableQuestionAnswer();

            passwordChanged = true;
            InvokeSettingChanged();
        }

        /// <summary>
        /// Question and answer follow only the Password box, not Confirm.
        /// </summary>
        private void DisableEnableQuestionAnswer()
        {
            var isEnabled = !String.IsNullOrEmpty(Password.Password);
            if (isEnabled)
            {
                Question.IsEnabled = true;
                Answer.IsEnabled = true;
            }
            else
            {
                Question.IsEnabled = false;
                Answer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Focusing either box while the placeholder is shown clears both boxes. The clearing
        /// raises PasswordChanged, so passwordChanged becomes true and the user must then enter a
        /// full new password.
        /// </summary>
        private void Password_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!passwordChanged)
            {
                Password.Password = String.Empty;
                Confirm.Password = String.Empty;
            }
        }

        private void Confirm_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!passwordChanged)
            {
                Password.Password = String.Empty;
                Confirm.Password = String.Empty;
            }
        }

        /// <summary>
        /// Both toggles clear the boxes. Checking on its own therefore leaves empty boxes, which
        /// CheckValid rejects until a password is typed.
        /// </summary>
        private void UsingPassword_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Password.Password = String.Empty;
            Confirm.Password = String.Empty;

            Password.IsEnabled = true;
            Confirm.IsEnabled = true;
        }

        private void UsingPassword_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Password.Password = string.Empty;
            Confirm.Password = String.Empty;

            Password.IsEnabled = false;
            Confirm.IsEnabled = false;
        }

        /// <summary>
        /// Disabling clears the text of the sender. Enabling resets a ComboBox sender to its first
        /// item and leaves a TextBox sender unchanged.
        /// </summary>
        private void Answer_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                if (sender is ComboBox)
                {
                    (sender as ComboBox).Text = String.Empty;
                }
                else if (sender is TextBox)
                {
                    (sender as TextBox).Text  = String.Empty;
                }
            }
            else
            {
                if (sender is ComboBox)
                {
                    (sender as ComboBox).SelectedIndex = 0;
                }
            }
        }

        private void AddWord_Click(object sender, EventArgs e)
        {
            // Adds the current word with the flag true, then empties the input box for the next
            // entry.
            badWordsList.AddWord(word.Text, true);
            word.Text = String.Empty;

            InvokeSettingChanged();
        }

        private void InvokeSettingChanged()
        {
            // SettingChanged is null when nothing has subscribed, so the invoke is guarded.
            if (SettingChanged != null)
            {
                SettingChanged.Invoke(this, EventArgs.Empty);
            }
        }

        private void FewerAlerts_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            InvokeSettingChanged();
        }

        private void EMail_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            InvokeSettingChanged();
        }

        private void badWordsList_BadWordChanged(object sender, EventArgs e)
        {
            InvokeSettingChanged();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The word list is reloaded each time the control becomes visible, not only when it is
            // hidden.
            if ((bool)e.NewValue)
            {
                badWordsList.LoadWords();
            }
        }
    }
}
