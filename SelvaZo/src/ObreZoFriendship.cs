namespace SelvaZo
{
    /// <summary>
    /// ObreZoFriendship is a pair of UIDs of users that are connected as friends. 
    /// the class has no member that represents the type of connection (whether stranger
    /// found its way to appear in the friendlist of a friend, or two profiles are mutually
    /// friends.
    /// </summary>
    public class ObreZoFriendship : DataObject
    {
        public long uid1;
        public long uid2;

        public ObreZoFriendship()
            : base("friendship")
        {
        }

        protected internal override void updateDataToXml()
        {
            this.init();
            this.setData("uid1", this.uid1.ToString());
            this.setData("uid2", this.uid2.ToString());

        }

        /// <summary>
        /// Both uids are required; a missing value throws.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            this.uid1 = long.Parse(this.getData("uid1"));
            this.uid2 = long.Parse(this.getData("uid2"));
            this.ClearXMLData();
        }
    }
}
