/*
 * Shows the secret question that PasswordChecker restores, checks the typed answer with
 * PasswordChecker.RestorePassword, and reports the result through static FirstTimeHandler flags.
 * The constructor builds the controls, then sets the question, the resource strings and the hover
 * and Enter handlers. OK and Cancel set the flags first and then remove the control from its
 * parent. The flags are static, so they are the only result a host can read after the control is
 * gone.
 */
using MelteDex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelvaZo;
using MelteDex.Properties;

namespace MelteDex.FirstTime
{
    /// <summary>
    /// Asks the stored secret question and reports the outcome only through the FirstTimeHandler
    /// flags, then removes itself from its parent to close.
    /// </summary>
    public class UserControlResetPass : UserControl
    {
        /// <summary>
        /// Wrong answers left. When it reaches 0 the control cancels itself.
        /// </summary>
        private int _tries = 3;

        public UserControlResetPass()
        {
            // Must run first, because every line below uses controls that it creates.
            InitializeComponent();
            // Clears a cancel result that an earlier instance may have left behind.
            FirstTimeHandler.IsPassCancel = false;
            // Only the hover and Enter handlers are attached here. The Click handlers are attached
            // in InitializeComponent, so attaching them here too would run each click twice.
            buttonOK.MouseLeave += new EventHandler(buttonOK_MouseLeave);
            buttonOK.MouseEnter += new EventHandler(buttonOK_MouseEnter);
            buttonCancel.MouseLeave += new EventHandler(buttonCancel_MouseLeave);
            buttonCancel.MouseEnter += new EventHandler(buttonCancel_MouseEnter);
            this.textBoxWord.KeyPress += new KeyPressEventHandler(this.textBoxWord_KeyPress);
            PasswordChecker checker = new PasswordChecker();
            // The label is AutoSize with a designer width of 0, so it grows to fit whatever
            // question comes back.
            SecretQuestion.Text = checker.RestoreQuestion();
            SecretQuestionWord.Text = Resources.UI_PasswordReset_Label_Question;
            labelWord.Text = Resources.UI_PasswordReset_Label_Answer;
            buttonOK.Text = Resources.UI_OK;
            buttonCancel.Text = Resources.UI_Cancel;
            // Clears the designer text so the label stays blank until the first wrong answer.
            labelTries.Text = "";
        }

        // Assistant methods
        private void textBoxWord_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (character 13) submits the answer the same way as clicking OK.
            if (e.KeyChar == 13)
            {
                // Goes through buttonOK_Click, so answers sent with Enter use up tries just like
                // clicks.
                this.buttonOK.PerformClick();
            }
        }

        // Hover buttons
        private void buttonOK_MouseEnter(object sender, EventArgs e)
        {
            // OK and Cancel use the same pair of bitmaps, and each button switches between them on
            // hover.
            buttonOK.Image = SelvaZo.Properties.Resources.login_btn_hover;
        }

        private void buttonOK_MouseLeave(object sender, EventArgs e)
        {
            buttonOK.Image = SelvaZo.Properties.Resources.login_btn;
        }

        private void buttonCancel_MouseEnter(object sender, EventArgs e)
        {
            buttonCancel.Image = SelvaZo.Properties.Resources.login_btn_hover;
        }

        private void buttonCancel_MouseLeave(object sender, EventArgs e)
        {
            buttonCancel.Image = SelvaZo.Properties.Resources.login_btn;
        }

        // Main buttons
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // All three flags are reset first, so a result from a previous attempt never survives
            // this one.
            FirstTimeHandler.IsPassOK = false;
            FirstTimeHandler.IsSecPhraseOK = false;
            FirstTimeHandler.IsPassCancel = false;

            PasswordChecker checker = new PasswordChecker();
            // The text is passed exactly as typed, without trimming.
            string restoredPassword = checker.RestorePassword(textBoxWord.Text);

