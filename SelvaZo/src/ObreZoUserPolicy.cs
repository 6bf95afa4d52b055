/*
 * Adds free-text parent notes to the entity policy and saves, loads and clones them together with
 * the base policy data.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    public class ObreZoUserPolicy : ObreZoEntityPolicy
    {
        public ObreZoUserPolicy()
            : base("user_policy")
        {
            parentNotes = String.Empty;
        }

        #region ICloneable Members

        public object Clone()
        {
            ObreZoUserPolicy result = new ObreZoUserPolicy();

            // A null or empty note leaves the clone's note at the constructor's empty string;
            // CopyTo then copies the base fields.
            if (!String.IsNullOrEmpty(parentNotes))
                result.parentNotes = String.Copy(parentNotes);

            #region superclass members

            this.CopyTo(result);

            #endregion

            return result;
        }

        #endregion

        public string parentNotes;

        #region superclass members

        protected internal override void updateDataToXml()
        {
            // The base data is written first and the note after it, while loading reads the note
            // before the base class reads its own fields.
            base.updateDataToXml();
            setData("parent_notes", parentNotes.ToString());
        }

        protected internal override void updateDataFromXml()
        {
            parentNotes = getData("parent_notes");
            base.updateDataFromXml();
        }

        #endregion
    }
}
