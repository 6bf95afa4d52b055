using System;
using System.Windows;
using System.Threading;

namespace SelvaZo
{
    /// <summary>
    /// Shared state guarded by one Mutex; every read and write below runs between WaitOne and
    /// ReleaseMutex so threads see status, busy flag, activity times and progress together.
    /// </summary>
    public class FacebookResults
    {
        /// <summary>
        /// A Mutex is owned by the thread that waits on it, so ReleaseMutex must run on that same
        /// thread or it throws.
        /// </summary>
        Mutex m_mutex;
        private string m_status;
        private string m_error;
        private bool m_busyFlag;
        private DateTime m_prevActivity;
        private DateTime m_lastActivity;
        private ProgressInfo m_progress;


        /// <summary>
        /// Holds progress information.
        /// </summary>
        public class ProgressInfo
        {
            internal int channelId = 0;
            /// <summary>
            /// -1 is the starting value before any progress is set.
            /// </summary>
            internal int progress = -1;
            internal int downloads = 0;
            internal string currentDownload = string.Empty;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="T:FacebookResults"/> class.
        /// </summary>
        public FacebookResults()
        {
            //...create thread synchronization object
            m_mutex = new Mutex();
            // MinValue for both means no activity has been recorded yet.
            m_prevActivity = DateTime.MinValue;
            m_lastActivity = DateTime.MinValue;
            m_progress = null;
        }


        /// <summary>
        /// Determines whether this instance is busy.
        /// </summary>
        public bool isBusy()
        {
            bool busyFlag;
            m_mutex.WaitOne();
            busyFlag = m_busyFlag;
            m_mutex.ReleaseMutex();
            return busyFlag;
        }


        /// <summary>
        /// Sets the busy.
        /// </summary>
        /// <param name="isBusy">if set to <c>true</c> [is busy].</param>
        public void setBusy(
            bool isBusy
            )
        {
            m_mutex.WaitOne();
            m_busyFlag = isBusy;
            m_mutex.ReleaseMutex();
        }


        /// <summary>
        /// Sets the activity.
        /// </summary>
        public void setActivity()
        {
            m_mutex.WaitOne();
            // Shifts the window: prev keeps the earlier call's time, so after two calls at t1 and
            // t2 prev is t1 and last is t2.
            m_prevActivity = m_lastActivity;
            // UTC, so the difference between prev and last is not skewed by local clock changes.
            m_lastActivity = DateTime.UtcNow;
            m_mutex.ReleaseMutex();
        }


        /// <summary>
        /// Gets the last activity.
        /// </summary>
        /// <param name="prev">The prev.</param>
        /// <param name="last">The last.</param>
        public void getLastActivity(
            out DateTime prev,
            out DateTime last
            )
        {
            m_mutex.WaitOne();
            prev = m_prevActivity;
            last = m_lastActivity;
            m_mutex.ReleaseMutex();
        }


        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="status">The status.</param>
        public void setStatus(
            string status
            )
        {
            try
            {
                m_mutex.WaitOne();
                m_status = status;
                // Setting plain status also clears progress, so a later getProgress returns null
                // progressInfo.
                m_progress = null;
            }
            catch (Exception)
            {
            }
            // Released outside the try, so this runs even when the try body throws.
            m_mutex.ReleaseMutex();
        }


        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="progressInfo">The progress info.</param>
        public void setStatus(
            string status,
            ProgressInfo progressInfo
            )
        {
            // Passes empty strings, not null, for the error, so the stored m_error is set to
            // empty.
            setStatus(string.Empty, status, progressInfo, string.Empty);
        }


        /// <summary>
        /// Gets the status.
        /// </summary>
        public string getStatus()
        {
            string status;
            m_mutex.WaitOne();
            status = m_status;
            m_mutex.ReleaseMutex();
            return status;
        }


        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="status">The status.</param>
        /// <param name="progressInfo">The progress info.</param>
        /// <param name="lastDownload">The last download.</param>
        private void setStatus(
            string error,
            string status,
            ProgressInfo progressInfo,
            string lastDownload
            )
        {
            m_mutex.WaitOne();
            m_progress = progressInfo;
            // A null status keeps the previous status; progress is replaced whatever is passed,
            // including null.
            if (status != null)
            {
                m_status = status;
            }
            if (error != null)
            {
                m_error = error;
            }
            m_mutex.ReleaseMutex();
        }


        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="progressInfo">The progress info.</param>
        public void getProgress(
            out string status,
            out ProgressInfo progressInfo
            )
        {
            m_mutex.WaitOne();
            progressInfo = null;
            // Empty or null status both come out as null.
            if (!string.IsNullOrEmpty(m_status))
            {
                status = string.Copy(m_status);
            }
            else
            {
                status = null;
            }
            if (m_progress != null)
            {
                // Returns a copy so the caller can read it after the lock is released while other
                // threads replace m_progress.
                progressInfo = new ProgressInfo();
                progressInfo.channelId = m_progress.channelId;
                progressInfo.progress = m_progress.progress;
                progressInfo.downloads = m_progress.downloads;
                if (!string.IsNullOrEmpty(m_progress.currentDownload))
                {
                    progressInfo.currentDownload = string.Copy(m_progress.currentDownload);
                }
            }
            m_mutex.ReleaseMutex();
        }

    }
}
