/*
 * Holds a user's affiliations as four text objects (workplace, high school, higher education and
 * network) plus a count of friends under 18. Clone gives the copy its own clone of each text
 * object and copies the count. The XML methods write and read the same five values in a fixed
 * order through the DataObject setData and getData helpers.
 */
using System;

namespace SelvaZo
{
    public class ObreZoUserAffiliation : DataObject, ICloneable
    {
        public ObreZoUserAffiliation()
            : base("user_affiliation")
        {
            // Each text object is created with its own XML tag name, so all four exist before any
            // Clone or save.
            workplace = new ObreZoTextObject("affiliation_workplace");
            highSchool = new ObreZoTextObject("affiliation_high_school");
            higherEducation = new ObreZoTextObject("affiliation_higher_education");
            network = new ObreZoTextObject("affiliation_network");
        }

        #region ICloneable Members

        public object Clone()
        {
            ObreZoUserAffiliation result = new ObreZoUserAffiliation();
            result.workplace = (ObreZoTextObject)this.workplace.Clone();

            result.numberOfTeenyBoppers = this.numberOfTeenyBoppers;

            result.highSchool = (ObreZoTextObject)this.highSchool.Clone();
            result.higherEducation = (ObreZoTextObject)this.higherEducation.Clone();
            result.network = (ObreZoTextObject)this.network.Clone();
            return result;
        }

        #endregion

        internal ObreZoTextObject workplace;
        internal int numberOfTeenyBoppers;
        internal ObreZoTextObject highSchool;
        internal ObreZoTextObject higherEducation;
        internal ObreZoTextObject network;

        protected internal override void updateDataToXml()
        {
            init();
            setData(this.workplace);
            // The count is saved as text under the tag for friends under 18.
            setData("number_of_friends_under_18", this.numberOfTeenyBoppers.ToString());
            setData(this.highSchool);
            setData(this.higherEducation);
            setData(this.network);
        }

        protected internal override void updateDataFromXml()
        {
            getData(ref this.workplace);
            // Int32.Parse throws when the stored count is not a number, and then the fields after
            // it are not read.
            this.numberOfTeenyBoppers = Int32.Parse(getData("number_of_friends_under_18"));
            getData(ref this.highSchool);

            getData(ref this.higherEducation);
            getData(ref this.network);

            ClearXMLData();
        }
    }
}