            // An empty string from RestorePassword means the answer was rejected.
            if (restoredPassword != "")
            {
                FirstTimeHandler.IsSecPhraseOK = true;

                // Parent must still be set here. Removing the control is what ends the dialog.
                this.Parent.Controls.Remove(this);
            }
            else
            {
                // Clearing and refocusing lets the next attempt be typed straight away.
                this.textBoxWord.Text = "";
                this.textBoxWord.Focus();
                _tries--;
                // The count goes down before it is shown: the first wrong answer reports 2, the
                // third reports 0.
                labelTries.Text = String.Format(Resources.UI_PasswordReset_WrongSecurityAnswer, _tries.ToString());

                if (_tries == 0)
                {
                    // After the last wrong answer, the result is reported as a cancel.
                    FirstTimeHandler.IsPassCancel = true;
                    this.Parent.Controls.Remove(this);
                }
            }
            return;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // These are the same flag values as running out of tries, so a host can't tell a
            // cancel from three wrong answers.
            FirstTimeHandler.IsPassOK = false;
            FirstTimeHandler.IsSecPhraseOK = false;
            FirstTimeHandler.IsPassCancel = true;
            // As in buttonOK_Click, Parent must be set when this runs.
            this.Parent.Controls.Remove(this);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxWord;
        private System.Windows.Forms.Label labelWord;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelTries;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label SecretQuestionWord;
        private System.Windows.Forms.Label SecretQuestion;

        /// <summary>
        /// Disposes the components container when it is set, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Text values set here show only in the designer. At run time the constructor replaces
        /// them with resource strings.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxWord = new System.Windows.Forms.TextBox();
            this.labelWord = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelTries = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SecretQuestionWord = new System.Windows.Forms.Label();
            this.SecretQuestion = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxWord
            // 
            this.textBoxWord.Location = new System.Drawing.Point(158, 46);
            this.textBoxWord.Name = "textBoxWord";
            this.textBoxWord.Size = new System.Drawing.Size(290, 20);
            this.textBoxWord.TabIndex = 36;
            // 
            // labelWord
            // 
            this.labelWord.AutoSize = true;
            this.labelWord.Font = new System.Drawing.Font("MS Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.labelWord.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(87)))), ((int)(((byte)(87)))));
            this.labelWord.Location = new System.Drawing.Point(42, 51);
            this.labelWord.Name = "labelWord";
            this.labelWord.Size = new System.Drawing.Size(50, 15);
            this.labelWord.TabIndex = 38;
            this.labelWord.Text = "Answer:";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.FlatAppearance.BorderSize = 0;
            this.buttonOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.buttonOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOK.ForeColor = System.Drawing.Color.Transparent;
            this.buttonOK.Image = SelvaZo.Properties.Resources.login_btn;
            this.buttonOK.Location = new System.Drawing.Point(268, 134);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(96, 33);
            this.buttonOK.TabIndex = 39;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelTries
            // 
            this.labelTries.AutoSize = true;
            this.labelTries.Font = new System.Drawing.Font("MS Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelTries.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(84)))), ((int)(((byte)(84)))), ((int)(((byte)(84)))));
            this.labelTries.Location = new System.Drawing.Point(155, 86);
            this.labelTries.Name = "labelTries";
            this.labelTries.Size = new System.Drawing.Size(41, 15);
            this.labelTries.TabIndex = 40;
            this.labelTries.Text = "label2";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.FlatAppearance.BorderSize = 0;
            this.buttonCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.buttonCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Font = new System.Drawing.Font("MS Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.buttonCancel.ForeColor = System.Drawing.Color.White;
            this.buttonCancel.Image = SelvaZo.Properties.Resources.login_btn;
            this.buttonCancel.Location = new System.Drawing.Point(367, 136);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(81, 27);
            this.buttonCancel.TabIndex = 40;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // SecretQuestionWord
            // 
            this.SecretQuestionWord.AutoSize = true;
            this.SecretQuestionWord.Font = new System.Drawing.Font("MS Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.SecretQuestionWord.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(87)))), ((int)(((byte)(87)))));
            this.SecretQuestionWord.Location = new System.Drawing.Point(42, 22);
            this.SecretQuestionWord.Name = "SecretQuestionWord";
            this.SecretQuestionWord.Size = new System.Drawing.Size(97, 15);
            this.SecretQuestionWord.TabIndex = 38;
            this.SecretQuestionWord.Text = "Secret Question:";
            // 
            // SecretQuestion
            // 
            this.SecretQuestion.AutoSize = true;
            this.SecretQuestion.Font = new System.Drawing.Font("MS Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.SecretQuestion.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(87)))), ((int)(((byte)(87)))));
            this.SecretQuestion.Location = new System.Drawing.Point(155, 22);
            this.SecretQuestion.Name = "SecretQuestion";
            this.SecretQuestion.Size = new System.Drawing.Size(0, 15);
            this.SecretQuestion.TabIndex = 38;
            // 
            // UserControlResetPass
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelTries);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxWord);
            this.Controls.Add(this.SecretQuestion);
            this.Controls.Add(this.SecretQuestionWord);
            this.Controls.Add(this.labelWord);
            this.Name = "UserControlResetPass";
            this.Size = new System.Drawing.Size(484, 174);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
