using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace SelvaZo
{
    /// <summary>
    /// A policy entity is either a user or a group because fql friendadd doesnt make any destinction.
    /// When the policy is stand alone (there was no match between the group and the logged in user) the class
    /// holds the values.
    /// When there is a match between on groups id and the logged in user, there are two policy entities.
    /// One is saved in the database and the second entity has the values, to allow the UI to 
    /// update both some values and the database.
    /// </summary>
    public class ObreZoEntityPolicy : DataObject, ICloneable
    {   
        public long entityID;
        public bool shouldBlock;
        public string reason;
        public bool isAutomatic;

        public ObreZoEntityPolicy(string tagName)
            : base(tagName)
        {
            this.entityID = 0;
            this.shouldBlock = false;
            this.reason = string.Empty;
            this.isAutomatic = true;
        }
        
        /// <summary>
        /// CopyTo assumes reason is not null, because string.Copy throws on null.
        /// </summary>
        public void CopyTo(ObreZoEntityPolicy policy)
        {
            policy.entityID = this.entityID;
            policy.shouldBlock = this.shouldBlock;
            policy.reason = string.Copy(this.reason);
            policy.isAutomatic = this.isAutomatic;
        }
        
        public object Clone()
        { 
            // The clone is always a ObreZoUserPolicy, even when this object is a group policy.
            ObreZoUserPolicy clonedObject = new ObreZoUserPolicy();
            this.CopyTo(clonedObject);
            return clonedObject;
        }

        protected internal override void updateDataToXml()
        {
            this.init();
            this.setData("entityID", this.entityID.ToString());
            this.setData("shouldBlock", this.shouldBlock.ToString());
            this.setData("reason", this.reason);
            this.setData("isAutomatic", this.isAutomatic.ToString());
        }

        /// <summary>
        /// Every field must be present and valid. Parse throws on a missing or malformed value,
        /// whereas TryParse is used elsewhere.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            
            this.entityID = long.Parse(this.getData("entityID"));
            this.shouldBlock = bool.Parse(this.getData("shouldBlock"));
            this.reason = this.getData("reason");
            this.isAutomatic = bool.Parse(this.getData("isAutomatic"));
            this.ClearXMLData();
        }
    }
}
