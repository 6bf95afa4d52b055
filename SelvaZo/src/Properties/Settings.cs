namespace SelvaZo.Properties
{
    /// <summary>
    /// The application's settings: the social network's application ids and key. Plain
    /// placeholder values, since the network is a stand-in.
    /// </summary>
    public sealed class Settings
    {
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public string APPID
        {
            get { return "100000000000001"; }
        }

        public string APIKey
        {
            get { return "api-key"; }
        }

        public string APPIDTest
        {
            get { return "100000000000002"; }
        }
    }
}
