using System.Windows.Forms;

namespace LanneLorUpdater
{
    /// <summary>
    /// Tells the user that the app still runs: OK to try again once it is closed, Cancel to give up
    /// the update.
    /// </summary>
    class QuestionForm : UpdaterDialog
    {
        public QuestionForm()
            : base(SelvaZo.Properties.Resources.SGUpdater_SG_Is_Running_Message)
        {
            Button ok = new Button();
            ok.Text = SelvaZo.Properties.Resources.OK;
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(216, 92, 75, 24);
            this.Controls.Add(ok);
            this.AcceptButton = ok;
        }
    }
}
