/*
 * Holds a group's ids, type strings, text fields, image urls and a set of url ids, and converts
 * them to and from the base class's XML data. The text fields are ObreZoTextObject children:
 * updateDataToXml has each one write its own data and then attaches it with setData, and
 * updateDataFromXml reads them back with getData(ref). The url ids live in
 * facebookGroupObjectUrlDict, keyed by id, and are written as the child list. Clone leaves out the
 * images, the image urls and the url dictionary, and the image urls are not written to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Drawing;

namespace SelvaZo
{
    public class ObreZoGroup : DataObject, ICloneable
    {
        public long gid;
        
        public ObreZoTextObject name;
        public long creatorUid;
        public string groupType;
        public string groupSubtype;
        public string privacyType;
        /// <summary>
        /// Keyed by url id, so appendUrl ignores an id that is already present.
        /// </summary>
        internal Dictionary<long, ObreZoUrlID> facebookGroupObjectUrlDict;
        public ObreZoTextObject description;
        public ObreZoTextObject recentNews;

        /// <summary>
        /// Starts at DateTime.MinValue and is stored through ToBinary, which also keeps the
        /// DateTimeKind.
        /// </summary>
        public DateTime updateTime;
        public string bigImageUrl;
        public string smallImageUrl;
        public ObreZoTextObject website;

        /// <summary>
        /// Neither image is cloned or written to XML.
        /// </summary>
        public Image bigImage;
        public Image smallImage;

        /// <summary>
        /// Both flags are written as True or False and read back with TryParse, which gives false
        /// for missing or unreadable text.
        /// </summary>
        public bool isNew;
        public bool isDeleted;


        public ObreZoGroup() : base("group")
        {
            this.facebookGroupObjectUrlDict = new Dictionary<long, ObreZoUrlID>();
            this.name = new ObreZoTextObject("name");
            this.description = new ObreZoTextObject("description");
            this.recentNews = new ObreZoTextObject("recent_news");
            this.website = new ObreZoTextObject("website");
            this.updateTime = DateTime.MinValue;
            this.bigImageUrl = string.Empty;
            this.smallImageUrl = string.Empty;

            this.isNew = false;
            this.isDeleted = false;
        }

        /// <summary>
        /// Adds a new ObreZoUrlID only for an unseen id; a second call with the same id changes
        /// nothing.
        /// </summary>
        public void appendUrl(long urlID)
        {
            if (!this.facebookGroupObjectUrlDict.ContainsKey(urlID))
            {
                ObreZoUrlID url = new ObreZoUrlID();
                url.id = urlID;
                this.facebookGroupObjectUrlDict.Add(urlID, url);
            }
        }
        public object Clone()
        {
           ObreZoGroup clonedGroup = new ObreZoGroup();
            clonedGroup.gid = this.gid;
            clonedGroup.name = (ObreZoTextObject)this.name.Clone();
            clonedGroup.recentNews = (ObreZoTextObject)this.recentNews.Clone();
            clonedGroup.website = (ObreZoTextObject)this.website.Clone();
            // Null type strings stay null in the clone, since string.Copy throws on null.
            if (this.privacyType != null)
            {
                clonedGroup.privacyType = string.Copy(this.privacyType);
            }

            if (this.groupType != null)
            {
                clonedGroup.groupType = string.Copy(this.groupType);
            }

            if (this.groupSubtype != null)
            {
                clonedGroup.groupSubtype = string.Copy(this.groupSubtype);
            }

            clonedGroup.creatorUid = this.creatorUid;
            clonedGroup.description = (ObreZoTextObject)this.description.Clone();
            clonedGroup.updateTime = this.updateTime;
            clonedGroup.isDeleted = this.isDeleted;
            clonedGroup.isNew = this.isNew;
            return clonedGroup;

        }

        protected internal override void updateDataToXml()
        {
            init();

            this.setData("gid",gid.ToString());
            this.setData("creator_uid",creatorUid.ToString());
            this.setData("privacyType", this.privacyType);
            this.setData("groupType", this.groupType);
            this.setData("groupSubtype", this.groupSubtype);
            // ToBinary packs the ticks and kind into one long; DateTime.MinValue with an
            // unspecified kind is stored as "0".
            this.setData("updateTime", this.updateTime.ToBinary().ToString());
            this.setData("isDeleted", this.isDeleted.ToString());
            this.setData("isNew", this.isNew.ToString());
            
            // Each text child writes its own fields before it is attached, so the stored copy
            // carries the current values.
            this.name.updateDataToXml();
            this.setData(this.name);

            this.recentNews.updateDataToXml();
            this.setData(this.recentNews);
            
            this.description.updateDataToXml();
            this.setData(this.description);

            this.website.updateDataToXml();
            this.setData(this.website);

            // The child list is rebuilt from the dictionary, so after this call it holds only url
            // ids.
            this._listObjects.Clear();

            foreach (DataObject url in this.facebookGroupObjectUrlDict.Values)
            {
                this._listObjects.Add(url);
                url.updateDataToXml();
            }
        }
          
        protected internal override void updateDataFromXml()
        {
            // gid, creator_uid and updateTime use Parse, so a missing or malformed value throws
            // here, while isNew and isDeleted fall back to false.
            this.gid=  long.Parse(this.getData("gid"));

            this.getData(ref name);

            this.creatorUid=  long.Parse(this.getData("creator_uid"));

            this.groupType = this.getData("groupType");

            this.groupSubtype = this.getData("groupSubtype");

            this.privacyType = this.getData("privacyType");

            this.updateTime= DateTime.FromBinary(long.Parse(this.getData("updateTime")));

            this.getData(ref this.description);

            this.getData(ref this.recentNews);

            this.getData(ref this.website);

            string isNewAsStr = this.getData("isNew");

            bool.TryParse(isNewAsStr, out this.isNew);

            string isDeletedAsStr = this.getData("isDeleted");

            bool.TryParse(isDeletedAsStr, out this.isDeleted);

            foreach (DataObject dobj in this._listObjects)
            {
                // Every child must be a ObreZoUrlID. Dictionary.Add throws on a duplicate id,
                // including one that is already in the dictionary from an earlier load.
                ObreZoUrlID urlID = (ObreZoUrlID)dobj;

                this.facebookGroupObjectUrlDict.Add(urlID.id, urlID);
            }

            this.ClearXMLData();
            
        }

    }
}
