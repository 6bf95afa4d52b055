/*
 * Holds the details of one third-party application and moves them to and from DataObject XML.
 * updateDataToXml writes the plain fields as named values and attaches the name and description
 * text objects as children. updateDataFromXml reads the same keys back and then clears the XML
 * data. Clone builds a fresh default instance and copies each field into it.
 */
using System;
using SelvaZo;
namespace SelvaZo
{
    /// <summary>
    /// A third-party application record. An appID of -1 means no ID has been set.
    /// </summary>
    public class SelvaZolication : DataObject, ICloneable
    {
        public long appID;
        public string canvasName;
        public ObreZoTextObject name;
        public ObreZoTextObject description;
        public string company;
        public long monthlyActiveUsers;
        public string category;
        public string subcategory;
        public bool isDetectedFromPost;
        public bool isResolved;
        /// <summary>
        /// Every string starts empty and both text objects exist, so updateDataToXml can call name
        /// and description directly on a fresh instance.
        /// </summary>
        public SelvaZolication()
            : base(j.bv(-2096843033))
        {
            appID = -1;
            canvasName = string.Empty;
            name = new ObreZoTextObject(j.bv(-2096851553));
            description = new ObreZoTextObject(j.bv(-2096841473));
            company = string.Empty;
            monthlyActiveUsers = 0;
            category = string.Empty;
            subcategory = string.Empty;
            isDetectedFromPost = false;
            isResolved = false;
        }

        public object Clone()
        {
            SelvaZolication clone = new SelvaZolication();
            clone.appID = appID;
            clone.isDetectedFromPost = isDetectedFromPost;
            clone.isResolved = isResolved;
            // A null or empty string is skipped, so the clone keeps the constructor's empty
            // default; a null canvasName becomes empty in the copy.
            if (canvasName != null && canvasName != string.Empty)
            {
                clone.canvasName = string.Copy(canvasName);
            }
            if (category != null && category != string.Empty)
            {
                clone.category = string.Copy(category);
            }
            // Name and description are cloned only when not empty; otherwise the clone keeps its
            // own empty objects.
            if (description != null && description.text != string.Empty)
            {
                clone.description = (ObreZoTextObject)description.Clone();
            }
            if (company != null && company != string.Empty)
            {
                clone.company = string.Copy(company);
            }
            if (name != null && name.text != string.Empty)
            {
                clone.name = (ObreZoTextObject)name.Clone();
            }
            if (subcategory != null && subcategory != string.Empty)
            {
                clone.subcategory = string.Copy(subcategory);
            }
            clone.monthlyActiveUsers = monthlyActiveUsers;

            return clone;
        }

        protected internal override void updateDataToXml()
        {
            init();

            // Numbers are written with ToString and read back with long.Parse, so an unset appID
            // of -1 round-trips as -1.
            setData(j.bv(-2096843346), appID.ToString());
            setData(j.bv(-2096840981), canvasName);
            // Text children are serialized before being attached, so their own XML is current.
            name.updateDataToXml();
            setData(name);
            description.updateDataToXml();
            setData(description);
            setData(j.bv(-2096851287), company);
            setData(j.bv(-2096846941), monthlyActiveUsers.ToString());
            setData(j.bv(-2096847513), category);
            setData(j.bv(-2096846908), subcategory);
            setData(j.bv(-2096846858), isDetectedFromPost.ToString());
            setData(j.bv(-2096847073), isResolved.ToString());
        }

        protected internal override void updateDataFromXml()
        {
            // A missing or non-numeric appID throws here, before any later field is read; a bad
            // monthlyActiveUsers throws after appID has already been replaced.
            appID = long.Parse(getData(j.bv(-2096843346)));
            monthlyActiveUsers = long.Parse(getData(j.bv(-2096846941)));

            getData(ref description);
            company = getData(j.bv(-2096851287));
            getData(ref name);
            canvasName = getData(j.bv(-2096840981));
            category = getData(j.bv(-2096847513));
            subcategory = getData(j.bv(-2096846908));
            // These flags use bool.Parse and throw if absent.
            isDetectedFromPost = bool.Parse(getData(j.bv(-2096846858)));
            isResolved = bool.Parse(getData(j.bv(-2096847073)));

            //No longer needs any XML metadata
            ClearXMLData();
        }
    }
}
