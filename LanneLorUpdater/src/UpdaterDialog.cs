using System.Drawing;
using System.Windows.Forms;

namespace LanneLorUpdater
{
    /// <summary>
    /// What the updater's dialogs share: the product's name, a message, and a Cancel button.
    /// </summary>
    class UpdaterDialog : Form
    {
        public UpdaterDialog(string message)
        {
            Label label = new Label();
            label.Text = message;
            label.SetBounds(12, 12, 360, 40);

            Button cancel = new Button();
            cancel.Text = SelvaZo.Properties.Resources.Cancel;
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(297, 92, 75, 24);

            this.Text = SelvaZo.Properties.Resources.ProductNameUI;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(384, 128);
            this.Controls.AddRange(new Control[] { label, cancel });
            this.CancelButton = cancel;
        }
    }
}
