/*
 * Keeps every link seen in monitored accounts in memory and drives each one through checking and
 * categorizing. appendUrl normalizes and registers a link, and queues a processing task the first
 * time the link is seen. ProcessUrlAsynch runs that task: processUrl expands known shortener
 * links, asks the spy-site checker and the category lookup, and UpdateUrlResults writes the
 * outcome back and passes a copy to the Inspector. processUrls re-queues entries whose checks are
 * due, and deleteOldUrls and RemoveUrlsOfAccount prune the store. The counter that hands out ids
 * is static, so every instance of the class shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Threading;
using Facebook;
using System.IO;
using System.Xml;

namespace SelvaZo
{
    /// <summary>
    /// Shared store of every link seen in monitored accounts. The same ObreZoUrl objects are
    /// indexed by normalized url text in MainDictionary and by id in MainIDDictionary. Every read
    /// or write of either dictionary, and of numberOfUrls, is meant to happen under dictionaryLock.
    /// </summary>
    public class UrlRepository
    {
        // data structures
        internal Dictionary<string, ObreZoUrl> MainDictionary;
        /// <summary>
        /// Holds the same objects as MainDictionary, keyed by id; entries are added and removed
        /// together with their url entries.
        /// </summary>
        private Dictionary<long, ObreZoUrl> MainIDDictionary;
     

        // shared object
        private DataRepository repository;
        /// <summary>
        /// A ReaderWriterLock must be released as often as it was acquired on the same thread, so
        /// every method below pairs each acquire with a release on each exit path it handles.
        /// </summary>
        private System.Threading.ReaderWriterLock dictionaryLock;
       

        // ID mechanism
        static long numberOfUrls = 0;

        // Deletion mechanism
        public TimeSpan intervalTimeForNextScan;
        /// <summary>
        /// Compared with the time since firstTime in deleteOldUrls; appendUrl resets firstTime on
        /// each new sighting, so the age counts from the last time the link was seen.
        /// </summary>
        public TimeSpan intervalTimeOldUrl;

        /// <summary>
        /// Asked by processUrl whether a link is malicious, and whether that check itself
        /// succeeded.
        /// </summary>
        SpySiteManager spySiteManager;
        /// <summary>
        /// Counts category lookups that failed since the last one that succeeded; UpdateUrlResults
        /// sets it back to 0 on a success.
        /// </summary>
        int errUrlRows = 0;

        /// <summary>
        /// The DataRepository is kept for the account list and the shortener prefix list; the maps
        /// start empty and are filled by insert, appendUrl or AppendSampleUrl.
        /// </summary>
        public UrlRepository(DataRepository dataRepository)
        {
            repository = dataRepository;

            dictionaryLock = new ReaderWriterLock();
            MainDictionary = new Dictionary<string, ObreZoUrl>();
            MainIDDictionary = new Dictionary<long, ObreZoUrl>();
          

            // scan frequency once a day
            intervalTimeForNextScan = new TimeSpan(1, 0, 0, 0);

            // delete urls older than 30 days
            intervalTimeOldUrl = new TimeSpan(30, 0, 0, 0);

            // The value 100 is passed to SpySiteManager unchanged.
            spySiteManager = new SpySiteManager(100);
            errUrlRows = 0;
            
        }


        /// <summary>
        /// Empties the store under the writer lock.
        /// </summary>
        internal void removeAll()
        {
            dictionaryLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                MainDictionary.Clear();
                MainIDDictionary.Clear();
                

                // Ids restart at 0 afterwards; a later insert raises the counter again above any
                // id it loads.
                UrlRepository.numberOfUrls = 0;
               

            }

            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
            dictionaryLock.ReleaseWriterLock();


        }

        /// <summary>
        /// Adds an entry that already carries its url and id, keeping both as given; the url is not
        /// normalized here.
        /// </summary>
        internal void insert(ObreZoUrl url)
        {
            try
            {
                // Only checks that the text parses as an absolute Uri; a link that fails is
                // dropped without being logged.
                Uri checkValidUri = new Uri(url.url);
            }
            catch (UriFormatException e)
            {
                return;
            }


            dictionaryLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // A url or id that is already present keeps its existing entry, so a duplicate can
                // land in one map and not in the other.
                if (!MainDictionary.ContainsKey(url.url))
                {
                    MainDictionary.Add(url.url, url);
                }

                if (!MainIDDictionary.ContainsKey(url.id))
                {
                    MainIDDictionary.Add(url.id, url);
                }

                // Keeps the shared counter above every loaded id so appendUrl never reuses one;
                // for example, inserting id 41 while the counter is 10 sets it to 42.
                if (url.id >= numberOfUrls)
                {
                    numberOfUrls = url.id + 1;
                }


            }

            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            dictionaryLock.ReleaseWriterLock();
        }



        /// <summary>
        /// Reports the stored malicious flag; an empty url, a url that is not in the store or a url
        /// that normalizes to an empty string all give false.
        /// </summary>
        public bool isMalicousUrl(string url)
        {
            bool ret = false;

            if (string.IsNullOrEmpty(url) == true) { return false; }

            try
            {
                dictionaryLock.AcquireReaderLock(Timeout.Infinite);

                // Stored keys are normalized text, so the query must be normalized the same way to
                // match.
                url = normalizeUrl(url);
                ObreZoUrl urlContainer = null;

                MainDictionary.TryGetValue(url, out urlContainer);

                if (urlContainer != null)
                {
                    ret = urlContainer.isMalicious;
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            dictionaryLock.ReleaseReaderLock();

            return ret;
        }

        // if categories is null - there are no cats yet
        public void getCategories(string url, int urlID, out List<string> categoryList)
        {
            // The urlID argument plays no part in the lookup; only the normalized url text is
            // used.
            categoryList = null;
            if (string.IsNullOrEmpty(url) == true) { return; }

            dictionaryLock.AcquireReaderLock(Timeout.Infinite);

            try
            {
                url = normalizeUrl(url);
                ObreZoUrl urlContainer = null;
                MainDictionary.TryGetValue(url, out urlContainer);
                if (urlContainer != null)
                {
                    if ((urlContainer.categories != null) && (urlContainer.categories.Count > 0))
                    {
                        // A new list of category names is built, so the caller can use it after
                        // the reader lock is released.
                        categoryList = new List<string>();

                        foreach (string cat in urlContainer.categories.Keys)
                        {
                            categoryList.Add(cat);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            dictionaryLock.ReleaseReaderLock();
        }


     

        /// <summary>
        /// Replaces the stored categories with the given names; the caller already holds the writer
        /// lock.
        /// </summary>
        private void updateUrlResults(ObreZoUrl urlContainer, List<string> categories)
        {
            // A null list means no categories were delivered, so the existing ones stay as they
            // are.
            if (categories == null) { return; }

            try
            {
                // Old categories are cleared first; a name that appears twice in the input ends up
                // as a single entry.
                urlContainer.categories.Clear();
                foreach (string strCat in categories)
                {
                    if (!urlContainer.categories.ContainsKey(strCat))
                    {
                        ObreZoCategory newCat = new ObreZoCategory();
                        newCat.category = strCat;
                        urlContainer.categories.Add(strCat, newCat);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
        }

        /// <summary>
        /// Turns a link into the key form used by both maps, returning an empty string when the
        /// text cannot be made into a valid Uri.
        /// </summary>
        static public string normalizeUrl(string url)
        {
            try
            {
                // Decodes percent escapes, then replaces every occurrence of the STRING_CHAR_HTTPS
                // text with the STRING_Null text; any exception in these two steps is ignored and
                // the text goes on unchanged.
                url = HttpUtility.UrlDecode(url);
                url = url.Replace(StringEnum.GetStringValue(EN_STRINGS.STRING_CHAR_HTTPS), StringEnum.GetStringValue(EN_STRINGS.STRING_Null));
            }
            catch (Exception e) { }

         
          
            // add http if global case
            if ((!url.StartsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_CHAR_HTTP))) &&
                    (!url.StartsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_CHAR_WWW))) &&
                    (!url.StartsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_CHAR_WWW2))))
            {
                // The STRING_CHAR_HTTP text is put in front unless the link already starts with it
                // or with either of the two WWW texts.
                url = StringEnum.GetStringValue(EN_STRINGS.STRING_CHAR_HTTP) + url;
            }

            //  remove trailing slash
            if (url[url.Length - 1] == '/')
            {
                // Only one trailing '/' is removed.
                url = url.Substring(0, url.Length - 1);
            }


            // remove last slash if there isn't a document in the last location

            if ((url.EndsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_SLASH)) == true) ||
                (url.EndsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_BACK_SLASH)) == true))
            {
                // The last character is dropped only when the text ends with a slash or backslash
                // and no '/' is found at index 7 or later.
                int lastSlash = url.LastIndexOf('/');
                if ((lastSlash == -1) || (lastSlash < 7))
                {
                    url = url.Substring(0, url.Length - 1);
                }
            }



            // parse query string, may cause error
            // do mostly for google translate
            Uri tempUri;
            try
            {
                tempUri = new Uri(url);
                if (tempUri.Query.Length > 0)
                {
                    url = url.Replace(tempUri.Query, string.Empty);
                }
            }

            catch (UriFormatException ex)
            {
                // one of the links ended with "..!
                if (ex.Message == StringEnum.GetStringValue(EN_STRINGS.STRING_INVALID_URL))
                {
                    // When the parse error message equals the STRING_INVALID_URL text, trailing
                    // '.', '"' and '!' are trimmed and the text is parsed again.
                    url = url.TrimEnd('.', '"', '!');
                    try
                    {
                        tempUri = new Uri(url);
                    }
                    catch (UriFormatException err)
                    {
                        // An empty result tells appendUrl to skip the link altogether.
                        return string.Empty;
                    }
                }
                else { return string.Empty; }
            }


            // url will be empty if we cannot handle it
            return url;
        }


        /// <summary>
        /// Expands a link from a known shortener by asking its server where it leads, replacing url
        /// when the answer points to a different host.
        /// </summary>
        bool resolveUrl(ref string url)
        {

            // no dns resolve necesserry if url not http
            if (!url.StartsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_CHAR_HTTP)))
            {
                return false;
            }

            // The search starts at index 8, past the scheme's own slashes, so beforeSlash becomes
            // the scheme and host with one trailing '/'.
            int indexOfThirdSlash = url.IndexOf('/', 8);
            if (indexOfThirdSlash == -1)
            {
                return false;
            }

            // Only links whose prefix is listed in repository.URLShortenerCollection are
            // requested; every other link returns false without any network traffic.
            string beforeSlash = url.Substring(0, indexOfThirdSlash + 1);
            if (repository.URLShortenerCollection.Contains(beforeSlash) == false)
            {
                return false;
            }

          

            try
            {

                // HttpWebRequest have the Method property
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

                // The timeout is given in milliseconds, so a request may take up to 20 seconds.
                req.Timeout = 20000;
                
                // set method as head
                req.Method = (StringEnum.GetStringValue(EN_STRINGS.STRING_HTTP_HEAD));

                // associate credentials with the proxy only, never with the shortener or the hosts
                // it redirects to
                req.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;

                // The original host is kept so a redirect can be told apart from a reply served by
                // the same host.
                Uri oldUri = new Uri(url);
                WebResponse response = null;
                try
                {
                    response = req.GetResponse();
                }
                catch (WebException wex)
                {
                    if (wex.Response != null)
                    {
                        if (wex.Response.GetType() == typeof(HttpWebResponse))
                        {
                            HttpWebResponse headResponse = wex.Response as HttpWebResponse;
                            // A 405 Method Not Allowed reply makes the request go out again with
                            // the STRING_HTTP_GET method; any other error reply leaves response
                            // null.
                            if (headResponse.StatusCode == HttpStatusCode.MethodNotAllowed)
                            {
                                req.Method = (StringEnum.GetStringValue(EN_STRINGS.STRING_HTTP_GET));
                                req.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                                response = req.GetResponse();
                            }

                        }
                    }
                }
                if (response != null)
                {
                    if (response.ResponseUri != null)
                    {
                        // url changes only when the final host differs, so a redirect within the
                        // same host leaves the link as it was.
                        if (response.ResponseUri.Host != oldUri.Host)
                        {
                            url = response.ResponseUri.AbsoluteUri;
                        }
                    }

                    //close the response object
                    response.Close();
                }
              
            }
            catch (Exception)
            {               
                // Any failure, including one from the retry, reports false, and url keeps whatever
                // value it had.
                return false;
            }

            // True means a request got through, even if url was not changed.
            return true;
        }

     
        /// <summary>
        /// Writes the results of processUrl back to the stored entry, moving it under newUrl when
        /// the link was expanded; returns false when neither url nor newUrl is known.
        /// </summary>
        public bool UpdateUrlResults(string url, ProcessUrlResults urlResults)
        {
            try
            {
                dictionaryLock.AcquireWriterLock(Timeout.Infinite);

                ObreZoUrl urlContainer = null;
                ObreZoUrl urlContainerNew = null;

                
                // if shorten url didn't change but we don't have it
                if (MainDictionary.ContainsKey(url))
                {
                    // This is the entry found under the key the task was queued with.
                    urlContainer = MainDictionary[url];
                    
                    // if the url is new, update - e.g. shorten url
                    if (!string.IsNullOrEmpty(urlResults.newUrl))
                    {
                        urlContainer.url = urlResults.newUrl;

                        // When newUrl is already a key, the entry under the old key is dropped
                        // from both maps. From then on, the results are written to the
                        // existing entry.
                        MainDictionary.Remove(url);
                        // the new url is already in dictionary
                        if (MainDictionary.ContainsKey(urlResults.newUrl))
                        {
                            // The entry under the old key is left out of both maps, and its url
                            // field already holds newUrl.
                            MainIDDictionary.Remove(urlContainer.id);
                            urlContainer = MainDictionary[urlResults.newUrl];
                        }
                        else
                        {
                            MainDictionary[urlResults.newUrl] = urlContainer;
                        }
                    }
                }
                else if ((!string.IsNullOrEmpty(urlResults.newUrl)) && (MainDictionary.ContainsKey(urlResults.newUrl)))
                {
                    // shorten url with different key, existing url is found
                    urlContainer = MainDictionary[urlResults.newUrl];
                }
                else
                {
                    // Nothing is stored for this link, so the lock is released on this path before
                    // returning.
                    dictionaryLock.ReleaseWriterLock();
                    return false;
                }
                
                
                // After a successful lookup the next scan is one interval after the later of now
                // and the planned time: a planned time of yesterday gives now plus one day, and a
                // planned time three days ahead gives four days ahead.
                if (urlResults.catSuccess)
                {
                    errUrlRows = 0;
                    if (urlContainer.nextProcessTime < DateTime.UtcNow)
                    {
                        urlContainer.nextProcessTime = DateTime.UtcNow;
                    }

                    urlContainer.nextProcessTime = urlContainer.nextProcessTime.Add(intervalTimeForNextScan);

                    // update categories
                    updateUrlResults(urlContainer, urlResults.cats);
                }
                else
                {
                    // A failed lookup is retried about an hour later.
                    urlContainer.nextProcessTime = DateTime.UtcNow.AddHours(1);
                    errUrlRows++;

                }

                if (urlResults.spysiteSuccess)
                {

                    urlContainer.isMalicious = urlResults.isMalicious;
                    // A failed site check keeps the previous malicious flag and siteCheckLastTime,
                    // and only marks the failure.
                    urlContainer.isLastSiteCheckFailed = false;
                    urlContainer.siteCheckLastTime = DateTime.UtcNow;
                }
                else
                {
                    urlContainer.isLastSiteCheckFailed = true;
                }
                
                // A clone is taken while the lock is still held, so the Inspector works on a copy
                // that later writes to the store cannot change.
                urlContainerNew = (ObreZoUrl)urlContainer.Clone();

                dictionaryLock.ReleaseWriterLock();

                // Inspection runs after the writer lock is released, so other threads can use the
                // store while the Inspector works.
                Inspector.inspectUrl(urlContainerNew);



                return true;
            }

            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            dictionaryLock.ReleaseWriterLock();
            return false;
        }


         /// <summary>
         /// Adds a sample link that is never scheduled: nextProcessTime is set to MaxValue, which
         /// processUrls skips and which deleteOldUrls spares while the sample account is present.
         /// </summary>
         public void AppendSampleUrl(ObreZoUrl urlContainer){
            // insert or update existing url

            try
            {
                // Waits at most one millisecond for the lock; on timeout the exception is logged,
                // the lock is not held, and the link is not added.
                dictionaryLock.AcquireWriterLock(1);

                urlContainer.nextProcessTime = DateTime.MaxValue;
                urlContainer.id = UrlRepository.numberOfUrls;
                UrlRepository.numberOfUrls++;
                
                // Add throws on a url that is already stored; the id has been used up by then, and
                // the catch block releases the lock.
                MainDictionary.Add(urlContainer.url, urlContainer);
                MainIDDictionary.Add(urlContainer.id, urlContainer);

                

                dictionaryLock.ReleaseWriterLock();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);

                if (dictionaryLock.IsWriterLockHeld)
                {
                    dictionaryLock.ReleaseWriterLock();
                }
            }

        }


        // for external urls e.g. suspicious and chat
        public void appendUrl(long accountID, string inputUrl, eObjectType eType, long objID, out long urlID)
        {
            appendUrl(accountID, inputUrl, eType, objID, DateTime.UtcNow, string.Empty, string.Empty, out urlID);
            
        }

        /// <summary>
        /// Registers a sighting of a link in an account and returns its id in urlID, or -1 when the
        /// link cannot be normalized.
        /// </summary>
        public void appendUrl(long accountID, string inputUrl, eObjectType eType, long objID,
                              DateTime creationTime, string sourceUrl, string msg, out long urlID)
        {
            urlID = -1;
            inputUrl = normalizeUrl(inputUrl);
            if (string.IsNullOrEmpty(inputUrl)) { return; }
            

            // insert or update existing url

            dictionaryLock.AcquireWriterLock(Timeout.Infinite);
            bool bUrlKnown = false;
            ObreZoUrl myUrl = null;

            ObreZoUrl myUrlLog = new ObreZoUrl();

            bool bIsNewUrl = false;
            try
            {
                // An unknown link gets a new entry with the next id from the shared counter.
                if (!MainDictionary.ContainsKey(inputUrl))
                {
                    // new url
                    bIsNewUrl = true;
                    myUrl = new ObreZoUrl();
              
                    myUrl.id = UrlRepository.numberOfUrls;
                    
                    UrlRepository.numberOfUrls++;
                    myUrl.url = inputUrl;
                    myUrl.firstTime = DateTime.UtcNow;
                        
                    // MinValue puts the new entry's next scan in the past.
                    myUrl.nextProcessTime = DateTime.MinValue;

                    MainDictionary.Add(inputUrl, myUrl);
                    if (!MainIDDictionary.ContainsKey(myUrl.id))
                    {
                        MainIDDictionary.Add(myUrl.id, myUrl);
                    }
                    
                   
                }
                //url already exists, update lastmodified, CATS ARE EXPIRED
                else
                {
                    myUrl = MainDictionary[inputUrl];

                    // Each sighting resets firstTime, which moves back the age that deleteOldUrls
                    // checks.
                    myUrl.firstTime = DateTime.UtcNow;

                    // A link that is already flagged or categorized is copied into myUrlLog so it
                    // can be inspected at once instead of being queued.
                    if ((myUrl.isMalicious) ||
                        ((myUrl.categories != null) && (myUrl.categories.Count > 0)))
                    {
                        bUrlKnown = true;
                        myUrlLog.url = myUrl.url;
                        // The categories are copied into a new dictionary, so the copy stays the
                        // same while the stored entry changes.
                        myUrlLog.categories = new Dictionary<string, ObreZoCategory>(myUrl.categories);
                        myUrlLog.isMalicious = myUrl.isMalicious;
                    }
                    
                }


                // A context records who posted the link and where; it starts at one repetition.
                ObreZoURLContext urlContextUser = new ObreZoURLContext();

                urlContextUser.id = objID;

                urlContextUser.creationTime = creationTime;
                urlContextUser.sourceUrl = sourceUrl;
                urlContextUser.repetitions = 1;
                urlContextUser.accountID = accountID;
                urlContextUser.originalUrl = inputUrl;
                urlContextUser.msg = msg;

                 // update fzuser, or user dictionary
                switch (eType)
                {
                    // Only user sightings are stored in dictUIDs, keyed by the object id.
                    case eObjectType.USER:
                        urlContextUser.idType = StringEnum.GetStringValue(EN_STRINGS.STRING_UID);

                        // fresh user
                        myUrlLog.dictUIDs.Add(objID, urlContextUser);
                        // The url's repetitions grows on every user sighting, while each context
                        // counts its own user's sightings.
                        if (!myUrl.dictUIDs.ContainsKey(objID))
                        {
                            myUrl.dictUIDs.Add(objID, urlContextUser);
                            myUrl.repetitions++;
                        }
                        // repeat user visit
                        else
                        {
                            
                            myUrl.dictUIDs[objID].repetitions++;
                            myUrl.repetitions++;
                        
                        }

                        break;

                    // Group, app and thread sightings only set the context's idType; nothing is
                    // stored in the entry for them.
                    case eObjectType.GROUP:
                        urlContextUser.idType = StringEnum.GetStringValue(EN_STRINGS.STRING_GID);

                        break;

                    case eObjectType.APP:
                        urlContextUser.idType = StringEnum.GetStringValue(EN_STRINGS.STRING_PAGEID);

                        break;

                    case eObjectType.THREAD:
                     
                        break;
                
                }
                // urlID stays -1 if an exception is raised before this point.
                urlID = myUrl.id;
            }

            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            // myUrlLog is always set here; only bUrlKnown decides whether the copy is inspected.
            if (myUrlLog != null)
            {
                if (bUrlKnown == true)
                {
                    dictionaryLock.ReleaseWriterLock();
                    Inspector.inspectUrl(myUrlLog);
                    return;
                }
            }

            dictionaryLock.ReleaseWriterLock();

            // Only the first sighting queues processing, after the lock is released; known links
            // are refreshed by processUrls when their checks are due.
            if (bIsNewUrl == true)
            {
                FacebookThread.taskQueue.EnqueueTask(new ObreZoProcessUrl(accountID, inputUrl));

            }
        }

     
        /// <summary>
        /// Removes entries first seen, or last seen again, more than intervalTimeOldUrl ago.
        /// </summary>
        public void deleteOldUrls()
        {
           
            // delete urls that are too old (deletion time equals a month)
            var accounts = repository.GetAccountsID();

            // When the sample account is present, sample links marked with a nextProcessTime of
            // MaxValue are kept whatever their age.
            bool isTestUser = accounts.Contains(ObreZoUser.SAMPLE_ACCOUNT_UID);

            dictionaryLock.AcquireWriterLock(Timeout.Infinite);
          
            try
            {
                List<ObreZoUrl> urlsToDelete = new List<ObreZoUrl>();

                foreach (ObreZoUrl urlContainer in MainDictionary.Values)
                {
                    if(isTestUser && urlContainer.nextProcessTime == DateTime.MaxValue){ continue; }
                    DateTime currentTime = DateTime.UtcNow;
                    TimeSpan timeSpanSinceFirstTime = currentTime.Subtract(urlContainer.firstTime);

                    // With the default 30-day interval, an entry last seen 31 days ago is removed,
                    // and one seen 29 days ago stays.
                    if (timeSpanSinceFirstTime.TotalSeconds > intervalTimeOldUrl.TotalSeconds)
                    {
                        urlsToDelete.Add(urlContainer);
                    }

                }
                // Removal happens in a second loop, because changing a Dictionary while its Values
                // are being enumerated throws InvalidOperationException.
                foreach (ObreZoUrl urlContainerToDelete in urlsToDelete)
                {
                    MainDictionary.Remove(urlContainerToDelete.url);
                    MainIDDictionary.Remove(urlContainerToDelete.id);
                }

                
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            dictionaryLock.ReleaseWriterLock();
            
        }

        // called on policy change, category blocking etc.
        public void inspectURLsDueToPolicyChange()
        {
            // The stored objects themselves, not copies, are passed to the Inspector while the
            // reader lock is held.
            dictionaryLock.AcquireReaderLock(Timeout.Infinite);

            foreach (ObreZoUrl urlContainer in MainDictionary.Values)
            {
                Inspector.inspectUrl(urlContainer);
            }
            dictionaryLock.ReleaseReaderLock();
        }


        /*Call from external*/
        public bool processExternalUrl(ObreZoUrl urlContainer)
        {
            // In any of these license modes the link is not checked and false is returned.
            switch (LicenseHelper.LicenseMode)
            {
                case SylaRix.PRODUCT_RUNNING_MODE.RM_SUBSCRIPTION_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_BETA_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_PIRATED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_INVALID:
                    return false;
            }
            ProcessUrlResults urlResults;
            // The results are not written back to the store on this path.
            return processUrl(urlContainer.url, out urlResults);
        }

        /// <summary>
        /// Collects the expanded url, the spy-site verdict and the categories for one link; returns
        /// false when the category lookup fails or an exception is raised.
        /// </summary>
        private bool processUrl(string url, out ProcessUrlResults urlResults)
        {
            urlResults = new ProcessUrlResults();
            try
            {
                // dns resolve may have been done in post. do here for chat for example

                string urlBeforeDNSResolve = url;
                // newUrl is set only when the link was expanded to a different text.
                bool dnsResolved = resolveUrl(ref url);
                if (dnsResolved && (!url.Equals(urlBeforeDNSResolve)))
                {
                    urlResults.newUrl = url;
                }

                // inspect against spysites
                bool spysiteSuccess;

                // The lookups below use url after expansion.
                spySiteManager.isMalicious(url, out spysiteSuccess);

                bool isUrlMalicious = spySiteManager.isMalicious(url, out spysiteSuccess);

                urlResults.isMalicious = isUrlMalicious;
                urlResults.spysiteSuccess = spysiteSuccess;

                // inspect url categories

                List<string> cats;
                // When the lookup fails, false is returned, but the spy-site fields already set in
                // urlResults are kept.
                bool catSuccess = CategoryInspector.getLatestWot(url, out cats);

                if (!catSuccess)
                {
                    
                    urlResults.catSuccess = false;
                 
                    return false;
                }

                urlResults.catSuccess = true;
                
                urlResults.cats = cats;

                // A category equal to one of the listed texts, or starting with the STRING_Adult
                // text, marks the link malicious even if the spy-site check did not.
                foreach (string strCat in cats)
                {
                    if ((strCat.Equals(StringEnum.GetStringValue(EN_STRINGS.STRING_Malware)) == true) ||
                        (strCat.Equals(StringEnum.GetStringValue(EN_STRINGS.STRING_MalwareDepocsits)) == true) ||
                        (strCat.Equals(StringEnum.GetStringValue(EN_STRINGS.STRING_Trojan)) == true) ||
                        (strCat.Equals(StringEnum.GetStringValue(EN_STRINGS.STRING_Phishing)) == true) ||
                        (strCat.Equals(StringEnum.GetStringValue(EN_STRINGS.STRING_Scam)) == true) ||
                        (strCat.StartsWith(StringEnum.GetStringValue(EN_STRINGS.STRING_Adult)) == true))
                    {
                        urlResults.isMalicious = true;
                        break;
                    }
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
        /// Visits the sorted urls, stopping at the first one with fewer than 8 repetitions.
        /// </summary>
        private void printValuableUrls()
        {
            List<ObreZoUrl> foundUrls = new List<ObreZoUrl>(MainDictionary.Values);
            foundUrls.Sort(new UrlComparer());

            foreach (ObreZoUrl urlContainer in foundUrls)
            {
                if (urlContainer.repetitions < 8)
                { break; }

                if (!urlContainer.isMalicious)
                {
                    bool hasNonAcceptedCategory = false;
                    // A url that is not malicious counts only if one of its categories has a
                    // policy other than ACCEPT or UNINITIALIZED.
                    foreach (ObreZoCategory cat in urlContainer.categories.Values)
                    {
                        if ((cat.ePolicy != ObreZoCategory.eCatPolicy.ACCEPT) &&
                            (cat.ePolicy != ObreZoCategory.eCatPolicy.UNINITIALIZED))
                        {
                            hasNonAcceptedCategory = true;
                            break;
                        }
                    }

                    if (!hasNonAcceptedCategory) { continue; }
                }

                

            }
        }

        // for each user build his url data
        private void printUserToUrlAssociation()
        {
            // Writes one line per user and link to the console, made of the user's name and the
            // context's repetitions joined to the url.
            printValuableUrls();

            Dictionary<long, List<string>> urlPerUser = new Dictionary<long, List<string>>();

            foreach (ObreZoUrl urlContainer in MainDictionary.Values)
            {
                foreach (ObreZoURLContext context in urlContainer.dictUIDs.Values)
                {

                    string contextandUrl = context.repetitions.ToString() + StringEnum.GetStringValue(EN_STRINGS.STRING_PIPE) + urlContainer.url;

                    if (urlPerUser.ContainsKey(context.id))
                    {

                        urlPerUser[context.id].Add(contextandUrl);
                    }

                    else
                    {
                        List<string> listContextandUrl = new List<string>();
                        listContextandUrl.Add(contextandUrl);
                        urlPerUser[context.id] = listContextandUrl;
                    }




                }

            }

            ObreZoUser storedUser;
            foreach (KeyValuePair<long, List<string>> userUrls in urlPerUser)
            {

                // Contexts whose id has no stored user are skipped.
                if (FacebookThread.repository.getUser(userUrls.Key, out storedUser) == true)
                {
                    foreach (string urlLine in userUrls.Value)
                    {
                        System.Console.Out.Write(storedUser.name + StringEnum.GetStringValue(EN_STRINGS.STRING_COLON) + urlLine + StringEnum.GetStringValue(EN_STRINGS.STRING_LINE));
                    }
                }

                System.Console.Out.Flush();
            }

        }


        /*called from external thread. return true if external event should continue. otherwise, abort external event*/

        /**TASK FUNCTIONS**/
        public bool ProcessUrlAsynch(string url)
        {
            // Returning true lets the calling task go on; expired or invalid licenses and a global
            // abort skip the work but still return true.
            switch (LicenseHelper.LicenseMode)
            {
                case SylaRix.PRODUCT_RUNNING_MODE.RM_SUBSCRIPTION_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_BETA_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_PIRATED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_INVALID:
                    return true;
            }

            if (FacebookThread.isAllAborted)
            {
                return true;
            }
            ProcessUrlResults processUrlResults;
            // The results are stored even when processUrl fails, so a failed category lookup still
            // sets the one-hour retry and records the spy-site outcome.
            if (!processUrl(url, out processUrlResults))
            {
                UpdateUrlResults(url, processUrlResults);
                return false;
            }
            UpdateUrlResults(url, processUrlResults);
            return true;
        }

   

       

       

        /// <summary>
        /// Removes the account's contexts from every link, then drops links left with no contexts.
        /// </summary>
        public bool RemoveUrlsOfAccount(long accountID)
        {
            try
            {
                dictionaryLock.AcquireWriterLock(Timeout.Infinite);

                List<ObreZoUrl> urlsToDelete = new List<ObreZoUrl>();
                foreach (ObreZoUrl url in MainDictionary.Values)
                {
                    List<long> keysToDelete = new List<long>();

                    foreach (var context in url.dictUIDs)
                    {
                        if (accountID == context.Value.accountID)
                        {
                            keysToDelete.Add(context.Key);
                        }
                    }
                    foreach (long keyToDelete in keysToDelete)
                    {
                        url.dictUIDs.Remove(keyToDelete);
                    }

                    // A link that never had user contexts, such as one seen only in a group, has
                    // zero contexts and is dropped as well.
                    if (url.dictUIDs.Count == 0)
                    {
                        urlsToDelete.Add(url);
                    }

                }
                foreach (ObreZoUrl urlContainerToDelete in urlsToDelete)
                {
                    MainDictionary.Remove(urlContainerToDelete.url);
                    MainIDDictionary.Remove(urlContainerToDelete.id);
                }

                dictionaryLock.ReleaseWriterLock();
                return true;
            }
            catch (Exception e)
            {
                dictionaryLock.ReleaseWriterLock();
                Tracer.Debug(e);
                return false;
            }


        }


        /// <summary>
        /// Asks each stored link to build its XML node in doc; links whose save fails or gives no
        /// node are left out, and the method still returns true.
        /// </summary>
        public bool saveUrlsToXml(XmlSecureDocument doc, out List<XmlNode> xmlNodes)
        {
            xmlNodes = new List<XmlNode>();

            try
            {
                dictionaryLock.AcquireReaderLock(Timeout.Infinite);
                // adding urls
               
                foreach (ObreZoUrl urlContainer in MainDictionary.Values)
                {
                    XmlNode xmlUrlRoot;
                    if (urlContainer.save(doc, out xmlUrlRoot))
                    {
                        if (xmlUrlRoot != null)
                        {
                            xmlNodes.Add(xmlUrlRoot);
                        }

                    }
                }

                dictionaryLock.ReleaseReaderLock();
                return true;

            }
            catch (Exception e)
            {
                dictionaryLock.ReleaseReaderLock();
                Tracer.Debug(e);
                return false;
            }

          



        }

        /// <summary>
        /// Queues processing for every link whose categories or site check are due.
        /// </summary>
        public int processUrls()
        {
            switch (LicenseHelper.LicenseMode)
            {
                case SylaRix.PRODUCT_RUNNING_MODE.RM_SUBSCRIPTION_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_BETA_EXPIRED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_PIRATED:
                case SylaRix.PRODUCT_RUNNING_MODE.RM_INVALID:
                    return 0;
            }
            // The flag is cleared after reinspection, so a policy change causes one full pass.
            if (FacebookThread.policyManager.shouldReinspectUrls)
            {
                inspectURLsDueToPolicyChange();
                FacebookThread.policyManager.shouldReinspectUrls = false;
            }
            int res = 0;
            DateTime currentDateTime;

            try
            {
                dictionaryLock.AcquireReaderLock(Timeout.Infinite);

                foreach (ObreZoUrl urlContainer in MainDictionary.Values)
                {
                    // Links with a nextProcessTime of MaxValue are skipped, which keeps sample
                    // links from being queued.
                    currentDateTime = DateTime.UtcNow;

                    // required for free user
                    if (urlContainer.nextProcessTime == DateTime.MaxValue) { continue; }

                    if ((urlContainer.shouldCategorize() == true) || (urlContainer.shouldCheckSite() == true))
                    {
                        // Tasks queued here carry account id -1, since they are not tied to one
                        // account.
                        FacebookThread.taskQueue.EnqueueTask(new ObreZoProcessUrl(-1, urlContainer.url));
                        
                    }

                }

                dictionaryLock.ReleaseReaderLock();

            }
            catch (Exception e)
            {
                dictionaryLock.ReleaseReaderLock();
                Tracer.Debug(e);
            }

            
            return res;
        }
     

    }
}
