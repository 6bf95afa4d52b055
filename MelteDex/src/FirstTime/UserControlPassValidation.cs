using System;
using System.Drawing;
using System.Windows.Forms;
using SelvaZo;
using MelteDex.Properties;

namespace MelteDex.FirstTime
{
    /// <summary>
    /// Asks for the password and reports the outcome only through the FirstTimeHandler flags, then
    /// removes itself from its parent to close. IsReset tells the parent that "forgot" was chosen.
    /// </summary>
    public class UserControlPassValidation : UserControl
    {
        /// <summary>
        /// Wrong passwords left. At 0 the control removes itself with neither OK nor cancel set,
        /// which the parent answers with the reset by secret question.
        /// </summary>
        private int _tries = 3;

        public bool IsReset { get; private set; }

        public UserControlPassValidation(bool isUILogin)
        {
            InitializeComponent();
            FirstTimeHandler.IsPassCancel = false;
            IsReset = false;
            labelPassword.Text = Resources.UI_Password_Label;
            linkForgot.Text = Resources.UI_Password_Forgot_Label;
            // Opening the program reads "Login"; closing it reads "OK".
            buttonOK.Text = isUILogin ? Resources.UI_Login : Resources.UI_OK;
            buttonCancel.Text = Resources.UI_Cancel;
            labelWrong.Text = "";
        }

        // Main buttons
        private void buttonOK_Click(object sender, EventArgs e)
        {
            FirstTimeHandler.IsPassOK = false;
            FirstTimeHandler.IsSecPhraseOK = false;
            FirstTimeHandler.IsPassCancel = false;

            if (new PasswordChecker().CheckPassword(textBoxPassword.Text))
            {
                FirstTimeHandler.IsPassOK = true;
                this.Parent.Controls.Remove(this);
                return;
            }

            textBoxPassword.Text = "";
            textBoxPassword.Focus();
            labelWrong.Text = Resources.UI_Password_Wrong;
            _tries--;
            if (_tries == 0)
                this.Parent.Controls.Remove(this);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            FirstTimeHandler.IsPassOK = false;
            FirstTimeHandler.IsSecPhraseOK = false;
            FirstTimeHandler.IsPassCancel = true;
            this.Parent.Controls.Remove(this);
        }

        private void linkForgot_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            IsReset = true;
            this.Parent.Controls.Remove(this);
        }

        #region Component Designer generated code

        private TextBox textBoxPassword;
        private Label labelPassword;
        private Label labelWrong;
        private LinkLabel linkForgot;
        private Button buttonOK;
        private Button buttonCancel;

        private void InitializeComponent()
        {
            this.textBoxPassword = new TextBox { Name = "textBoxPassword" };
            this.labelPassword = new Label { Name = "labelPassword" };
            this.labelWrong = new Label { Name = "labelWrong" };
            this.linkForgot = new LinkLabel { Name = "linkForgot" };
            this.buttonOK = new Button { Name = "buttonOK" };
            this.buttonCancel = new Button { Name = "buttonCancel" };
            this.SuspendLayout();
            this.labelPassword.AutoSize = true;
            this.labelPassword.ForeColor = Color.FromArgb(87, 87, 87);
            this.labelPassword.Location = new Point(42, 25);
            this.textBoxPassword.Location = new Point(158, 22);
            this.textBoxPassword.Size = new Size(290, 20);
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.TabIndex = 0;
            this.labelWrong.AutoSize = true;
            this.labelWrong.ForeColor = Color.FromArgb(84, 84, 84);
            this.labelWrong.Location = new Point(155, 52);
            this.linkForgot.AutoSize = true;
            this.linkForgot.Location = new Point(155, 80);
            this.linkForgot.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkForgot_LinkClicked);
            this.buttonOK.Location = new Point(268, 120);
            this.buttonOK.Size = new Size(96, 27);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.Location = new Point(367, 120);
            this.buttonCancel.Size = new Size(81, 27);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.Controls.AddRange(new Control[] { this.labelPassword, this.textBoxPassword, this.labelWrong, this.linkForgot, this.buttonOK, this.buttonCancel });
            // Enter submits the password the same way as clicking OK.
            this.textBoxPassword.KeyPress += delegate(object sender, KeyPressEventArgs e) { if (e.KeyChar == 13) this.buttonOK.PerformClick(); };
            this.Name = "UserControlPassValidation";
            this.Size = new Size(484, 160);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
