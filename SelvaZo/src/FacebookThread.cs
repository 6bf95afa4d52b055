/*
 * Runs one background polling thread for each Facebook account, plus one shared periodic thread,
 * and handles sign-in for each account. A static registry keyed by account id holds the
 * per-account objects. The first Instance call creates that registry, loads the repository and
 * policy data, starts the shared thread and registers every stored account. Each account thread
 * loops on getData, which checks the license mode and connectivity, logs in through Login when
 * needed, fetches data and then sets how long to wait before the next pass. Login shows a dialog,
 * and OnLoginCompleted records the outcome in instance flags that Login then reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Facebook.Session;
using Facebook.Schema.Enums;
using System.Net;
using System.Windows.Forms;


namespace SelvaZo
{
    public class FacebookThread
    {
        /// <summary>
        /// Account id selected by the UI; it changes only through the CurrentAccount setter, which
        /// listeners can veto.
        /// </summary>
        private static long currentAccount = 0;
        private static DataRepository _repository = null;
        private static PolicyManager _policyManager = null;

        /// <summary>
        /// Public field that InitMainThread also assigns directly, replacing any queue the
        /// taskQueue property created before it.
        /// </summary>
        public static TaskQueue<IObreZoTask> _taskQueue = null;
        /// <summary>
        /// Counts failed sessions; the property setter marks the account unauthorized when the
        /// value reaches 3.
        /// </summary>
        private int invalidSessionCounter = 0;

        /// <summary>
        /// Normal wait of five minutes between passes after a successful scan or an exception.
        /// </summary>
        private TimeSpan scanInterval = new TimeSpan(0, 5, 0);
        /// <summary>
        /// How long the poller blocks on scanSemaphore after each pass; getData sets it or adds to
        /// it.
        /// </summary>
        TimeSpan upTime;
        /// <summary>
        /// Shared by every account thread and set by Abort, but each constructor also resets it to
        /// false.
        /// </summary>
        public static bool isAllAborted = false;
        private bool abortThread = false;
        private bool isLogin = false;
        private bool isMultipleLogin = false;
        private bool isLoginCancelled = false;
        /// <summary>
        /// Runs try_cleanUrls once at start and then every runTime.
        /// </summary>
        private static System.Threading.Timer timer = null;
        private static Thread mainThread = null;
        /// <summary>
        /// Three hours; each constructor assigns the same value again.
        /// </summary>
        private static TimeSpan runTime = new TimeSpan(3, 0, 0);
        /// <summary>
        /// Maps account id to its object; created on the first Instance call and updated by
        /// OnLoginCompleted.
        /// </summary>
        private static Dictionary<long, FacebookThread> mFbThreads;
        private static string _path;

        private Thread currentThread = null;

        /// <summary>
        /// Initial count 1 and maximum 2, so the first wait after the first pass returns at once.
        /// After that, each Release adds one, and a third Release with no wait in between throws
        /// SemaphoreFullException.
        /// </summary>
        private Semaphore scanSemaphore = new Semaphore(1, 2);
        private bool relogRequired;
        /// <summary>
        /// Held only while the lazy properties below create their shared object.
        /// </summary>
        private static Mutex mutex = new Mutex();
        /// <summary>
        /// Set through SetBanner and instantiated by Activator.CreateInstance for each login
        /// dialog, so it must be set before Login shows a dialog.
        /// </summary>
        private static Type LoginBannerType = null;
        public static FacebookResults facebookResults = new FacebookResults();


        /// <summary>
        /// 0 until a sign-in for a new account completes; OnLoginCompleted then sets it from the
        /// session.
        /// </summary>
        public long accountID;

        /// <summary>
        /// Returns the shared repository, creating it on first access while holding mutex.
        /// </summary>
        public static DataRepository repository
        {
            get
            {
                if (_repository != null) 
                    return _repository;

                mutex.WaitOne();

                _repository = new DataRepository();

                mutex.ReleaseMutex();
    
                //  End of atomic operation

                return _repository;
            }
        }

        public static PolicyManager policyManager
        {
            get
            {
                if (_policyManager != null) 
                    return _policyManager;

                mutex.WaitOne();

                _policyManager = new PolicyManager();

                mutex.ReleaseMutex();
    
                //  End of atomic operation

                return _policyManager;
            }
        }

        /// <summary>
        /// Creates the queue with the same arguments that InitMainThread uses when it assigns
        /// _taskQueue.
        /// </summary>
        public static TaskQueue<IObreZoTask> taskQueue
        {
            get
            {
                if (_taskQueue != null) 
                    return _taskQueue;

                mutex.WaitOne();

                _taskQueue = new TaskQueue<IObreZoTask>(5, "Facebook_taskQueue");

                mutex.ReleaseMutex();
    
                //  End of atomic operation

                return _taskQueue;
            }
        }

        public bool IsAborted()
        {
            return isAllAborted || abortThread;
        }

        /// <summary>
        /// Appends a subfolder to the application data folder and caches the result after the first
        /// access.
        /// </summary>
        public static string Path
        {
            get
            {
                if(_path == null)
                    _path = AppGeneralInfo.DataFolder()+"ObreZo2.0\\";
                
                return _path;
            }
        }

        public static long CurrentAccount
        {
            get
            {
                return currentAccount;
            }

            set
            {
                // Assigning the current value does nothing and raises no event.
                if (currentAccount == value) return;

                // If a preview handler cancels, the value stays the same and CurrentAccountChanged
                // is not raised.
                if (OnCurrentAccountChanged())
                {
                    currentAccount = value;
                    CurrentAccountChangedExec();
                }
            }
        }

        public static void SetBanner(Type banner)
        {
            LoginBannerType = banner;
        }

        /// <summary>
        /// Raises CurrentAccountChanged without changing the account, so listeners reload the same
        /// user.
        /// </summary>
        public static void RefreshCurrentUser()
        {
            CurrentAccountChangedExec();
        }

        private static void CurrentAccountChangedExec()
        {
            if (CurrentAccountChanged != null)
                CurrentAccountChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true when there are no preview handlers; otherwise returns true unless a handler
        /// set Cancel. The sender is null because the events are static.
        /// </summary>
        private static bool OnCurrentAccountChanged()
        {
            if (PreviewCurrentAccountChanged != null)
            {
                CancelEventArgs cancelEvent = new CancelEventArgs(false);
                PreviewCurrentAccountChanged(null, cancelEvent);
                return !cancelEvent.Cancel;
            }
            return true;
        }

        public static event EventHandler CurrentAccountChanged;
        public static event CancelEventHandler PreviewCurrentAccountChanged;

        /// <summary>
        /// Instance(0) returns null, but on first use it still builds the registry and starts the
        /// shared thread. A fresh object with id 0 then runs Login on the calling thread, which
        /// blocks until the dialog ends. If that account is already protected under another object,
        /// its uid comes back with isMultiple true and the temporary object's id is reset to 0.
        /// Otherwise the result is the new id, or 0 when sign-in failed. The new object is not
        /// started here.
        /// </summary>
        public static long CreateNewAccount(out bool isMultiple)
        {
            isMultiple = false;
            FacebookThread create = Instance(0);
            if (create != null) return 0;
            create = new FacebookThread(0);
            create.Login();
            if (create.isMultipleLogin && create.accountID>0)
            {
                long uid = create.accountID;
                create.accountID = 0;
                isMultiple = true;
                return uid;
            }
            else
                return create.accountID;
        }

        public static FacebookThread Instance()
        {
            // Resolves the main user's uid from the repository and delegates to Instance(long).
            long accountID = repository.GetMainUserUid();
            return Instance(accountID);
        }

        /// <summary>
        /// Returns the registered object for a positive id, or creates, registers and starts one.
        /// Ids of 0 or below return null. The first call builds the registry before calling
        /// InitMainThread, so the Instance calls made inside InitMainThread do not start it a
        /// second time.
        /// </summary>
        public static FacebookThread Instance(long accountID)
        {
            FacebookThread fbt=null;
			if (mFbThreads==null)
			{
				mFbThreads = new Dictionary<long, FacebookThread>();
				InitMainThread();
			}

            if (accountID > 0)
            {
				if (mFbThreads.ContainsKey(accountID))
				{
					return mFbThreads[accountID];
				}
                fbt = new FacebookThread(accountID);
                mFbThreads[accountID] = fbt;
				fbt.start();
            }
            return fbt;
        }

        /// <summary>
        /// Does its work only while mainThread is null. Data is loaded before any thread starts, so
        /// the timer and pollers see loaded state. Any exception is logged and the method returns
        /// false.
        /// </summary>
        public static bool InitMainThread()
        {			
            try
            {
                if (mainThread == null)
                {
					// Turns off the HTTP Expect: 100-continue handshake for later requests made
					// through ServicePointManager.
					System.Net.ServicePointManager.Expect100Continue = false;
                    repository.load();
                    policyManager.load();

	                // periodic routines thread
	                timer = new System.Threading.Timer(try_cleanUrls, null, new TimeSpan(0, 0, 0),
	                    runTime);
	                mainThread = new Thread(MainThread);
	                mainThread.Name = "Facebook periodic";
                	mainThread.SetApartmentState(ApartmentState.STA);
	                mainThread.Start();

                    _taskQueue = new TaskQueue<IObreZoTask>(5, "Facebook_taskQueue");

					FacebookThread fbt;
					if (mFbThreads==null)
						mFbThreads = new Dictionary<long, FacebookThread>();
                    
                    // Instance creates, registers and starts a poller for each stored account that
                    // is not registered yet.
                    foreach (long fbID in repository.GetAccountsID())
						if (!mFbThreads.ContainsKey(fbID))
						  	{
                                fbt = Instance(fbID);
                                mFbThreads[fbID] = fbt;
                            }
                }
                return true;
            }
            catch (Exception err)
            {
                Tracer.Debug(err);
            }
            return false;
        }

        /// <summary>
        /// Sleeps five minutes before each pass, so the first pass runs five minutes after start. A
        /// failing pass is logged, and the data is still saved. Abort also aborts this thread, and
        /// the outer catch logs that.
        /// </summary>
        private static void MainThread()
        {
            try
            {
                LanguageHandler.SetLanguage();
                do
                {
                    Thread.Sleep((int) new System.TimeSpan(0, 5, 0).TotalMilliseconds);
                    try
                    {
						facebookResults.setStatus("Periodic routines are being executed");
                        FacebookMainThread();
						policyManager.CalcWarningStats();
                        repository.handleUndownloadedImages();
                    }
                    catch(Exception ee)
                    {
                        Tracer.Debug(ee);
                    }

                    repository.save();
                    policyManager.save();

                } while (!isAllAborted);
            }
            catch (Exception err)
            {
                Tracer.Debug(err);
            }
        }

        private static void FacebookMainThread()
        {
            repository.urlRepository.processUrls();
        }

        //
        // Clean urls table
        //
        private static void try_cleanUrls(object state)
        {
            repository.urlRepository.deleteOldUrls();
        }

        /// <summary>
        /// Sets the abort flags and wakes the poller before the thread is aborted and joined, so
        /// the loop can also end on its own. The entry is removed even when it holds null. A wake-up
        /// that finds the semaphore already full is not needed and is ignored.
        /// </summary>
        public static void AbortThread(long accountID)
        {
            try
            {
                if (mFbThreads.ContainsKey(accountID))
                {
                    FacebookThread fbt = mFbThreads[accountID];
                    if (fbt != null)
                    {
                        fbt.abortThread = true;

                        if (fbt.scanSemaphore != null)
                            try { fbt.scanSemaphore.Release(); } catch (SemaphoreFullException) { }

                        if (fbt.currentThread != null)
                        {
                            if (fbt.facebookSession != null)
                                fbt.facebookSession.IsAborted = true;
                            
                            // Raises ThreadAbortException in the poller, which startPoller's catch
                            // logs. Join then waits until the thread has exited before the entry
                            // is removed.
                            fbt.currentThread.Abort();
                            
                            fbt.currentThread.Join();
                        }
                    }
                    mFbThreads.Remove(accountID);
                }
            }
            catch (Exception err)
            {
                Tracer.Debug(err);
            }
        }

        /// <summary>
        /// Sets the global flag first so the loops stop, and saves policy and repository data
        /// before stopping threads. Each poller is woken and aborted without Join. A failure on one
        /// thread is swallowed so the others are still stopped.
        /// </summary>
        public static void Abort()
        {
            try
            {
                isAllAborted = true;

                if (policyManager != null)
                    policyManager.saveBeforeAbort();

                if (repository != null)
                    repository.saveBeforeAbort();

                if (mFbThreads != null)
                {
                    foreach (FacebookThread fbt in mFbThreads.Values)
                    {
                        try
                        {
                            if (fbt == null) continue;
                            // A semaphore that is already full needs no wake-up.
                            if (fbt.scanSemaphore != null)
                                try { fbt.scanSemaphore.Release(); } catch (SemaphoreFullException) { }

                            if (fbt.currentThread != null)
                            {
                                if (fbt.facebookSession != null)
                                    fbt.facebookSession.IsAborted = true;
                                
                                fbt.currentThread.Abort();
                            }
                        }
                        catch(Exception exc)
                        {
                            exc.ToString();
                        }
                    }
                }

                if (mainThread != null)
                    mainThread.Abort();

                // Disposes whatever queue the field holds at this point.
                if (_taskQueue != null)
                    _taskQueue.Dispose();
            }
            catch (Exception err)
            {
                err.ToString();
            }
        }

        /// <summary>
        /// The account is marked unauthorized only when the counter becomes exactly 3; setting 4 or
        /// more does not repeat that. OnLoginCompleted writes the field directly and bypasses this
        /// check.
        /// </summary>
        public int InvalidSessionCounter
        {
            get { return invalidSessionCounter; }
            set
            {
                invalidSessionCounter = value;
                if (invalidSessionCounter == 3)
                {
                    repository.SetAuthorized(accountID, false, true);
                }
            }
        }

        public DesktopSession getSession()
        {
            return facebookSession;
        }

        /// <summary>
        /// Replaced by every Login call; start creates one only when none exists.
        /// </summary>
        public Facebook.Session.DesktopSession facebookSession;
        public Facebook.Session.DesktopSession parentFacebookSession;
        public FacebookDataHandler facebookDataHandler;

        /// <summary>
        /// Private; objects come from Instance or CreateNewAccount. Resetting isAllAborted here
        /// means that constructing any account object clears an earlier global abort flag.
        /// </summary>
        private FacebookThread(long accountID)
        {
            // Goes through the setter; 0 never reaches the threshold of 3.
            InvalidSessionCounter = 0;
            abortThread = false;
            isLogin = false;
            isMultipleLogin = false;
            relogRequired = false;
            isAllAborted = false;
            isLoginCancelled = false;
            upTime = new TimeSpan(0, 0, 0);
            runTime = new TimeSpan(3, 0, 0);

            this.accountID = accountID;
            facebookDataHandler = new FacebookDataHandler(this, repository);
        }

        /// <summary>
        /// Returns true at once when the poller is already running. The shared status object is
        /// replaced, so every account reports through the new one.
        /// </summary>
        public bool start()
        {
            try
            {
                // A poller that already runs is not started a second time.
                if (currentThread != null && currentThread.IsAlive)
                    return true;
                facebookResults = new FacebookResults();
                facebookResults.setStatus(SelvaZo.Properties.Resources.ProductNameUI + " Now Scanning...");

                if (facebookSession == null)
                {
                    facebookSession = new DesktopSession(SelvaZo.Properties.Settings.Default.APPID,
                                                         SelvaZo.Properties.Settings.Default.APIKey, false);
                    facebookSession.IsOAuth2 = true;
                }
                // A zero wait lets the loop run its second pass at once, using up the semaphore's
                // initial count.
                upTime = new TimeSpan(0, 0, 0);
                currentThread = new Thread(startPoller);
                currentThread.Name = "Facebook " + accountID.ToString();
                // Single-threaded apartment, because Login opens a Windows Forms dialog from this
                // thread.
                currentThread.SetApartmentState(ApartmentState.STA);
                currentThread.Start();

                return true;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            return false;
        }

        /// <summary>
        /// Wakes the poller from its wait early. A Release beyond the maximum of 2 throws, and the
        /// empty catch ignores that.
        /// </summary>
        public void TriggerFullScanNow()
        {
            try
            {
                scanSemaphore.Release();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each pass first picks up a full-rescan request stored in the repository, then runs
        /// getData. After a rescan pass it reports completion; otherwise it checks whether a rescan
        /// was requested during the pass and, if so, sets the wait to zero. The loop stops when
        /// either abort flag is set or when an exception such as a thread abort ends it.
        /// </summary>
        private void startPoller()
        {
            try
            {
                LanguageHandler.SetLanguage();
                do
                {
                    if (!facebookDataHandler.isReScan && repository.GetReScan(accountID))
                        facebookDataHandler.isReScan = true;

                    getData();
                    
                    if(facebookDataHandler.isReScan == true)
                    {
                        // The second argument is true when the pass ended without a logged-in
                        // session.
                        repository.SignalFullScanCompletion(accountID, !isLogin);
                        facebookDataHandler.isReScan = false;
                    }
                    else
                    {
                        if(repository.GetReScan(accountID))
                        {
                            facebookDataHandler.isReScan = true;
                            upTime = new TimeSpan(0);
                        }
                    }
                    // Returns on a Release from TriggerFullScanNow or an abort, or when upTime
                    // runs out.
                    scanSemaphore.WaitOne(upTime, false);
                } while (!isAllAborted && !abortThread);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
        }

        /// <summary>
        /// Does one pass and leaves the next wait in upTime. Expired, pirated or invalid licenses
        /// skip Facebook entirely. Other failures lengthen the wait, and a success resets it to
        /// scanInterval.
        /// </summary>
        public void getData()
        {
            switch (LicenseHelper.LicenseMode)
            {
                case SylaRix.PRODUCT_RUNNING_MODE.RM_SUBSCRIPTION_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_BETA_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_PIRATED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_INVALID:
                    facebookResults.setStatus("Please go to your control panel to purchase ObreZo" + Environment.NewLine + "or upgrade your current license.");
                    // The poller waits a whole interval before it checks the licence again.
                    upTime = scanInterval;
                    break;
                default:
                    if (!FacebookUtils.checkFBConnectivity())
                    {
                        isLogin = false;
                        facebookResults.setStatus(@"ObreZo can't communicate with Facebook currently.  Updating results after connection restored.");

                        // The wait grows with each failing pass: after a success at 5 minutes, the
                        // next loss of connectivity makes it 10 minutes, then 15.
                        upTime = upTime.Add(new TimeSpan(0, 5, 0));
                        break;
                    }
                    try
                    {
                        if (!isLogin)
                        {
                            Login();
                            // Login can leave isLogin false because it was cancelled, a different
                            // user signed in, or the account is already protected elsewhere; all
                            // of these wait five minutes longer.
                            if (!isLogin || isLoginCancelled || abortThread)
                            {
						        facebookResults.setStatus(@"ObreZo can't communicate with Facebook currently.  Updating results after connection restored.");
                                upTime = upTime.Add(new TimeSpan(0, 5, 0));	// 5 minutes
                                break;
                            }
                        }

                        facebookResults.setStatus("Getting Data...");
                        if (facebookDataHandler.getDataFromFacebook())
                        {
							policyManager.CalcWarningStats();

                            // After an abort the pass ends before alerts are sent and before the
                            // wait is reset.
                            if (isAllAborted || abortThread)
                                break;

                            facebookResults.setStatus("Exiting...");
                            upTime = scanInterval;
                            policyManager.emailAlerts(accountID);
                            // Goes through the setter, so a 0 here never marks the account
                            // unauthorized.
                            InvalidSessionCounter = 0;
                        }
                        else
                        {
                            facebookResults.setStatus(@"ObreZo can't communicate with Facebook currently.  Updating results after connection restored.");
                            // Clearing isLogin forces Login on the next pass.
                            isLogin = false;
                            // Adds five seconds while the counter is 3 or less: starting from a
                            // wait of 0 the waits become 5 s, 10 s, 15 s; above 3 each failure
                            // adds five minutes.
                            if (invalidSessionCounter <= 3)
                                upTime = upTime.Add(new TimeSpan(0, 0, 5));
                            else
                                upTime = upTime.Add(new TimeSpan(0, 5, 0));
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Debug(e);
                        // Any exception falls back to the normal five-minute interval instead of
                        // the growing delay.
                        upTime = scanInterval;
                    }
                    break;
            }
        }

        public bool getMyInfo()
        {
            return facebookDataHandler.getMyUserInfo(true);
        }

        /// <summary>
        /// Called after each login dialog to log the session's last exception and URLs.
        /// </summary>
        private void LogLastException()
        {
            if (facebookSession.lastException != null)
            {
                Tracer.Debug(facebookSession.lastException);
            }
            if (!string.IsNullOrEmpty(facebookSession.Urls))
                Tracer.Debug("Facebook session last url = " + facebookSession.Urls);
        }

        /// <summary>
        /// Exchanges a stored legacy session key for an access token through the Graph endpoint. It
        /// finds the token by string search rather than JSON parsing: for a reply such as
        /// {"access_token":"abc","expires":...} it returns "token=abc", keeping that prefix. Any
        /// failure is logged and the method returns an empty string.
        /// </summary>
        private string GetSessionToken()
        {
            string token = string.Empty;
            try
            {
                const string url = "https://graph.facebook.com/oauth/access_token";
                string parms = "client_id=" + SelvaZo.Properties.Settings.Default.APPIDTest + "&sessionkey=" + facebookSession.SessionKey;
                string response = FacebookUtils.GetResponse(url, parms, true);
                const string tokenStr = (@"""access_token"":""");
                int tokenIdx = response.IndexOf(tokenStr);
                if(tokenIdx == -1)
                    throw new Exception("FZ-Error: Unable to parse token." + response);

                int tokenIdxEnd = response.IndexOf(@""",""expires""", tokenIdx + tokenStr.Length);
                if (tokenIdxEnd == -1)
                    throw new Exception("FZ-Error: Unable to parse token.");

                token = "token=" +
                    response.Substring(tokenIdx + tokenStr.Length, tokenIdxEnd - (tokenIdx + tokenStr.Length));

                return token;

            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                return String.Empty;
            }
        }

        /// <summary>
        /// Called from getData on the poller thread and from CreateNewAccount on the caller's
        /// thread. A new session is built on every call, and OnLoginCompleted is attached for the
        /// duration of the call and detached at the end or on an exception. The dialog needs
        /// LoginBannerType to be set. The result is true only when no cancel, abort, duplicate or
        /// wrong-user flag is set.
        /// </summary>
        public bool Login(bool isRelogin = false, Action InvalidReloginAction = null)
        {
            try
            {
                if (!FacebookUtils.checkFBConnectivity())
                {
                    return false;
                }
                facebookResults.setStatus("Getting your profile...");

                facebookSession = new DesktopSession(SelvaZo.Properties.Settings.Default.APPID, SelvaZo.Properties.Settings.Default.APIKey, false);
                facebookSession.IsOAuth2 = true;
                // A relogin marks the session as expired, so it always goes through the dialog
                // branch below.
                facebookSession.SessionExpires = isRelogin;
                FacebookPermissions facebookPermissions = new FacebookPermissions();
                facebookSession.RequiredPermissions = facebookPermissions.GetPermissions();

                facebookSession.LoginCompleted += OnLoginCompleted;
                string sessionKey = string.Empty;
                string sessionSecret = string.Empty;
                string accessToken = string.Empty;
                // A known account prefers its stored access token. Failing that, the legacy key
                // and secret are exchanged and the result is stored, even when the exchange
                // returned empty.
                if (accountID > 0)
                {
                    repository.GetMyUserSession(accountID, out accessToken);
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        repository.GetMyUserSession(accountID, out sessionKey, out sessionSecret);
                        if (!string.IsNullOrEmpty(sessionKey))
                            facebookSession.SessionKey = sessionKey;
                        if (!string.IsNullOrEmpty(sessionSecret))
                            facebookSession.SessionSecret = sessionSecret;

                        accessToken = GetSessionToken();
                        repository.SetMyUserSession(accountID, accessToken);
                    }
                    facebookSession.IsOAuth2 = true;
                    facebookSession.UserId = accountID;
                    if (!string.IsNullOrEmpty(accessToken))
                        facebookSession.AccessToken = accessToken;
                }

                long numOfAccounts = repository.CountAccounts();
                // The sample account counts as having no accounts, so the caption and stats are
                // those of a first sign-in.
                if (CurrentAccount == ObreZoUser.SAMPLE_ACCOUNT_UID) numOfAccounts = 0;
                string loginCaption = (SelvaZo.Properties.Resources.UI_LoginScreen_Caption);
                // The caption suffix follows the number of stored accounts, from 1 to 4. With 5 or
                // more, a new account (id 0) is refused, while an existing account keeps the base
                // caption.
                if (numOfAccounts > 0)
                {
                    switch (numOfAccounts)
                    {
                        case 1:
                            loginCaption += Properties.Resources.UI_LoginScreen_Caption_2;
                            break;
                        case 2:
                            loginCaption += Properties.Resources.UI_LoginScreen_Caption_3;
                            break;
                        case 3:
                            loginCaption += Properties.Resources.UI_LoginScreen_Caption_4;
                            break;
                        case 4:
                            loginCaption += Properties.Resources.UI_LoginScreen_Caption_5;
                            break;
                        default:
                            if (accountID == 0) return false;
                            break;
                    }
                }

                string instructions = "", instructions2;
                // The dialog is shown for a relogin, an expired session or a missing token;
                // otherwise the stored token is taken as logged in.
                if(isRelogin || facebookSession.SessionExpires || accessToken==string.Empty)
                {
                    if (LicenseHelper.IsWelcomeScreenOn && numOfAccounts == 0)
                    {
                        instructions = TextUtils.NormalizeText(SelvaZo.Properties.Resources.UI_LoginScreen_InstructionsSecondAccount);
                        instructions2 = TextUtils.NormalizeText(SelvaZo.Properties.Resources.UI_LoginScreen_InstructionsSecondAccountSecondLine);
                    }
                    else
                    {
                        instructions = TextUtils.NormalizeText(SelvaZo.Properties.Resources.UI_LoginScreen_InstructionsFirstAccount);
                        instructions2 = string.Empty;
                    }
                    if (isRelogin)
                    {
                        // The caption uses the stored user's name. For a gender value outside the
                        // three cases, the instructions chosen above stay.
                        ObreZoMyUser myUser = repository.GetMyUser(accountID);
                        loginCaption = string.Format(SelvaZo.Properties.Resources.UI_LoginScreen_Relogin_Caption, myUser.name);
                        switch (myUser.gender)
                        {
                            case eGender.FEMALE:
                                instructions = TextUtils.AdaptString(SelvaZo.Properties.Resources.UI_LoginScreen_Relogin_Instruction_Female, myUser);
                                break;
                            case eGender.MALE:
                                instructions = TextUtils.AdaptString(SelvaZo.Properties.Resources.UI_LoginScreen_Relogin_Instruction_Male, myUser);
                                break;
                            case eGender.UNKNOWN:
                                instructions = TextUtils.AdaptString(SelvaZo.Properties.Resources.UI_LoginScreen_Relogin_Instruction_GenderUnknown, myUser);
                                break;
                        }
						facebookSession.UserId = accountID;
                    }
					// && binds tighter than ||. A new account with 0 stored gives false, a relogin
					// with 1 account gives false, and a relogin with 2 accounts gives true.
					bool isCancel = numOfAccounts > 0 && !isRelogin || (numOfAccounts>1 && isRelogin);
					// With 2 stored accounts the stat label is "logins3".
					policyManager.SendStats(false, "logins" + (numOfAccounts + 1).ToString());
					facebookSession.Login(loginCaption, instructions, instructions2 , (Activator.CreateInstance(LoginBannerType)as Control), isCancel);

					LogLastException();
					
                    // If the first dialog ended in no known state, it is shown again without the
                    // publish_stream permission.
                    if (!isLogin && !isLoginCancelled && !isMultipleLogin && !relogRequired && !abortThread)
                    {
                        facebookSession.RequiredPermissions.Remove(ExtendedPermissions.publish_stream);

						facebookSession.Login(loginCaption, instructions, instructions2, (Activator.CreateInstance(LoginBannerType)as Control), isCancel);

						LogLastException();
					}

					// Repeats the dialog while the wrong user keeps signing in, after
					// InvalidReloginAction when the caller passed one.
					while (!isLoginCancelled && relogRequired)
                    {
						if (InvalidReloginAction != null)
							InvalidReloginAction();

						facebookSession.Login(loginCaption, instructions, instructions2, (Activator.CreateInstance(LoginBannerType)as Control), isCancel);

						LogLastException();
					}

					// Counted only when the dialog path ends logged in.
					if(isLogin)
						policyManager.SendStats(false, "new-logins" + (numOfAccounts + 1).ToString());
				}
				else
                {
                    // The stored token is accepted without contacting Facebook. If it is no longer
                    // valid, getDataFromFacebook fails and getData clears isLogin again.
                    isLogin = true;
                }
                facebookSession.LoginCompleted -= OnLoginCompleted;
                return (!isLoginCancelled && !abortThread && isLogin && !isMultipleLogin && !relogRequired);
            }
            catch (Exception e)
            {
                if (facebookSession != null)
                    facebookSession.LoginCompleted -= OnLoginCompleted;
                Tracer.Debug(e);
                return false;
            }
        }

        /// <summary>
        /// Does something only while logged in; it clears the login flags and marks the session
        /// expired.
        /// </summary>
        private bool Logout()
        {
            try
            {
                if (isLogin)
                {
                    facebookSession.Logout();
                    facebookSession.SessionExpires = true;
                    isLogin = false;
                    isMultipleLogin = false;
                    relogRequired = false;
                }
                return true;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                return false;
            }
        }

        /// <summary>
        /// Raised by the session when a dialog ends. isLogin is cleared first, so a cancel or an
        /// error with a non-empty message leaves it false. An error whose message is empty still
        /// takes the success path.
        /// </summary>
        private void OnLoginCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e == null)
                return;

            isLogin = false;

            isLoginCancelled = e.Cancelled;

            if (isLoginCancelled)
                return;

            if (e.Error != null && e.Error.Message != string.Empty)
                return;

            isLogin = true;

            relogRequired = false;
            // A different user signed in for a known account; Login's loop shows the dialog again
            // while relogRequired stays set.
            if (accountID > 0 && accountID != facebookSession.UserId)
            {
                relogRequired = true;
                isLogin = false;
                return;
            }

            // A new account (id 0) takes its id from the signed-in session.
            accountID = facebookSession.UserId;

            if (accountID > 0)
            {
                // If another object already holds this id for a protected account that is not in
                // the age-confirmation state, this sign-in is marked as a duplicate and not
                // registered. Otherwise this object replaces any entry for the id.
                if (mFbThreads.ContainsKey(accountID) && mFbThreads[accountID] != this &&
                    repository.IsProtectedAccount(accountID) &&
                    repository.GetFirstTimeState(accountID) != FirstTimeHandler.eFirstTimeState.AGE_CONFIRMATION)
                {
                    isMultipleLogin = true;
                    isLogin = false;
                    return;
                }
                mFbThreads[accountID] = this;
            }

            isMultipleLogin = false;
            relogRequired = false;

            // Persists the new token, marks the account authorized and resets the counter through
            // the field, bypassing the setter.
            repository.SetMyUserSession(facebookSession.UserId, facebookSession.AccessToken);
            repository.SetAuthorized(accountID, true, true);
            invalidSessionCounter = 0;
        }
    }
}
