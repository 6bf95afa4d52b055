using SelvaZo;
using MelteDex.Infrastructure;
using MelteDex.Properties;
using System;
using System.Windows.Forms;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace MelteDex.FirstTime
{
    public partial class FormFirstTime : Form
    {
        private bool _isPasswordDialog;
        private bool _isUILogin;
        private long _accountID;
        private bool _aborted;

        public bool NewAccountCreation { get; set; }


        private void init()
        {
            InitializeComponent();

            UserControlProductBanner banner = new UserControlProductBanner(false);
            panelBanner.Controls.Add(banner);
            banner.Show();


            FirstTimeHandler.Init();
            this.Text = TextUtils.NormalizeText(Resources.UI_FirstTimeSetup_Caption);

            _isUILogin      = false;
            _aborted = false;
        }

        /// <summary>
        /// Starts monitoring for the account from this dialog, then clears the ID so a second call
        /// does nothing.
        /// </summary>
        public void CreateAccount()
        {
            if (_accountID > 0)
            {
                FacebookThread thread = FacebookThread.Instance(_accountID);
                if (null != thread)
                    thread.start();
            }

            _accountID = 0;
        }

        public FormFirstTime()
        {
            init();
            _accountID      = 0;
            NewAccountCreation = false;
            _isPasswordDialog = false;
        }

        /// <summary>
        /// Constructor for the password prompt. When closing rather than opening the UI, it binds
        /// to the current account so FormClosing reads that account's state.
        /// </summary>
        public FormFirstTime(bool isUILogin)
        {
            InitializeComponent();

            UserControlProductBanner banner = new UserControlProductBanner(false);
            panelBanner.Controls.Add(banner);
            banner.Show();


            FirstTimeHandler.Init();
            this.Text = TextUtils.NormalizeText(Resources.UI_SecondLogin_Caption);

            _isUILogin      = isUILogin;

            if (!isUILogin)
                _accountID = FacebookThread.CurrentAccount;

            _isPasswordDialog = true;
        }

        private void FormFirstTime_FormClosing(object sender, FormClosingEventArgs e)
        {
            var state = FacebookThread.repository.GetFirstTimeState(_accountID);

            // An "add account" flow or an age-confirmation abort skips both the deletion and the
            // demo/exit prompt.
            if (NewAccountCreation || _aborted)
            {
                return;
            }
            // An account that signed in but never finished age confirmation is deleted on close,
            // so the next run starts login again.
            if (state == FirstTimeHandler.eFirstTimeState.AGE_CONFIRMATION)
            {
                FacebookThread.repository.DeleteAccount(_accountID);
            }

            // None covers closing through the window's [x] button, where no result was set.
            if ((DialogResult == DialogResult.Abort) || (DialogResult == DialogResult.Cancel) || (DialogResult == DialogResult.None))
            {
                if (state == FirstTimeHandler.eFirstTimeState.LOGIN)
                {
                    var form = (FormFirstTime)sender;
                    form.labelHeader.Text = "";
                    form.labelHeader2.Text = "";
                }

                if (IsPassProtected())
                {
                    // Password mode is recognised by comparing the header text with the password
                    // captions. If those resources or the header assignments change, this check
                    // stops matching and the demo/exit prompt appears instead.
                    if(FirstTimeHandler.IsPassCancel ||
                        this.labelHeader.Text == TextUtils.NormalizeText(Resources.UI_Password_AccessRequiresPassword) ||
                        this.labelHeader.Text == TextUtils.NormalizeText(Resources.UI_Password_ClosingRequiresPassword) ||
                        this.labelHeader.Text == TextUtils.NormalizeText(Resources.UI_Password_ResettingPassword) ||
                        this.labelHeader.Text == TextUtils.NormalizeText(Resources.UI_Password_AccessByPasswordToProduct))
                        return;
                }
                // A one-day scan never asks about the demo and always aborts.
                if (AppGeneralInfo.IsOneDayScan())
                {
                    DialogResult = DialogResult.Abort;
                    return;
                }

                var seeDemo = XamlLocalization.See_Demo;
                var exit = Resources.TrayIcon_Menu_Exit;
                // Yes means "see demo" and gives Retry. No means "exit" and gives Abort.
                MessageBoxResult result = LanneLorMessageBox.Show(Resources.UI_FirstTimeSetup_AbortQuestion, MessageBoxButton.YesNo, MessageBoxResult.None, seeDemo, exit); 
                if (result == MessageBoxResult.No)
                {
                    DialogResult = DialogResult.Abort;
                    return;
                }
                DialogResult = DialogResult.Retry;
            }
        }

        public bool CheckConnectivity()
        {
            MessageBoxResult result = MessageBoxResult.OK;
            // This loops until Facebook is reachable. When accounts already exist, there is no
            // retry: the user is told once and false is returned.
            while (!FacebookUtils.checkFBConnectivity())
            {
                if (FacebookThread.repository.GetAccountsID().Count > 0)
                {
                    LanneLorMessageBox.Show(Resources.UI_FirstTimeSetup_NoConnectionMessage);
                    return false;
                }

                string yes = Resources.UI_Retry;
                string no = Resources.UI_Cancel;
                result = LanneLorMessageBox.Show(Resources.UI_FirstTimeSetup_NoConnectionQuestion, MessageBoxButton.YesNo, MessageBoxResult.None, yes, no);
                if (result != MessageBoxResult.Yes)
                {
                    LanneLorMessageBox.Show(TextUtils.NormalizeText(Resources.UI_FirstTimeSetup_RunAgainMessage));
                    // Cancel closes the setup. The caller also returns false.
                    DialogResult = DialogResult.Cancel;
                    return false;
                }
            }
            return true;
        }

        private bool performLogin()
        {
            try
            {
                // The form stays hidden while the login window is up and is shown again only after
                // a successful login.
                Visible = false;

                if (!CheckConnectivity())
                { 
                    return false;
                }

                bool failed;
                _accountID = FacebookThread.CreateNewAccount(out failed);
                // A failed login shows the message and tries again. The loop ends only when
                // CreateNewAccount reports no failure.
                while (failed)
                {
                    string msgText = TextUtils.AdaptString(Resources.UI_FirstTimeSetup_LoginAgain, FacebookThread.repository.GetMyUser(_accountID));
                    LanneLorMessageBox.Show(msgText);
                    _accountID = FacebookThread.CreateNewAccount(out failed);
                }

                // An ID of 0 without failure means no account was created, so setup stops here.
                if (_accountID == 0)
                {
                    Hide();
                    return false;
                }

                Visible = true;

                // This state makes the next panel1 removal handle the age confirmation.
                FacebookThread.repository.SetFirstTimeState(_accountID, FirstTimeHandler.eFirstTimeState.AGE_CONFIRMATION);

                return true;
            }
            catch (Exception ex)
            {
                // The failure is shown and ends the set-up as an abort, also on the step-removal
                // path, which sets no result of its own.
                LanneLorMessageBox.Show(ex.Message);
                DialogResult = DialogResult.Abort;
                return false;
            }
        }

        /// <summary>
        /// True only when the policy restricts the UI by password and the password checker does not
        /// report access as disabled.
        /// </summary>
        public bool IsPassProtected()
        {
            if (!FacebookThread.policyManager.ShouldRestrictUIByPassword())
                return false;

            var passwordChecker = new PasswordChecker();
            if (!passwordChecker.IsAccessDisabled())
            {
                return true;
            }
            return false;
        }


        private void performAgeConfirmation()
        {
            labelHeader.Text = Resources.UI_AgeConfirmationTitle;
            labelHeader2.Text = "";
            var ageConfirmation = new UserControlAgeConfirmation(_accountID);
            panel1.Controls.Add(ageConfirmation);
            ageConfirmation.SetBounds(ageConfirmation.Location.X, ageConfirmation.Location.Y, panel1.Width, panel1.Height);
            ageConfirmation.Show();
        }

        private void performPasswordValidation()
        {
            labelHeader2.Visible = false;
            if (_isUILogin)
            {
                labelHeader.Text = TextUtils.NormalizeText(Resources.UI_Password_AccessRequiresPassword);
            }
            else
            {
                labelHeader.Text = TextUtils.NormalizeText(Resources.UI_Password_ClosingRequiresPassword);
            }

            var passValidation = new UserControlPassValidation(_isUILogin);
            this.Text  = Resources.ProductNameUI;
            // The form shrinks by the gap between panel1 and the control. Example: with panel1 at
            // 584x325 and a 400x200 control, the form loses 184 in width and 125 in height.
            int widthDiff = panel1.Width - passValidation.Width;
            int heightDiff = panel1.Height - passValidation.Height;
            panel1.Width = passValidation.Width;
            panel1.Height = passValidation.Height;
            this.Height = this.Height - heightDiff;
            this.Width = this.Width - widthDiff;
            panel1.Controls.Add(passValidation);
            passValidation.Show();
        }

        private void performPasswordReset()
        {
            labelHeader2.Visible = false;
            labelHeader.Text = TextUtils.NormalizeText(Resources.UI_Password_ResettingPassword);

            var resetPass = new UserControlResetPass();
            this.Text = Resources.ProductNameUI;
            int widthDiff = panel1.Width - resetPass.Width;
            int heightDiff = panel1.Height - resetPass.Height;
            panel1.Width = resetPass.Width;
            panel1.Height = resetPass.Height;
            this.Height = this.Height - heightDiff;
            this.Width = this.Width - widthDiff;
            panel1.Controls.Add(resetPass);
            resetPass.Show();           
        }
        /// <summary>
        /// The setup steps run as a chain. Each user control removes itself from panel1 when it is
        /// done, and this handler picks the next step from the dialog mode and the stored
        /// first-time state.
        /// </summary>
        private void panel1_ControlRemoved(object sender, ControlEventArgs e)
        {
            if (_isPasswordDialog)
            {   // called from second tray for either exit or show,
                if (e.Control is UserControlPassValidation)
                { // called after first dialog passord validation
                    UserControlPassValidation passDialog = (e.Control as UserControlPassValidation);
                    if (passDialog.IsReset)
                        performPasswordReset();
                    else
                        if (FirstTimeHandler.IsPassOK)
                        {
                            DialogResult = DialogResult.OK;
                        }
                        else if (FirstTimeHandler.IsPassCancel)
                        {
                            DialogResult = DialogResult.Cancel;
                            Hide();
                        }
                        else
                        {
                            // A failed validation that was neither OK nor cancelled goes to reset,
                            // unless the security phrase was already accepted.
                            if (!FirstTimeHandler.IsSecPhraseOK)
                            {
                                performPasswordReset();
                            }
                        
                            Refresh();
                        }
                }
                else if (e.Control is UserControlResetPass)
                {
                    // Either an accepted security phrase or a correct password lets the product
                    // open or close.
                    if (FirstTimeHandler.IsSecPhraseOK || FirstTimeHandler.IsPassOK)
                    {
                        DialogResult = DialogResult.OK;
                        Hide();
                    }
                    else
                    {    // product will be closed to avoid the possibility to change/reset the password
                        DialogResult = DialogResult.Abort;
                        Hide();
                    }
                }
            }

            else
            {
                // With no account yet (_accountID 0), the default state restarts login.
                FirstTimeHandler.eFirstTimeState accountState = FirstTimeHandler.eFirstTimeState.LOGIN;
                if (_accountID > 0)
                {
                    accountState = FacebookThread.repository.GetFirstTimeState(_accountID);
                }
                switch (accountState)
                {
                    case FirstTimeHandler.eFirstTimeState.LOGIN:
                        if (performLogin())
                        {
                            performAgeConfirmation();
                        }
                        break;

                    case FirstTimeHandler.eFirstTimeState.AGE_CONFIRMATION:
                        if (e.Control is UserControlAgeConfirmation)
                        {                         
                            UserControlAgeConfirmation ageConfirmation = (e.Control as UserControlAgeConfirmation);
                            if (!ageConfirmation.IsLoaded)
                            {
                                // The account ID is cleared first, so no monitoring thread is
                                // started for an account whose age was not confirmed.
                                _accountID = 0;

                                string message = "";
                                if (!NewAccountCreation)
                                {
                                    message = TextUtils.NormalizeText(SelvaZo.Properties.Resources.ERROR_AGE_CONFIRMATION_01);
                                }
                                else
                                {
                                    message = TextUtils.NormalizeText(SelvaZo.Properties.Resources.ERROR_AGE_CONFIRMATION_02);

                                }
                                LanneLorMessageBox.Show(message);
                                DialogResult = DialogResult.Abort;
                                //Cancels the Age confirmation and shutting down (if not from "add account" flow)
                                _aborted = true;
                                Hide();
                                return;
                            } 
                        }
                        if (_accountID > 0)
                        {
                            FacebookThread thread = FacebookThread.Instance(_accountID);
                            if (null != thread)
                                thread.start();
                        }
                        DialogResult = DialogResult.OK;
                        // When the form is shown modally, setting DialogResult closes it only
                        // after this handler returns. The state is therefore already stored when
                        // FormClosing reads it, and the account is kept.
                        FacebookThread.repository.SetFirstTimeState(_accountID, FirstTimeHandler.eFirstTimeState.DONE);
                        break;

                    case FirstTimeHandler.eFirstTimeState.DONE:
                    default:
                        if (_accountID > 0)
                        {
                            FacebookThread thread = FacebookThread.Instance(_accountID);
                            if (null != thread)
                                thread.start();
                        }
                        DialogResult = DialogResult.OK;
                        Hide();
                        break;
                }
            }
        }

        private void FormFirstTime_Load(object sender, EventArgs e)
        {          
            if (_isPasswordDialog)         // called for closing the product either from [x] button or tray icon
            {
                if (IsPassProtected())
                {
                    performPasswordValidation();
                }
                return;
            }
            FirstTimeHandler.eFirstTimeState accountState = FacebookThread.repository.GetFirstTimeState(_accountID);
            switch (accountState)
            {
                case FirstTimeHandler.eFirstTimeState.NONE:
                case FirstTimeHandler.eFirstTimeState.LOGIN:     
                case FirstTimeHandler.eFirstTimeState.AGE_CONFIRMATION:     
                    // A half-finished setup, including a signed-in account without age
                    // confirmation, repeats login and age confirmation from the start.
                    if (performLogin())
                    {
                        performAgeConfirmation();
                    }
                    else
                        DialogResult = DialogResult.Abort;
                    break;
                case FirstTimeHandler.eFirstTimeState.DONE:
                default:
                     if (IsPassProtected())
                    {// called because protection usage has been turned ON
                        performPasswordValidation();
                    }
                    break;
            }
        }

        private void pictureBoxClose_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a left click aborts. Other buttons are ignored.
            if (e.Button == MouseButtons.Left)
            {
                DialogResult = DialogResult.Abort;
            }
        }
    }
}
