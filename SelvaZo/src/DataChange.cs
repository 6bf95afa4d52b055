/*
 * Records one difference found by the compare methods: which object and field changed, the old and
 * new text, when it happened, and whether it was added, deleted or modified. Before saving,
 * updateDataToXml lays these out as attributes plus two text children. After DataObject.load has
 * parsed the element, updateDataFromXml reads them back into the fields.
 */
using System;
using System.Windows.Forms;

namespace SelvaZo
{
    public class DataChange : DataObject
    {
        public enum eChangeAction
        {
            ADDED,
            DELETED,
            MODIFIED
        };

        public string objectName;
        public string field;
        public ObreZoTextObject oldValue;
        public ObreZoTextObject newValue;
        public DateTime changeDate;

        public eChangeAction action;

        /// <summary>
        /// oldValue and newValue are created here so compare can set their text right away. action
        /// keeps its default, ADDED (the enum's first member), until it is set.
        /// </summary>
        public DataChange()
            : base("Change")
        {
            this.oldValue = new ObreZoTextObject("OldValue");
            this.newValue = new ObreZoTextObject("NewValue");
            this.changeDate = DateTime.Now;
        }

        protected internal override void updateDataToXml()
        {
            init();
            setData("Which", this.objectName);
            setData("Field", this.field);
            setData(this.oldValue);
            setData(this.newValue);
            // ToBinary keeps the DateTime's kind along with its ticks, and FromBinary below
            // restores both.
            setData("When", this.changeDate.ToBinary().ToString());
            string action = string.Empty;
            // Any value outside the three cases leaves 'What' empty, and setData then leaves it
            // out of the element.
            switch (this.action)
            {
                case eChangeAction.ADDED:
                    action = "Added";
                    break;
                case eChangeAction.DELETED:
                    action = "Deleted";
                    break;
                case eChangeAction.MODIFIED:
                    action = "Modified";
                    break;
            }
            setData("What", action);

            this.oldValue.updateDataToXml();
            this.newValue.updateDataToXml();
        }

        protected internal override void updateDataFromXml()
        {
            this.objectName = getData("Which");
            this.field = getData("Field");
            // Replaces each field with the child loaded under the same tag name. If no such child
            // was loaded, the object made in the constructor stays.
            this.getData(ref this.oldValue);
            this.getData(ref this.newValue);
            // A missing 'When' comes back as an empty string, so long.Parse throws; load catches
            // this and returns false.
            this.changeDate =DateTime.FromBinary(long.Parse(getData("When")));
            string action = getData("What");
            // An unknown or missing 'What' leaves action unchanged.
            switch (action)
            {
                case "Added":
                    this.action = eChangeAction.ADDED;
                    break;
                case "Deleted":
                    this.action = eChangeAction.DELETED;
                    break;
                case "Modified":
                    this.action = eChangeAction.MODIFIED;
                    break;
            }
            ClearXMLData();
        }
    }
}
