using System;
using System.Drawing;
using System.Windows.Forms;
using SelvaZo;
using MelteDex.Properties;

namespace MelteDex.FirstTime
{
    /// <summary>
    /// Loads the signed-in account's own details, shows its name and the age it gives on the social
    /// network, and asks the parent for the child's real age. Finish stores the real age, sets up
    /// the account's first policy and removes the control. A failed load removes it at once with
    /// IsLoaded false, which the parent treats as an aborted confirmation.
    /// </summary>
    public class UserControlAgeConfirmation : UserControl
    {
        private long _accountID;

        public bool IsLoaded { get; private set; }

        public UserControlAgeConfirmation(long accountID)
        {
            InitializeComponent();
            _accountID = accountID;
            IsLoaded = false;
            labelName.Text = Resources.UI_AgeConfirmationLoadingMessage;
            buttonFinish.Text = Resources.UI_AgeConfirmationFinishButton;
            // The details are fetched once the control is shown, so the loading message is seen
            // while the request runs.
            this.Load += delegate(object sender, EventArgs e) { BeginInvoke(new MethodInvoker(loadAccount)); };
        }

        private void loadAccount()
        {
            Refresh();
            try
            {
                FacebookThread thread = FacebookThread.Instance(_accountID);
                IsLoaded = null != thread && thread.getMyInfo();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                IsLoaded = false;
            }
            if (!IsLoaded)
            {
                this.Parent.Controls.Remove(this);
                return;
            }

            ObreZoMyUser user = FacebookThread.repository.GetMyUser(_accountID);
            labelName.Text = user.name;
            if (user.ageInfo.age > 0)
            {
                labelAge.Text = String.Format(Resources.UI_AgeConfirmationAgeInFacebook, user.ageInfo.age);
                numericRealAge.Value = Math.Min(user.ageInfo.age, (int)numericRealAge.Maximum);
            }
            else
            {
                labelAge.Text = Resources.UI_AgeConfirmationAgeInFacebookUnspecified;
            }
            switch (user.gender)
            {
                case eGender.FEMALE:
                    labelRealAge.Text = TextUtils.AdaptString(Resources.UI_AgeConfirmationRealAgeLabel_Female, user);
                    checkConfirm.Text = TextUtils.AdaptString(Resources.UI_AgeConfirmationRealAgeConfirm_Female, user);
                    break;
                case eGender.MALE:
                    labelRealAge.Text = TextUtils.AdaptString(Resources.UI_AgeConfirmationRealAgeLabel_Male, user);
                    checkConfirm.Text = TextUtils.AdaptString(Resources.UI_AgeConfirmationRealAgeConfirm_Male, user);
                    break;
                default:
                    labelRealAge.Text = TextUtils.AdaptString(Resources.UI_AgeConfirmationRealAgeLabel_GenderUnknown, user);
                    checkConfirm.Text = TextUtils.AdaptString(Resources.UI_AgeConfirmationRealAgeConfirm_GenderUnknown, user);
                    break;
            }
            panelAge.Visible = true;
        }

        private void buttonFinish_Click(object sender, EventArgs e)
        {
            ObreZoMyUser user = FacebookThread.repository.GetMyUser(_accountID);
            user.ageInfo.realAge = (int)numericRealAge.Value;
            user.ageInfo.realBirthday = ObreZoUserAge.getBirthdayByAge(user.ageInfo.realAge);
            FacebookThread.repository.save();
            // The first policy of the account depends on the real age (adult or not).
            FacebookThread.policyManager.RunFirst(_accountID);
            this.Parent.Controls.Remove(this);
        }

        #region Component Designer generated code

        private Label labelName;
        private Panel panelAge;
        private Label labelAge;
        private Label labelRealAge;
        private NumericUpDown numericRealAge;
        private CheckBox checkConfirm;
        private Button buttonFinish;

        private void InitializeComponent()
        {
            this.labelName = new Label { Name = "labelName" };
            this.panelAge = new Panel { Name = "panelAge" };
            this.labelAge = new Label { Name = "labelAge" };
            this.labelRealAge = new Label { Name = "labelRealAge" };
            this.numericRealAge = new NumericUpDown { Name = "numericRealAge" };
            this.checkConfirm = new CheckBox { Name = "checkConfirm" };
            this.buttonFinish = new Button { Name = "buttonFinish" };
            this.SuspendLayout();
            this.labelName.AutoSize = true;
            this.labelName.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            this.labelName.ForeColor = Color.FromArgb(78, 78, 78);
            this.labelName.Location = new Point(42, 20);
            this.panelAge.Location = new Point(0, 50);
            this.panelAge.Size = new Size(584, 270);
            this.panelAge.Visible = false;
            this.labelAge.AutoSize = true;
            this.labelAge.ForeColor = Color.FromArgb(87, 87, 87);
            this.labelAge.Location = new Point(42, 5);
            this.labelRealAge.AutoSize = true;
            this.labelRealAge.ForeColor = Color.FromArgb(87, 87, 87);
            this.labelRealAge.Location = new Point(42, 45);
            this.numericRealAge.Location = new Point(42, 70);
            this.numericRealAge.Size = new Size(60, 20);
            this.numericRealAge.Minimum = 1;
            this.numericRealAge.Maximum = 99;
            this.checkConfirm.AutoSize = true;
            this.checkConfirm.Location = new Point(42, 110);
            this.checkConfirm.CheckedChanged += delegate(object sender, EventArgs e) { this.buttonFinish.Enabled = this.checkConfirm.Checked; };
            this.buttonFinish.Enabled = false;
            this.buttonFinish.Location = new Point(440, 220);
            this.buttonFinish.Size = new Size(110, 30);
            this.buttonFinish.Click += new EventHandler(this.buttonFinish_Click);
            this.panelAge.Controls.AddRange(new Control[] { this.labelAge, this.labelRealAge, this.numericRealAge, this.checkConfirm, this.buttonFinish });
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.panelAge);
            this.Name = "UserControlAgeConfirmation";
            this.Size = new Size(584, 325);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
