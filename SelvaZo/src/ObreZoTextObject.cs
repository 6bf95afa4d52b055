/*
 * Holds a piece of text together with a table of flagged words and their counts, plus a flag that
 * exempts the text from checking. evaluateBadWords asks FacebookThread.policyManager.isBadString
 * to examine the text and keeps the returned table only when the text is reported bad. For saving,
 * the text becomes the XML value, each flagged word becomes an ObreZoFreqText child, and the flag
 * is written only when it is true. updateDataFromXml reverses these steps and then clears the XML
 * data.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    public class ObreZoTextObject : ObreZoSimpleText
    {
        public const string EDUCATION = "school";
        public const string JOB = "job";
        public Dictionary<string, int> badWordsDict;
        /// <summary>
        /// When true, evaluateBadWords returns at once and leaves badWordsDict as it is.
        /// </summary>
        private Boolean logicalWord;

        internal ObreZoTextObject(String tagName, Boolean logicalWord) :
            base(tagName)
        {
            text = String.Empty;
            badWordsDict = new Dictionary<String, int>();
            this.logicalWord = logicalWord;
        }

        internal ObreZoTextObject(String tagName)
            : base(tagName)
        {
            text = String.Empty;
            badWordsDict = new Dictionary<String, int>();
            logicalWord = false;
        }

        internal ObreZoTextObject(String tagName, string pText)
            : base(tagName)
        {
            text = pText;
            badWordsDict = new Dictionary<String, int>();
            logicalWord = false;
        }

        internal ObreZoTextObject(String tagName, string pText, Boolean logicalWord)
            : base(tagName)
        {
            text = pText;
            badWordsDict = new Dictionary<String, int>();
            this.logicalWord = logicalWord;
        }

        /// <summary>
        /// The clone gets its own dictionary, so changes to one object's word table do not reach
        /// the other; entries with null keys are not copied.
        /// </summary>
        public override object Clone()
        {
            ObreZoTextObject newObj = new ObreZoTextObject(_tagName);
            if (text != null)
            {
                newObj.text = String.Copy(this.text);
            }
            if (badWordsDict != null)
            {
                foreach (KeyValuePair<string, int> pair in badWordsDict)
                {
                    if (pair.Key != null)
                    {
                        newObj.badWordsDict.Add(String.Copy(pair.Key), pair.Value);
                    }
                }
            }
            newObj.logicalWord = this.logicalWord;
            return newObj;
        }

        internal void evaluateBadWords()
        {
            if (logicalWord)
            {
                return;
            }
            Dictionary<string, int> dict;
            // The table is replaced only when isBadString returns true; otherwise the earlier
            // table stays.
            if (FacebookThread.policyManager.isBadString(text, out dict))
            {
                badWordsDict = dict;
            }
        }

        protected internal override void updateDataToXml()
        {
            this.init();
            base.xmlValue = text;
            // Each flagged word is saved as a separate ObreZoFreqText child holding the word and
            // its count.
            foreach (KeyValuePair<string, int> kvp in badWordsDict)
            {
	            ObreZoFreqText freqText = new ObreZoFreqText(ObreZoUrl.tag_freqText);
	            freqText.text = kvp.Key;
	            freqText.freq = kvp.Value;	
	            _listObjects.Add(freqText);
            }
            // Only a true flag is stored, so loading data without the tag keeps the default false.
            if (logicalWord)
            {
                setData(ObreZoUrl.tag_isLogicalWord, logicalWord.ToString());
            }
        }

        protected internal override void updateDataFromXml()
        {
            text = base.xmlValue;
            badWordsDict.Clear();
            foreach (DataObject dataObj in _listObjects)
            {
                // An exact type check, so subclasses of ObreZoFreqText are ignored. Duplicate
                // words keep their first count.
                if (dataObj.GetType() == typeof(ObreZoFreqText))
                {
                    ObreZoFreqText freqText = dataObj as ObreZoFreqText;
                    string word = freqText.text;
                    // When the same word appears twice, the first count is the one kept.
                    if (!badWordsDict.ContainsKey(word))
                    {
                        badWordsDict.Add(word, freqText.freq);
                    }
                }
            }
            // A missing or empty value leaves logicalWord as it was; any other text that does not
            // parse as a boolean sets it to false.
            string value = getData(ObreZoUrl.tag_isLogicalWord);
            if (value != null && value != string.Empty)
            {
                if (!Boolean.TryParse(value, out logicalWord))
                {
                    logicalWord = false;
                }
            }
            ClearXMLData();
        }
    }
}
