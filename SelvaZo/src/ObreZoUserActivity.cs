/*
 * Counts how often each kind of social activity was seen for one user and tracks when the latest
 * direct activity happened. Increment adds to one count and, for direct sources, moves
 * LastDirectActivity forward; ActivityRate then sums the counts for one intimacy level.
 * setActivity first offers the event to the repository and records it in a caller-supplied map of
 * user ids only when the repository returns false and the source is not one of the indirect kinds.
 * Counts and timestamp are saved to and rebuilt from the DataObject XML form, and Clone and
 * AddActivity copy or merge them.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    public class ObreZoUserActivity : DataObject, ICloneable
    {
        /// <summary>
        /// Saved to XML by member name, so renaming a member stops saved entries with the old name
        /// from parsing.
        /// </summary>
        public enum eActivitySource
        {
            INBOX_SOURCE,
            INBOX_RECIPIENT,
            OUTBOX_RECIPIENT,
            OUTBOX,
            WALL_DIRECT,
            TAG_PHOTO_DIRECT,
            NOTIFICATION_BOX,
            POST_SOURCE,
            POST_TARGET,          
            POST_COMMENT_SOURCE_DIRECT,
            POST_COMMENT_SOURCE,
            POST_LIKE,
            POST_LIKE_SAMPLE_DIRECT,
            POST_LIKE_SAMPLE,
            FRIEND_REQUEST,
            LIKE_DIRECT,
            POST_LIKE_DIRECT,
            GROUP_CREATOR
        };

        /// <summary>
        /// Chooses which group of sources ActivityRate adds up; the three groups do not overlap.
        /// </summary>
        public enum eIntimacyLevel
        {
            PRIVATE_DIRECT,
            PUBLIC_DIRECT,
            PUBLIC
        };

        public ObreZoUserActivity()
            : base("activity")
        {
            activityCounts = new Dictionary<eActivitySource, int>();
            // MinValue means no direct activity yet; any real time compares as later and replaces
            // it.
            LastDirectActivity = DateTime.MinValue;
        }

        public DateTime LastDirectActivity;

        //key = activity, value = count
        internal Dictionary<eActivitySource, int> activityCounts;

        /// <summary>
        /// A source seen for the first time starts at 1, and each later call adds one. Only the
        /// direct sources below use the time, and only a later time replaces the stored one, so
        /// calls that arrive out of order still keep the maximum.
        /// </summary>
        public void Increment(eActivitySource activitySource, DateTime activityTime)
        {
            if (!activityCounts.ContainsKey(activitySource))
            {
                activityCounts.Add(activitySource, 1);
            }
            else
            {
                activityCounts[activitySource]++;
            }

            switch (activitySource)
            {
                case eActivitySource.INBOX_SOURCE:
                case eActivitySource.OUTBOX:
                case eActivitySource.WALL_DIRECT:
                case eActivitySource.TAG_PHOTO_DIRECT:
                case eActivitySource.POST_COMMENT_SOURCE_DIRECT:
                case eActivitySource.POST_LIKE_SAMPLE_DIRECT:
                case eActivitySource.FRIEND_REQUEST:
                case eActivitySource.LIKE_DIRECT:
                case eActivitySource.POST_LIKE_DIRECT:
                    if (activityTime > LastDirectActivity)
                        LastDirectActivity = activityTime;
                    break;
            }
        }

        /// <summary>
        /// Only entries with a non-zero count add to the total. Counts of INBOX_SOURCE 3,
        /// WALL_DIRECT 2 and POST_LIKE 5 give 3 for PRIVATE_DIRECT, 2 for PUBLIC_DIRECT and 5 for
        /// PUBLIC, because PUBLIC takes only the sources outside both direct groups.
        /// </summary>
        public int ActivityRate(eIntimacyLevel intimacyLevel)
        {
            int result = 0;

            foreach (KeyValuePair<eActivitySource, int> activity in activityCounts)
            {
                if (activity.Value != 0)
                {
                    switch (activity.Key)
                    {
                        case eActivitySource.INBOX_SOURCE:
                        case eActivitySource.OUTBOX:
                        case eActivitySource.FRIEND_REQUEST:
                            //direct messages are inbox/outbox and friend requests
                            if (intimacyLevel == eIntimacyLevel.PRIVATE_DIRECT)
                                result += activity.Value;
                            break;
                        case eActivitySource.WALL_DIRECT:
                        case eActivitySource.TAG_PHOTO_DIRECT:
                        case eActivitySource.POST_COMMENT_SOURCE_DIRECT:
                        case eActivitySource.POST_LIKE_SAMPLE_DIRECT:
                        case eActivitySource.LIKE_DIRECT:
                        case eActivitySource.POST_LIKE_DIRECT:
                            // public direct are wall posts, direct tags ,direct comments, direct likes in comments , likes direct direct posts
                            if (intimacyLevel == eIntimacyLevel.PUBLIC_DIRECT)
                                result += activity.Value;
                            break;

                        default:
                            // any activity
                            if (intimacyLevel == eIntimacyLevel.PUBLIC)
                                result += activity.Value;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the other object's counts key by key, first creating any missing key at zero, so
        /// OUTBOX 2 plus OUTBOX 3 gives 5. The other object's LastDirectActivity is not taken over.
        /// </summary>
        public void AddActivity(ObreZoUserActivity addedActivity)
        {
            foreach (KeyValuePair<eActivitySource, int> activity in addedActivity.activityCounts)
            {
                if (!activityCounts.ContainsKey(activity.Key))
                    activityCounts.Add(activity.Key, 0);
                activityCounts[activity.Key] += activity.Value;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Copies each count into the new object's own dictionary, so later Increment calls on
        /// either object leave the other unchanged.
        /// </summary>
        public object Clone()
        {
            ObreZoUserActivity result = new ObreZoUserActivity();
            foreach (KeyValuePair<eActivitySource, int> act in activityCounts)
            {
                result.activityCounts.Add(act.Key, act.Value);
            }
            result.LastDirectActivity = this.LastDirectActivity;
            return result;
        }

        #endregion

        protected internal override void updateDataToXml()
        {
            init();
            try
            {
                // ToBinary keeps the DateTime Kind, and FromBinary on load restores it.
                setData("lpat", LastDirectActivity.ToBinary().ToString());

                // Each count becomes a child act element holding the source name and its count; an
                // exception is traced and stops the remaining entries from being written.
                foreach (KeyValuePair<eActivitySource, int> currentSource in activityCounts)
                {
                    ObreZoFreqText currentAct = new ObreZoFreqText("act");
                    currentAct.text = Enum.GetName(typeof(eActivitySource), currentSource.Key);
                    currentAct.freq = currentSource.Value;
                    this._listObjects.Add(currentAct);
                }
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }

        protected internal override void updateDataFromXml()
        {
            string lastDirectAsString = this.getData("lpat");
            long lastDirectBinary = 0;
            // A missing or non-numeric value leaves LastDirectActivity as it was.
            if (long.TryParse(lastDirectAsString, out lastDirectBinary))
                LastDirectActivity = DateTime.FromBinary(lastDirectBinary);
            // Cleared first, so a reload replaces the counts rather than adding to them.
            activityCounts.Clear();
            foreach (DataObject currentSource in this._listObjects)
            {
                // Exact type checks, so a subclass of either text type is skipped.
                if (currentSource.GetType() == typeof(ObreZoFreqText))
                {
                    ObreZoFreqText source = currentSource as ObreZoFreqText;
                    if (source != null)
                    {
                        string source_name = source.text;
                        try
                        {
                            // Names are matched case-sensitively; an unknown name is traced and
                            // only that entry is dropped.
                            eActivitySource eSource =
                                (eActivitySource)Enum.Parse(typeof(eActivitySource),
                                source_name, false);
                            // For a repeated name the first count read is kept.
                            if (!activityCounts.ContainsKey(eSource))
                                activityCounts.Add(eSource, source.freq);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Debug(ex);
                        }
                    }
                }
                else if (currentSource.GetType() == typeof(ObreZoSimpleText))
                {
                    ObreZoSimpleText source = currentSource as ObreZoSimpleText;
                    if (source != null)
                    {
                        eActivitySource eSource =
                            (eActivitySource)Enum.Parse(typeof(eActivitySource),
                            source.text, false);
                        if (!activityCounts.ContainsKey(eSource))
                            activityCounts.Add(eSource, 1);
                    }
                }
            }
            ClearXMLData();
        }


        /// <summary>
        /// Returns true only when the event was recorded in usersFound. It returns false when the
        /// repository's setUserActivity returns true, or when the source is one of the seven
        /// indirect kinds checked below; in both cases usersFound is unchanged.
        /// </summary>
        public static bool setActivity(long accountID, long uid, Dictionary<long, ObreZoUserActivity> usersFound, 
            ObreZoUserActivity.eActivitySource activitySource, DateTime activityTime)
        {
            if (FacebookThread.repository.setUserActivity(accountID, uid, activitySource, activityTime))
                return false;

            if (activitySource == ObreZoUserActivity.eActivitySource.POST_COMMENT_SOURCE
                || activitySource == ObreZoUserActivity.eActivitySource.POST_LIKE
                || activitySource == ObreZoUserActivity.eActivitySource.POST_LIKE_SAMPLE
                || activitySource == ObreZoUserActivity.eActivitySource.POST_SOURCE
                || activitySource == ObreZoUserActivity.eActivitySource.POST_TARGET
                || activitySource == ObreZoUserActivity.eActivitySource.INBOX_RECIPIENT
                || activitySource == ObreZoUserActivity.eActivitySource.OUTBOX_RECIPIENT)
            {
                return false;
            }

            ObreZoUserActivity act;
            // An existing entry for uid is incremented in place; otherwise a new one is created,
            // incremented once and added, so a new user starts at a count of 1.
            if (usersFound.ContainsKey(uid))
            {
                act = usersFound[uid];
                act.Increment(activitySource, activityTime);
            }
            else
            {
                act = new ObreZoUserActivity();
                act.Increment(activitySource, activityTime);
                usersFound.Add(uid, act);
            }

            return true;
        }
    }
}
