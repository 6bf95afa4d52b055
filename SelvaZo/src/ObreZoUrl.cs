/*
 * Describes a link: its id and url, its categories, one context per user id, a malicious flag, and
 * the times used for scheduling. shouldCategorize and shouldCheckSite use those times to decide
 * when the link is due for processing. updateDataToXml writes the scalar fields as data and adds
 * categories and contexts as child objects, and updateDataFromXml reads them back. The class also
 * holds the tag-name constants that ObreZoStats, ObreZoTextObject and the loaders here use.
 */
namespace SelvaZo
{
    using System;
    using System.Collections.Generic;

    public class ObreZoUrl : DataObject, ICloneable
    {
        public string url;
        public long id;
        public Dictionary<String, ObreZoCategory> categories;
        public bool isMalicious;
        
        /// <summary>
        /// A failed last check shortens the wait in shouldCheckSite from 1440 minutes to 10.
        /// </summary>
        public bool isLastSiteCheckFailed;
        public DateTime nextProcessTime;                // determines, when the next processing should take place
        public DateTime siteCheckLastTime;
        public DateTime firstTime;
        /// <summary>
        /// Keyed by context id; only contexts whose idType is TAG_FZID_USER are loaded into it.
        /// </summary>
        public Dictionary<long, ObreZoURLContext> dictUIDs;
        public int repetitions;

        // Attribute and element names of links, their contexts, users and stats.
        public const string obreZoURLID = "url_id";
        public const string obreZoURLIDObj = "url_id_obj";
        public const string malicious = "malicious";
        public const string lastSiteCheckFailed = "last_site_check_failed";
        public const string urlRepetitions = "repetitions";
        public const string creationTime = "creation_time";
        public const string sourceUrl = "source_url";
        public const string accountID = "account_id";
        public const string originalUrl = "original_url";
        public const string msg = "msg";
        public const string tag_freqText = "freq_text";
        public const string tag_isLogicalWord = "is_logical_word";
        public const string obreZoUserName = "name";
        public const string obreZoUserFirstName = "first_name";
        public const string obreZoUserUID = "uid";
        public const string obreZoUserGender = "Gender";
        public const string obreZoUserProfilePic = "profile_pic";
        public const string obreZoUserIsNew = "is_new";
        public const string obreZoStats = "stats";
        public const string firstStatTodayTime = "first_stat_today_time";
        
        /// <summary>
        /// nextProcessTime and firstTime are left at DateTime.MinValue, so a new link is due for
        /// categorizing at once.
        /// </summary>
        public ObreZoUrl()
            : base(obreZoUrlData)
        {
            categories = new Dictionary<string, ObreZoCategory>();
            dictUIDs = new Dictionary<long, ObreZoURLContext>();
            isMalicious = false;
            isLastSiteCheckFailed = false;
            siteCheckLastTime = DateTime.MinValue;
            repetitions = 0;
        }

        public object Clone()
        {
            ObreZoUrl newObj = new ObreZoUrl();
            // Copies the dictionaries but shares the category and context objects inside them.
            newObj.categories = new Dictionary<string, ObreZoCategory>(categories);
            newObj.dictUIDs = new Dictionary<long, ObreZoURLContext>(dictUIDs);
            newObj.nextProcessTime = nextProcessTime;
            newObj.firstTime = firstTime;
            newObj.url = url;
            newObj.id = id;
            newObj.isMalicious = isMalicious;
            newObj.isLastSiteCheckFailed = isLastSiteCheckFailed;
            newObj.siteCheckLastTime = siteCheckLastTime;
            newObj.repetitions = repetitions;
            return newObj;
        }
        /// <summary>
        /// Categorize when never scheduled or when the scheduled time has passed. A link with no
        /// categories waits for its schedule too, so a failed look-up is retried at its retry time.
        /// </summary>
        public bool shouldCategorize()
        {
            return ((nextProcessTime == DateTime.MinValue) || 
                (System.DateTime.Compare(System.DateTime.UtcNow, nextProcessTime) >= 0));
        }

