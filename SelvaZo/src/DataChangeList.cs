/*
 * Groups DataChange records under one 'ChangeSet' element. The records are copied into the unnamed
 * child list before saving and copied back out of it after loading.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SelvaZo
{
    public class DataChangeList :DataObject
    {
        public List<DataChange> changeList;

        public DataChangeList()
            : base("ChangeSet")
        {
            this.changeList = new List<DataChange>();
        }

        protected internal override void updateDataToXml()
        {
            init();
            this._listObjects.Clear();
            foreach (DataChange item in this.changeList)
            {
                this._listObjects.Add(item);
            }
        }

        protected internal override void updateDataFromXml()
        {
            // Loading adds to changeList without clearing it, so loading twice into the same
            // instance keeps both sets. A child that is not a DataChange makes the cast throw.
            foreach (DataObject item in this._listObjects)
            {
                DataChange change = (DataChange)item;
                this.changeList.Add(change);
            }
            ClearXMLData();
        }
    }
}
