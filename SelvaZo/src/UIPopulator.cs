/*
 * Connects the scanning code to the WPF views. UIPopulator raises static events for user, warning
 * and scan changes, and UIUser wraps each stored ObreZoUser with the data a view binds to. That
 * data comes from the shared FacebookThread repository and policy manager, and most lookups are
 * scoped to FacebookThread.CurrentAccount, so that value must be set before these members are
 * read. Some events are queued to the UI dispatcher and others run at once on the calling thread,
 * so handlers should not assume which thread they run on. UIUserComparer sorts the wrappers by
 * their most recent warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook;

using System.Threading;
using System.Diagnostics;

using System.Windows;

namespace SelvaZo
{
    /// <summary>
    /// The static events keep a reference to every subscriber until it unsubscribes, so a view that
    /// subscribes here stays reachable even after it is closed.
    /// </summary>
    public static class UIPopulator
    {
        public static event ObjectChangedEventHandler<UIUser> UserDetailsChanged;
        /// <summary>
        /// Raised by UIUser.DeleteWarning after the wrapper has recomputed its warnings.
        /// </summary>
        public static event ObjectChangedEventHandler<UIUser> UserWarningsChanged;
        public static event EventHandler SocialCircleCalculated;
        public static event EventHandler FirstScanCompleted;
        /// <summary>
        /// The sender is the boxed isScanning flag rather than an object, so handlers cast the
        /// sender to bool.
        /// </summary>
        public static event EventHandler ScanningStateUpdated;
        public static event EventHandler ReloginNeeded;
        public static event EventHandler FullScanCompleted;
        public static event EventHandler FullScanStarted;

        /// <summary>
        /// Asks the policy manager about the current account only; other accounts' states are not
        /// consulted.
        /// </summary>
        public static bool IsScanning(ObreZoAlertType alertType)
        {
            return FacebookThread.policyManager.IsScanningState(FacebookThread.CurrentAccount, alertType);
        }

        /// <summary>
        /// Stores the state for the given account, then raises ScanningStateUpdated synchronously.
        /// isScanning defaults to false, so a call with only two arguments records the scan as
        /// finished.
        /// </summary>
        public static void SetScanningState(long accountID,ObreZoAlertType alertType, bool isScanning = false)
        {
            FacebookThread.policyManager.SetScanningState(accountID, alertType, isScanning);
            InvokeScanningStateUpdated(isScanning);
        }

        /// <summary>
        /// Builds a new wrapper for each stored user of the current account, and an empty
        /// repository gives an empty list. Each constructor queries the policy manager and resolves
        /// two image paths, so the cost grows with the number of users.
        /// </summary>
        public static List<UIUser> GetAllUsers()
        {
            List<UIUser> ret = new List<UIUser>();
            List<ObreZoUser> fzUsers = FacebookThread.repository.GetUsers(FacebookThread.CurrentAccount, true);

            UIUser user;
            foreach (ObreZoUser fzUser in fzUsers)
            {
                user = new UIUser(fzUser);
                ret.Add(user);
            }
            return ret;
        }

        /// <summary>
        /// Queued to the WPF dispatcher at ApplicationIdle, so handlers run on the UI thread after
        /// pending input and rendering. The handler list is read once, now, and the queued call
        /// invokes the handlers subscribed at that moment.
        /// </summary>
        internal static void InvokeUserDetailsChanged(UIUser userObj, OperationType operationType)
        {
            ObjectChangedEventHandler<UIUser> handler = UserDetailsChanged;
            if (handler != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    handler.Invoke(userObj, operationType);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        internal static void InvokeUserWarningsChanged(UIUser userObj, OperationType operationType)
        {
            ObjectChangedEventHandler<UIUser> handler = UserWarningsChanged;
            if (handler != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    handler.Invoke(userObj, operationType);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Handlers run at once on whatever thread calls this, unlike the dispatcher-queued events,
        /// so a handler that touches WPF controls must marshal to the UI thread itself.
        /// </summary>
        internal static void InvokeSocialCircleCalculated()
        {
            if (SocialCircleCalculated != null)
            {
                SocialCircleCalculated.Invoke(null, EventArgs.Empty);
            }
        }

        internal static void InvokeFirstScanCompleted()
        {
            if (FirstScanCompleted != null)
            {
                FirstScanCompleted.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Uses the same ApplicationIdle queuing as InvokeUserDetailsChanged. Handlers receive a
        /// null sender and EventArgs.Empty.
        /// </summary>
        internal static void InvokeReloginNeeded(long accountID)
        {
            EventHandler handler = ReloginNeeded;
            if (handler != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    handler.Invoke(null, EventArgs.Empty);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Queued like InvokeReloginNeeded. Handlers get only a null sender and EventArgs.Empty.
        /// </summary>
        internal static void InvokeFullScanCompleted(bool isSuccessfull)
        {
            EventHandler handler = FullScanCompleted;
            if (handler != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    handler.Invoke(null, EventArgs.Empty);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        internal static void InvokeFullScanStarted()
        {
            if (FullScanStarted != null)
            {
                FullScanStarted.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs handlers synchronously on the caller's thread and passes isScanning boxed as the
        /// sender.
        /// </summary>
        public static void InvokeScanningStateUpdated(bool isScanning)
        {
            if (ScanningStateUpdated != null)
            {
                ScanningStateUpdated.Invoke(isScanning, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// View wrapper around a ObreZoUser that caches image paths, warnings and the cluster name
    /// for binding.
    /// </summary>
    public class UIUser
    {
        #region Fields
        /// <summary>
        /// The wrapped user. Equality, hashing, ToString and every repository lookup use it.
        /// </summary>
        private ObreZoUser fzUser = null;
        private System.Windows.Data.Binding bindingToObject = new System.Windows.Data.Binding();
        private UserWarnings userWarnings = null;
        private bool isProtectedUser = false;
        private string imagePath = null;
        private string largeImagePath = null;
        /// <summary>
        /// DateTime.MinValue means no warning has been seen, and UIUserComparer sorts such users
        /// last.
        /// </summary>
        private DateTime latestWarningTime = DateTime.MinValue;
        /// <summary>
        /// A null value means the name has not been computed yet. An empty string caches "in no
        /// connected cluster".
        /// </summary>
        private string socialClusterName = null;
        private bool _isSelected;
        #endregion

        /// <summary>
        /// Passing isTemporary skips RefreshWarnings, which leaves UserWarnings null and
        /// LatestWarningTime at MinValue until PopulateWarningData fills them.
        /// </summary>
        public UIUser(ObreZoUser fzUser, bool isTemporary = false)
        {
            

            this.fzUser = fzUser;

            // A user with no stored policy is treated as not blocked.
            ObreZoUserPolicy policy=FacebookThread.policyManager.getUserPolicy(fzUser.uid);

            if (policy != null)
                this.isProtectedUser = policy.shouldBlock;
            else
                this.isProtectedUser = false;

            eObjectType objectType = eObjectType.USER;

            // Gender 0 selects the female image type, and every other value keeps the generic USER
            // type.
            if (fzUser.gender == 0)
                objectType = eObjectType.USER_FEMALE;

            // Both paths are resolved once here. The PathSqrImage and PathLargeImage getters check
            // them again on every read.
            largeImagePath = FacebookThread.repository.getImagePath(fzUser.uid, objectType, true);
            imagePath = FacebookThread.repository.getImagePath(fzUser.uid, objectType, false);

            if (!isTemporary)
            {
                RefreshWarnings();
            }


        }

        #region Class Overrides
        /// <summary>
        /// Equality delegates to the wrapped ObreZoUser, which compares uids; the hash code is the
        /// uid's, so equal UIUsers hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is UIUser))
                return false;

            return ((UIUser)obj).FzUser.Equals(this.FzUser);
        }
        public override int GetHashCode()
        {
            return this.FzUser.uid.GetHashCode();
        }
        public override string ToString()
        {
            return this.FzUser.name;
        }
        #endregion

        /// <summary>
        /// Copies references, not contents, so both wrappers then share one UserWarnings object.
        /// This lets a wrapper built with isTemporary take its warnings without querying the policy
        /// manager.
        /// </summary>
        public void PopulateWarningData(UIUser user)
        {
            this.LatestWarningTime = user.latestWarningTime;
            this.UserWarnings = user.userWarnings;
        }

        /// <summary>
        /// A null alert is ignored. The alert is flagged, stored and saved in the background, then
        /// RefreshWarnings runs before the event is raised, so handlers read the recomputed
        /// AlertTypes and LatestWarningTime.
        /// </summary>
        public void DeleteWarning(ObreZoAlert alert)
        {
            if (alert == null)
                return;
            alert.isDeleted = true;
            FacebookThread.policyManager.updateAlert(alert);
            FacebookThread.policyManager.SaveAsynch();
            RefreshWarnings();
            UIPopulator.InvokeUserWarningsChanged(this,OperationType.Delete);
        }

        public void Scan()
        {
            System.Windows.Forms.MessageBox.Show("SCAN()");
        }

        /// <summary>
        /// True only for the wrapper of the signed-in account itself, judged by comparing the uid
        /// with CurrentAccount.
        /// </summary>
        public bool IsProtectedUser
        {
            get { return this.FzUser.uid == FacebookThread.CurrentAccount; }
  
        }
        /// <summary>
        /// Built on AlertTypes, so only alerts belonging to the current account count.
        /// </summary>
        public bool HasWarnings
        {
            get { return this.AlertTypes!=ObreZoAlertType.NONE; }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                }
            }
        }
        public ObreZoUser FzUser
        {
            get
            {
                return this.fzUser;
            }
        }
        /// <summary>
        /// The filter is deferred: it reads CurrentAccount when enumerated, not when the property
        /// is read. UserWarnings must be non-null, because Where throws ArgumentNullException on a
        /// null source.
        /// </summary>
        public IEnumerable<ObreZoAlert> CurrentUserWarnings
        {
            get
            {
                
                return userWarnings.Where(alert => alert.accountID == FacebookThread.CurrentAccount);
            }
        }
        public UserWarnings UserWarnings
        {
            get { return userWarnings; }
            set { userWarnings = value; }
        }

        /// <summary>
        /// Builds and freezes a BitmapImage from the file only as a check, then discards it and
        /// returns the path. If the file is missing or loading throws, the repository's ResetImage
        /// supplies the path to use instead, for the large or the square image. Since getters call
        /// this on every read, each binding refresh touches the disk.
        /// </summary>
        private string GetImage(string path, bool largeImage)
        {
            bool failed = false;

            if (System.IO.File.Exists(path))
            {
                try
                {
                    System.Windows.Media.Imaging.BitmapImage myBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                    myBitmapImage.BeginInit();
                    myBitmapImage.UriSource = new Uri(path);
                    myBitmapImage.EndInit();
                    myBitmapImage.Freeze();
                    return path;
                }
                catch (Exception ex) {
                    Tracer.Debug(ex);
                    failed = true;
                }
            }
            else
            {
                Tracer.Debug(new Exception("FILE NOT FOUND," + path));
                failed = true;
            }
            if (failed)
                return FacebookThread.repository.ResetImage(this.fzUser.uid, largeImage);
            return path;
        }

        /// <summary>
        /// The setter only replaces the stored path, and the next get checks it.
        /// </summary>
        public string PathSqrImage
        {
            get
            {
                return GetImage(this.imagePath,false);
            }
            set
            {
                this.imagePath = value;


            }
        }


        public string PathLargeImage
        {
            get
            {
                return GetImage(this.largeImagePath,true);
            }
            set
            {
                this.largeImagePath = value;
                

                

            }
        }

        

        /// <summary>
        /// ORs together the alert-type flags of the current account's alerts. For example, one
        /// alert of type A and two of type B give A | B, while alerts from other accounts are
        /// skipped and a null UserWarnings yields NONE.
        /// </summary>
        public ObreZoAlertType AlertTypes
        {
            get
            {
                ObreZoAlertType result = ObreZoAlertType.NONE;
                if (this.UserWarnings != null)
                    foreach (ObreZoAlert alert in this.UserWarnings)
                    {
                        if (alert.accountID == FacebookThread.CurrentAccount)
                            result |= alert.alertType;
                    }
                return result;

            }
        }

        public DateTime LatestWarningTime
        {
            get
            {
                return this.latestWarningTime;
            }
            set
            {
                this.latestWarningTime = value;
            }
        }

        /// <summary>
        /// Computed lazily and cached. The "This is you" and not-friends results are returned
        /// without caching, while a found cluster or the empty default is cached and kept even if
        /// CurrentAccount later changes.
        /// </summary>
        public string SocialClusterName
        {
            get
            {
                if (this.socialClusterName == null)
                {
                    // Checks the repository's protected-account list rather than comparing with
                    // CurrentAccount as IsProtectedUser does.
                    if (FacebookThread.repository.IsProtectedAccount(FzUser.uid))
                        return "This is you";

                    string defaultCluster = string.Empty;
                    Dictionary<string, ObreZoCluster> clusters = FacebookThread.repository.GetClusters(FacebookThread.CurrentAccount, ObreZoCluster.eClusterType.CONNECTED);

                    if (clusters != null)
                    {
                        // An empty but non-null dictionary means the user has no connected
                        // friends, whereas a null dictionary falls through to the empty default.
                        if(clusters.Count==0)
                            return ObreZoCluster.CLUSTERNAME_NOT_FRIENDS;

                        // The first cluster in dictionary enumeration order that lists the uid
                        // wins.
                        foreach (KeyValuePair<string,ObreZoCluster> cluster in clusters)
                        {
                            if (cluster.Value.members.ContainsKey(FzUser.uid))
                            {
                                this.socialClusterName = cluster.Key;
                                return cluster.Key;
                            }

                        }
                    }

                    this.socialClusterName = defaultCluster;
                    return this.socialClusterName;
                    
                }
                else
                    return this.socialClusterName;
            }
        }

        #region Private Methods

        /// <summary>
        /// Both main warnings and sub-warnings advance latestWarningTime, which starts again from
        /// DateTime.MinValue, so a deleted warning no longer counts.
        /// </summary>
        private void RefreshWarnings()
        {
            // Resetting first lets a refresh move the time backwards after the newest warning is
            // removed.
            this.latestWarningTime = DateTime.MinValue;
            userWarnings = FacebookThread.policyManager.getUserWarnings(fzUser.uid);
            // With no warnings, the time stays at MinValue.
            if (userWarnings == null)
                return;
            foreach (var bucket in userWarnings.byTypeDictionary)
                foreach (var alert in bucket.Value)
                {
                    
                    // Only a strictly later time replaces the current one, so equal times leave
                    // the value unchanged.
                    if (alert.creationTime.CompareTo(this.latestWarningTime) > 0)
                        this.latestWarningTime = alert.creationTime;
                    
                }

            foreach (var bucket in userWarnings.byRestrictionSubTypeDictionary)
                foreach (var alert in bucket.Value)
                {
                    if (alert.creationTime.CompareTo(this.latestWarningTime) > 0)
                        this.latestWarningTime = alert.creationTime;
                }
        }

        /// <summary>
        /// Wraps the single uid in a list because markNewUsers takes a batch of uids.
        /// </summary>
        private void MarkAsDisplayed(bool state)
        {
            if (this.FzUser == null)
                return;

            List<Int64> users = new List<Int64>();
            users.Add(this.FzUser.uid);
            FacebookThread.repository.markNewUsers(users, state);
        }
        #endregion


    }

    /// <summary>
    /// Sorts newest warning first: the arguments are passed to DateTime.Compare as (y, x), which
    /// reverses the order. For example, x at 10:00 and y at 09:00 give a negative result, so x
    /// comes first. Both arguments must be UIUser, because the as-cast yields null otherwise and
    /// the property read throws.
    /// </summary>
    public class UIUserComparer : System.Collections.IComparer
    {

        #region IComparer Members

        public UIUserComparer() { }

        public int Compare(object x, object y)
        {
            
            return DateTime.Compare((y as UIUser).LatestWarningTime,(x as UIUser).LatestWarningTime);
        }

        #endregion
    }


}
