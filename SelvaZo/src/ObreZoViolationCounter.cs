/*
 * Counts URL incidents and bad-word incidents. It can reset both to zero, clones them field by
 * field, and saves and loads both numbers as XML text.
 */
using System;

namespace SelvaZo
{
    public class ObreZoViolationCounter : DataObject,ICloneable
    {
        public ObreZoViolationCounter() : base("violation_counter")
        {
            urlIncidents = 0;
            badWordIncidents = 0;
        }

        public int urlIncidents;
        public int badWordIncidents;

        #region ICloneable Members

        public object Clone()
        {
            ObreZoViolationCounter result = new ObreZoViolationCounter();

            result.urlIncidents = this.urlIncidents;
            result.badWordIncidents = this.badWordIncidents;
            return result;
        }

        #endregion

        /// <summary>
        /// Sets both counters back to 0, the same state as a new object.
        /// </summary>
        public void reset()
        {
            urlIncidents = 0;
            badWordIncidents = 0;
        }

        protected internal override void updateDataToXml()
        {
            init();
            setData("num_url_incidents", urlIncidents.ToString());
            setData("num_bad_word_incidents", badWordIncidents.ToString() );
        }

        protected internal override void updateDataFromXml()
        {
            // Int32.Parse throws on an empty or non-numeric count, so a record without these tags
            // fails to load instead of falling back to zero.
            this.urlIncidents = Int32.Parse(getData("num_url_incidents"));
            this.badWordIncidents = Int32.Parse(getData("num_bad_word_incidents"));
            ClearXMLData();
        }
    }
}
