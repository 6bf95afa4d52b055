/*
 * Holds an ordered list of ObreZoTextObject items that is saved and loaded through DataObject.
 * Before a save, updateDataToXml copies the items into the child object list. After a load,
 * updateDataFromXml rebuilds the list from those children. Clone makes a deep copy of the list.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    public class ObreZoTextList : DataObject, ICloneable
    {
        public List<ObreZoTextObject> list;
        public ObreZoTextList(String tagName)
            : base(tagName)
        { 
            list = new List<ObreZoTextObject>();
        }

        public object Clone()
        {
            // Entries whose text is null or empty are skipped, so the clone can hold fewer items
            // than the source.
            ObreZoTextList newList = new ObreZoTextList(_tagName);
            foreach (ObreZoTextObject obj in list)
            {
                if (!String.IsNullOrEmpty(obj.text))
                {
                    newList.list.Add((ObreZoTextObject)obj.Clone());
                }
            }
            return newList;
        }
        
        protected internal override void updateDataToXml()
        {
            init();
            // The child list is emptied first so that repeated saves do not add the same items
            // twice.
            _listObjects.Clear();
            foreach (ObreZoTextObject obj in list)
            {
                _listObjects.Add(obj);
            }
        }

        protected internal override void updateDataFromXml()
        {
            list.Clear();
            foreach (DataObject dataObj in _listObjects)
            {
                // Any child that is not a ObreZoTextObject becomes a null entry in the list.
                ObreZoTextObject txtObj = dataObj as ObreZoTextObject;
                list.Add(txtObj);
            }
            ClearXMLData();
        }
    }
}
