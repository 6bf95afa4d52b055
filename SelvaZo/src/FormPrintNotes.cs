/*
 * Shows an HTML string in an embedded browser and lets the user print it. The constructor keeps
 * the HTML and sets the localized texts. On Load the HTML is written to a file in the data folder
 * and the browser is pointed at that file. Print stays disabled until the browser reports the
 * document as loaded, so the print dialog opens only when there is something to print.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SelvaZo
{
    public class FormPrintNotes : Form
    {
        public FormPrintNotes(string html)
        {
            m_sHtml = html;
            InitializeComponent();
            this.m_btnPrint.Enabled = false;
            this.Text = Properties.Resources.UI_PrintWarnings_Caption;
            this.m_btnPrint.Text = Properties.Resources.UI_PrintWarnings_ButtonPrint;
            this.m_btnCancel.Text = Properties.Resources.UI_PrintWarnings_ButtonCancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrintNotes));
            this.m_wb_1 = new System.Windows.Forms.WebBrowser();
            this.m_btnPrint = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // m_wb_1
            //
            this.m_wb_1.AllowNavigation = false;
            this.m_wb_1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_wb_1.IsWebBrowserContextMenuEnabled = false;
            this.m_wb_1.Location = new System.Drawing.Point(0, 0);
            this.m_wb_1.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_wb_1.Name = "m_wb_1";
            this.m_wb_1.ScriptErrorsSuppressed = true;
            this.m_wb_1.Size = new System.Drawing.Size(695, 342);
            this.m_wb_1.TabIndex = 0;
            this.m_wb_1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_WebbrowserDocumentCompleted);
            //
            // m_btnPrint
            //
            this.m_btnPrint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnPrint.Location = new System.Drawing.Point(547, 349);
            this.m_btnPrint.Name = "m_btnPrint";
            this.m_btnPrint.Size = new System.Drawing.Size(64, 26);
            this.m_btnPrint.TabIndex = 1;
            this.m_btnPrint.Text = "Print";
            this.m_btnPrint.UseVisualStyleBackColor = true;
            this.m_btnPrint.Click += new System.EventHandler(this.OnButtonPrintClick);
            //
            // m_btnCancel
            //
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.Location = new System.Drawing.Point(617, 348);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(64, 26);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "Done";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            //
            // FormPrintNotes
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(707, 387);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnPrint);
            this.Controls.Add(this.m_wb_1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormPrintNotes";
            this.Text = "Warnings";
            this.Load += new System.EventHandler(this.FormPrintNotes_Load);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private WebBrowser m_wb_1;
        private string m_sHtml;
        private Button m_btnPrint;
        private Button m_btnCancel;

        private void FormPrintNotes_Load(object sender, EventArgs e)
        {
            try
            {
                // The file name is fixed, so each load overwrites the file from the previous load.
                string tempPath = AppGeneralInfo.DataFolder() + "temp2.html";
                using (System.IO.StreamWriter sw = new StreamWriter(tempPath))
                {
                    sw.Write(m_sHtml);
                }
                m_wb_1.Url = new Uri("file://" + tempPath.Replace(@"\", @"/"));
            }
            catch (Exception ex)
            {
                // A write or URI failure is only traced; the browser then shows nothing and Print
                // stays disabled.
                Tracer.Debug(ex);
            }
        }

        private void _WebbrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.m_btnPrint.Enabled = true;
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            // Setting DialogResult closes the form when it was shown modally.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void OnButtonPrintClick(object sender, EventArgs e)
        {
            try
            {
                m_wb_1.ShowPrintDialog();
            }
            catch (Exception ex)
            {
                // Errors from the print dialog are traced and not passed on.
                Tracer.Debug(ex);        
            }
        }
    }
}
