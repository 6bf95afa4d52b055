namespace SelvaZo
{
    /// <summary>
    /// ObreZoFriendRequest class indicate the direction of a friend request
    /// and the id of the stranger. For outgoing requests, the isIncoming flag
    /// might be ignored.
    /// </summary>
    public class ObreZoFriendRequest : DataObject
    {
        public long strangerUid;
        public bool isIncoming;
        
        public ObreZoFriendRequest()
            : base("friendrequest")
        {
        }
        
        protected internal override void updateDataToXml()
        {
            this.init();
            this.setData("strangerID", this.strangerUid.ToString());
            
            this.setData("isIncoming", this.isIncoming.ToString());
        }

        /// <summary>
        /// strangerID is required, and long.Parse throws without it.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            this.strangerUid = long.Parse(this.getData("strangerID"));
            string isIncomingAsString = this.getData("isIncoming");
            // When isIncoming is empty, the method returns before ClearXMLData, so the XML data is
            // kept and isIncoming stays false.
            if (isIncomingAsString == string.Empty)
            {
                return;
            }
            this.isIncoming = bool.Parse(this.getData("isIncoming"));
            this.ClearXMLData();
        }
    }
}
