/*
 * Keeps usage statistics: one counter per eStatActions value, and one ObreZoWarningStats record
 * for each alert type except WARNING_NULL. The constructor and updateDataFromXml both build the
 * warning entries per alert type, and callers then change them through UpdateCounter,
 * IncrementImpressionCounter and Increment. GetStatOutput turns everything into a
 * semicolon-separated key=value string and also keeps a 24-hour reporting window. When that window
 * rolls over, it clears the SHOW_UI and impression counts, but only after they have been written
 * into the output. The whole object is saved through the DataObject XML data under the "stats"
 * tag.
 */
namespace SelvaZo
{
    using System;
    using System.Collections.Generic;
    
    public class ObreZoStats : DataObject
    {
        /// <summary>
        /// In GetStatOutput these member names are lower-cased to form output keys, and the same
        /// names, unchanged, are the XML element names used by updateDataToXml and
        /// updateDataFromXml.
        /// </summary>
        public enum eStatActions
        {
            PRINT, SHARE, SHARE_WARNING, EMAIL_WARNING, SHOW_UI
        };

        /// <summary>
        /// Start of the current 24-hour reporting window in UTC; DateTime.MinValue means no window
        /// has started yet.
        /// </summary>
        public DateTime firstStatTodayTime;
        public Dictionary<ObreZoAlertType, ObreZoWarningStats> dictWarningStats;
        public Dictionary<eStatActions, int> dictActionCounters;

        public ObreZoStats()
            : base(ObreZoUrl.obreZoStats)
        {
            firstStatTodayTime = DateTime.MinValue;
            dictWarningStats = new Dictionary<ObreZoAlertType, ObreZoWarningStats>();
            // Each warning stats object gets the enum member name, so every alert type other than
            // WARNING_NULL has an entry that UpdateCounter and IncrementImpressionCounter can
            // find.
            foreach (ObreZoAlertType alertType in Enum.GetValues(typeof(ObreZoAlertType)))
            {
                if (alertType == ObreZoAlertType.WARNING_NULL)
                {
                    continue;
                }
                dictWarningStats.Add(alertType, new ObreZoWarningStats(Enum.GetName(alertType.GetType(), alertType)));
            }
            // Every action starts at zero, so a freshly built object lists all actions in its
            // output even if none were ever counted.
            dictActionCounters = new Dictionary<eStatActions, int>();
            foreach (eStatActions eAction in Enum.GetValues(typeof(eStatActions)))
            {
                dictActionCounters.Add(eAction, 0);
            }
        }

        public string GetStatOutput()
        {
            bool isNewWindow = false;
            TimeSpan sinceWindowStart = DateTime.UtcNow.Subtract(firstStatTodayTime);
            // 86400 seconds is 24 hours; while firstStatTodayTime is MinValue the gap is huge, so
            // the first call always opens a window. Example: a window that started 25 hours ago
            // gives isNewWindow true and restarts at now.
            if (sinceWindowStart.TotalSeconds > 86400)
            {
                isNewWindow = true;
                firstStatTodayTime = DateTime.UtcNow;
            }
            String str = String.Empty;
            // Example output: "print=0;share=2;share_warning=0;email_warning=0;show_ui=1",
            // followed for each alert type by
            // ";name=counter;name_first=first;name_impression=impressions". If the action
            // dictionary is empty after loading, the string begins with ";".
            foreach (KeyValuePair<eStatActions, int> pair in dictActionCounters)
            {
                if (str.Length > 0)
                {
                    str += ";";
                }
                str += pair.Key.ToString().ToLower() + "=" + pair.Value.ToString();
            }
            foreach (ObreZoWarningStats warningStats in dictWarningStats.Values)
            {
                String typeStr = Enum.GetName(typeof(ObreZoAlertType), warningStats.alertType);
                str += ";" + typeStr.ToLower() + "=" + warningStats.counter + ";" +
                    typeStr.ToLower() + "_first=" + warningStats.firstScanCounter + ";" +
                    typeStr.ToLower() + "_impression=" + warningStats.impressionCounter;
            }
            // the day's counters are reset once reported, so the ended window's values are sent
            if (isNewWindow)
            {
                // Only SHOW_UI and the impression counters start over for the new day; every other
                // counter keeps accumulating.
                dictActionCounters[eStatActions.SHOW_UI] = 0;
                foreach (ObreZoWarningStats warningStats in dictWarningStats.Values)
                {
                    warningStats.impressionCounter = 0;
                }
            }
            return str;
        }

