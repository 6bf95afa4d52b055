/*
 * Stores where and when a link was seen and round-trips it through the XML buffer of its ObreZoID
 * base. updateDataToXml lets the base write first and then adds six values. updateDataFromXml
 * reads those values back and only then hands over to the base. ObreZoUrlID is a bare ObreZoID
 * built with the url_id_obj tag.
 */
using System;

namespace SelvaZo
{
    /// <summary>
    /// Records where and when a link was seen: source, original URL, account, message and
    /// repetition count.
    /// </summary>
    public class ObreZoURLContext : ObreZoID
    {
        public DateTime creationTime;
        public string sourceUrl;
        public int repetitions;
        public long accountID;
        public string originalUrl;
        public string msg;
        
        public ObreZoURLContext() : base()
        {
            // Only msg gets a default here; sourceUrl and originalUrl stay null until they are set
            // or loaded.
            msg = String.Empty;
        }

        protected internal override void updateDataToXml()
        {
            base.updateDataToXml();
            
            // ToBinary keeps the DateTimeKind along with the ticks, so FromBinary in
            // updateDataFromXml restores both.
            setData(ObreZoUrl.creationTime, creationTime.ToBinary().ToString());
            setData(ObreZoUrl.sourceUrl, sourceUrl);
            setData(ObreZoUrl.urlRepetitions, repetitions.ToString());
            setData(ObreZoUrl.accountID, accountID.ToString());
            setData(ObreZoUrl.originalUrl, originalUrl);
            setData(ObreZoUrl.msg, msg);
        }

        /// <summary>
        /// Own fields are read before base.updateDataFromXml, which may clear the XML data once it
        /// runs. A missing account ID becomes -1.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            String sTime = getData(ObreZoUrl.creationTime);
            Int64 lTime;
            // If the stored time is missing or not a number, creationTime keeps its current value,
            // which is DateTime.MinValue on a new object.
            if (Int64.TryParse(sTime, out lTime))
            {
                creationTime = DateTime.FromBinary(lTime);
            }
            String sRepetitions = getData(ObreZoUrl.urlRepetitions);
            if (!Int32.TryParse(sRepetitions, out repetitions))
            {
                repetitions = 0;                
            }
            String sAccountID = getData(ObreZoUrl.accountID);
            if (!Int64.TryParse(sAccountID, out accountID))
            {
                accountID = -1;
            }
            sourceUrl = getData(ObreZoUrl.sourceUrl);
            originalUrl = getData(ObreZoUrl.originalUrl);
            msg = getData(ObreZoUrl.msg);
            
            base.updateDataFromXml();
        }
    }

    public class ObreZoUrlID : ObreZoID
    {
        public ObreZoUrlID()
            : base(ObreZoUrl.obreZoURLIDObj)
        {

        }
    }
}
