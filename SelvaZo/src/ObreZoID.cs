/*
 * Stores a long id and an optional type string under a chosen tag, "id" by default, and reads them
 * back; a missing or non-numeric id makes updateDataFromXml throw from long.Parse.
 */
using System.Xml.XPath;

namespace SelvaZo
{
    public class ObreZoID : DataObject
    {
        public long id;
        public string idType;
        public ObreZoID()
            : base("id")
        {
        }

        public ObreZoID(string tagName)
            : base(tagName)
        {
        }

        protected internal override void updateDataToXml()
        {
            this.init();
            this.setData("id",this.id.ToString());
            this.setData("id_type", this.idType);
        }
          
        protected internal override void updateDataFromXml()
        {
            this.id=  long.Parse(this.getData("id"));

            this.idType= this.getData("id_type");
            
            this.ClearXMLData();
        }
    }
}
