using System.Xml.XPath;

namespace SelvaZo
{
    /// <summary>
    /// Pairs a text with a frequency; the text is stored through xmlValue.
    /// </summary>
    public class ObreZoFreqText : DataObject
    {

        public string text;
        public int freq;
        public ObreZoFreqText(string tagName) : base(tagName)
        {
            text = string.Empty;
            freq = 0;
        }

        protected internal override void updateDataToXml()
        {
            init();
            xmlValue = text;
            setData("freq", freq.ToString());
        }

        protected internal override void updateDataFromXml()
        {
            text = xmlValue;
            // A missing or bad freq reads as 0.
            int.TryParse(getData("freq"), out freq);
            ClearXMLData();
        }
    }
}
