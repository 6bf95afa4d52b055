namespace SelvaZo
{
    /// <summary>
    /// An account's sign-in data: the OAuth access token, or the older session key and secret.
    /// </summary>
    public class ObreZoSessionData : DataObject
    {
        public string sessionKey;
        public string sessionSecret;
        public string accessToken;

        public ObreZoSessionData(string tagName)
            : base(tagName)
        {
            sessionKey = string.Empty;
            sessionSecret = string.Empty;
            accessToken = string.Empty;
        }

        protected internal override void updateDataToXml()
        {
            init();
            setData("session_key", sessionKey);
            setData("session_secret", sessionSecret);
            setData("access_token", accessToken);
        }

        protected internal override void updateDataFromXml()
        {
            sessionKey = getData("session_key");
            sessionSecret = getData("session_secret");
            accessToken = getData("access_token");
            ClearXMLData();
        }
    }
}
