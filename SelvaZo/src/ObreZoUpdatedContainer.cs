/*
 * Holds a timestamp and a list of child data objects for DataObject persistence. The timestamp is
 * stored as a DateTime.ToBinary number under ObreZoUpdatesCache.lastDate, and the children are
 * added to the saved child objects.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    public class ObreZoUpdatedContainer : DataObject
    {
        public DateTime lastDate;
        public List<DataObject> list;

        public ObreZoUpdatedContainer(String tagName) : base(tagName)
        {
            list = new List<DataObject>();
            lastDate = FacebookUtils.getTime(0);
        }

        protected internal override void updateDataToXml()
        {
            init();
            // ToBinary keeps the DateTime kind, and FromBinary restores it in updateDataFromXml.
            setData(ObreZoUpdatesCache.lastDate, lastDate.ToBinary().ToString());
            foreach (DataObject dataObj in list)
            {
                _listObjects.Add(dataObj);
            }
        }

        protected internal override void updateDataFromXml()
        {
            string sDate = getData(ObreZoUpdatesCache.lastDate);
            long lTime;
            // A missing or non-numeric value sets lastDate to DateTime.MinValue.
            if (Int64.TryParse(sDate, out lTime))
            {
                lastDate = DateTime.FromBinary(lTime);
            }
            else
            {
                lastDate = DateTime.MinValue;
            }
            // Loading restores only the date, not list. When list already holds items, the method
            // returns before ClearXMLData, so the loaded XML data stays in place.
            if (list.Count > 0)
            {
                return;
            }
            ClearXMLData();
        }
    }
}