        protected internal override void updateDataToXml()
        {
            init();
            // Written as culture-formatted text, which updateDataFromXml reads back with
            // DateTime.TryParse.
            setData(ObreZoUrl.firstStatTodayTime, firstStatTodayTime.ToString());
            foreach (ObreZoWarningStats warningStats in dictWarningStats.Values)
            {
                // Each warning record writes its own fields before it is attached as a child
                // object.
                warningStats.updateDataToXml();
                setData(warningStats);
            }
            foreach (KeyValuePair<eStatActions, int> pair in dictActionCounters)
            {
                setData(Enum.GetName(pair.Key.GetType(), pair.Key), pair.Value.ToString());
            }
        }

        protected internal override void updateDataFromXml()
        {
            // Rebuilds the warning records from scratch, letting getData fill each new record from
            // the stored data.
            dictWarningStats.Clear();
            foreach (ObreZoAlertType alertType in Enum.GetValues(typeof(ObreZoAlertType)))
            {
                if (alertType == ObreZoAlertType.WARNING_NULL)
                {
                    continue;
                }
                ObreZoWarningStats warningStats = new ObreZoWarningStats(Enum.GetName(alertType.GetType(), alertType));
                getData(ref warningStats);
                dictWarningStats.Add(alertType, warningStats);
            }
            dictActionCounters.Clear();
            // An action whose stored value is missing or is not an integer is left out, so
            // Increment later re-creates it starting at 1.
            foreach (eStatActions eAction in Enum.GetValues(typeof(eStatActions)))
            {
                String sCounter = getData(Enum.GetName(eAction.GetType(), eAction));
                Int32 iCounter;
                if (Int32.TryParse(sCounter, out iCounter))
                {
                    dictActionCounters.Add(eAction, iCounter);
                }
            }
            // On a failed parse TryParse sets firstStatTodayTime to DateTime.MinValue, so the next
            // GetStatOutput call opens a new window.
            DateTime.TryParse(getData(ObreZoUrl.firstStatTodayTime), out firstStatTodayTime);
            ClearXMLData();
        }

        /// <summary>
        /// The latest count replaces the old one, while firstScanCounter takes a value only while
        /// it holds -1. Example: calls with 5 and then 8 leave counter 8 and firstScanCounter 5.
        /// </summary>
        public void UpdateCounter(ObreZoAlertType alertType, int counter)
        {
            if (dictWarningStats.ContainsKey(alertType))
            {
                ObreZoWarningStats warning = dictWarningStats[alertType];
                if (warning != null)
                {
                    warning.counter = counter;
                    if (warning.firstScanCounter == -1)
                    {
                        warning.firstScanCounter = counter;
                    }
                }                
            }
        }

        public void IncrementImpressionCounter(ObreZoAlertType alertType)
        {
            if (dictWarningStats.ContainsKey(alertType))
            {
                ObreZoWarningStats warning = dictWarningStats[alertType];
                if (warning != null)
                {
                    ++warning.impressionCounter;
                }
            }
        }

        /// <summary>
        /// An action missing from the dictionary, for example after a failed load, is added with a
        /// count of 1.
        /// </summary>
        public void Increment(eStatActions action)
        {
            if (!dictActionCounters.ContainsKey(action))
            {
                dictActionCounters[action] = 1;
                return;
            }
            ++dictActionCounters[action];
        }

    }
}