        public bool shouldCheckSite()
        {
            // True only for a link that is not malicious, whose last check is older than the wait,
            // and that was first seen less than 10 days ago. Example: a failed check 15 minutes
            // ago on a 3-day-old link returns true, but at 11 days old it returns false.
            DateTime now = DateTime.UtcNow;
            int nextTimeOffset = 1440;
            if (isLastSiteCheckFailed)
            {
                nextTimeOffset = 10;
            }
            if (!isMalicious)
            {
                TimeSpan sinceLastCheck = now.Subtract(siteCheckLastTime);
                if (sinceLastCheck.TotalMinutes > nextTimeOffset)
                {
                    // While firstTime is still MinValue the age is huge, so the site is never
                    // checked.
                    if (now.Subtract(firstTime).TotalDays < 10)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected internal override void updateDataToXml()
        {
            init();

            // Times are stored as ToBinary numbers, which updateDataFromXml decodes with
            // FromBinary.
            setData(ObreZoUrl.obreZoURLID, id.ToString());
            setData(DataObject.nextProcessTime, nextProcessTime.ToBinary().ToString());
            setData(DataObject.firstTime, firstTime.ToBinary().ToString());
            setData(DataObject.url, url);
            setData(ObreZoUrl.malicious, isMalicious.ToString());
            setData(ObreZoUrl.lastSiteCheckFailed, isLastSiteCheckFailed.ToString());
            setData(DataObject.siteCheckLastTime, siteCheckLastTime.ToBinary().ToString());
            setData(ObreZoUrl.urlRepetitions, repetitions.ToString());

            // Cleared so that each save lists the current categories and contexts exactly once.
            _listObjects.Clear();
            foreach (ObreZoCategory category in categories.Values)
            {
                _listObjects.Add(category);
            }
            foreach (ObreZoURLContext context in dictUIDs.Values)
            {
                _listObjects.Add(context);
            }
        }

        protected internal override void updateDataFromXml()
        {

            // The id and these two times are parsed with Parse, so a missing or malformed value
            // throws out of this method.
            id = Int64.Parse(getData(ObreZoUrl.obreZoURLID));
            nextProcessTime = DateTime.FromBinary(Int64.Parse(getData(DataObject.nextProcessTime)));
            firstTime = DateTime.FromBinary(Int64.Parse(getData(DataObject.firstTime)));
            url = getData(DataObject.url);

            // A failed parse sets the flag to false or the count to 0.
            Boolean.TryParse(getData(ObreZoUrl.malicious), out isMalicious);
            Boolean.TryParse(getData(ObreZoUrl.lastSiteCheckFailed), out isLastSiteCheckFailed);

            Int32.TryParse(getData(ObreZoUrl.urlRepetitions), out repetitions);

            // A missing or malformed value is only traced here, and siteCheckLastTime keeps its
            // earlier value.
            try
            {
                siteCheckLastTime = DateTime.FromBinary(Int64.Parse(getData(DataObject.siteCheckLastTime)));
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }

            // categories and dictUIDs are not cleared first, so loaded children are merged into
            // any entries already there, with existing keys winning. Children are matched by exact
            // type.
            foreach (DataObject dataObs in _listObjects)
            {
                if (dataObs.GetType() == typeof(ObreZoCategory))
                {
                    ObreZoCategory category = dataObs as ObreZoCategory;
                    if (!this.categories.ContainsKey(category.category))
                    {
                        this.categories.Add(category.category, category);
                    }
                }
                else if (dataObs.GetType() == typeof(ObreZoURLContext))
                {
                    ObreZoURLContext context = dataObs as ObreZoURLContext;
                    if (context.idType == ObreZoStrings.TAG_FZID_USER && !dictUIDs.ContainsKey(context.id))
                    {
                        dictUIDs.Add(context.id, context);
                    }
                }
            }
            ClearXMLData();
        }
    }
}
