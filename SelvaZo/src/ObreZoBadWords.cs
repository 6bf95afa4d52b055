using System;
using System.Collections.Generic;
using System.Xml.XPath;
namespace SelvaZo
{
    /// <summary>
    /// Holds the bad-word list as a set, so each word appears once.
    /// </summary>
    public class ObreZoBadWords : DataObject, ICloneable
    {
        public HashSet<string> setWords;
        
        

        public ObreZoBadWords(string tagName)
            : base(tagName)
        {
            this.setWords = new HashSet<string>();
        }

        public object Clone()
        {
            ObreZoBadWords clonedList = new ObreZoBadWords(this._tagName);
            
            foreach (string word in this.setWords)
            {
                clonedList.setWords.Add(string.Copy(word));
            }

            return clonedList;
        }

        protected internal override void updateDataToXml()
        {
           // The XML child list is rebuilt from the set on every save.
           this.init();

           foreach (string word in this.setWords)
           {
               // Simple texts reload into the child list (text objects of one tag name would
               // reload as one keyed child, keeping a single word).
               ObreZoSimpleText tobj = new ObreZoSimpleText("word");
               tobj.text = word;
               base._listObjects.Add(tobj);
           }
        }

        protected internal override void updateDataFromXml()
        {
            this.setWords.Clear();

            foreach (DataObject dobj in base._listObjects)
            {
                // Every child is assumed to be a ObreZoSimpleText; any other child type throws.
                ObreZoSimpleText textObject = (ObreZoSimpleText)dobj;
                // Duplicate words in the XML collapse into one entry.
                if (!setWords.Contains(textObject.text))
                {
                    setWords.Add(textObject.text);
                }
                
            }
            
            this.ClearXMLData();
        }
    }
}
