using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace LanneLorUpdater
{
    /// <summary>
    /// Downloads one file while it shows the progress. The dialog ends OK when the file is down,
    /// Cancel when the user cancels, and Abort when the download fails.
    /// </summary>
    class DownStatus : UpdaterDialog
    {
        private string m_Url;
        private string m_LocalFile;
        private WebClient m_WC;
        private ProgressBar m_Progress;

        public DownStatus(string url, string localFile)
            : base(SelvaZo.Properties.Resources.SGUpdater_Download_Progress)
        {
            this.m_Url = url;
            this.m_LocalFile = localFile;

            m_Progress = new ProgressBar();
            m_Progress.SetBounds(12, 60, 360, 20);
            this.Controls.Add(m_Progress);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            m_WC = new WebClient();
            m_WC.Headers["Pragma"] = "no-cache";
            m_WC.Headers["Cache-Control"] = "private, no-cache";
            m_WC.DownloadProgressChanged += (s, args) => m_Progress.Value = args.ProgressPercentage;
            m_WC.DownloadFileCompleted += Download_complete;
            m_WC.DownloadFileAsync(new Uri(m_Url), m_LocalFile);
        }

        private void Download_complete(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;
            if (e.Error != null)
                UpdTracer.Debug("Download failed", e.Error);
            this.DialogResult = (e.Error == null) ? DialogResult.OK : DialogResult.Abort;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_WC != null)
            {
                m_WC.CancelAsync();
                m_WC.Dispose();
            }
            base.OnFormClosed(e);
        }
    }
}
