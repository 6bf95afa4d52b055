using System;

namespace SelvaZo
{
    /// <summary>
    /// A plain text value stored as the element text.
    /// </summary>
    public class ObreZoSimpleText : DataObject, ICloneable
    {
        public string text;

        public ObreZoSimpleText(string tagName)
            : base(tagName)
        {
            text = string.Empty;
        }

        public virtual object Clone()
        {
            ObreZoSimpleText newObj = new ObreZoSimpleText(_tagName);
            newObj.text = text;
            return newObj;
        }

        protected internal override void updateDataToXml()
        {
            init();
            xmlValue = text;
        }

        protected internal override void updateDataFromXml()
        {
            text = xmlValue;
            ClearXMLData();
        }
    }
}
