using System;

namespace SelvaZo
{
    /// <summary>
    /// A monitored (child) account: its own profile, sign-in data, first-run state and scan state.
    /// </summary>
    public class ObreZoMyUser : ObreZoUser
    {
        public class BirthdayInfo
        {
            // The birthday as the network displays it.
            public string displayText = string.Empty;
        }

        public ObreZoSessionData sessionData;
        public BirthdayInfo birthdayInfo;
        internal FirstTimeHandler.eFirstTimeState firstTimeState;
        internal bool? isAuthorized;
        internal bool isLoginSuccess;
        // A new account starts with a full scan.
        internal bool reScan = true;
        internal DateTime scanTime = DateTime.MinValue;

        public ObreZoMyUser()
        {
            sessionData = new ObreZoSessionData("session");
            birthdayInfo = new BirthdayInfo();
        }

        protected internal override void updateDataToXml()
        {
            base.updateDataToXml();
            sessionData.updateDataToXml();
            setData(sessionData);
            setData("birthday_text", birthdayInfo.displayText);
            setData("first_time_state", firstTimeState.ToString());
            setData("authorized", isAuthorized.ToString());
            setData("login_success", isLoginSuccess.ToString());
            setData("rescan", reScan.ToString());
            setData("scan_time", scanTime.ToBinary().ToString());
        }

        /// <summary>
        /// Own fields are read first, because the base method clears the XML data.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            getData(ref sessionData);
            birthdayInfo.displayText = getData("birthday_text");
            Enum.TryParse(getData("first_time_state"), out firstTimeState);
            bool authorized;
            isAuthorized = bool.TryParse(getData("authorized"), out authorized) ? authorized : (bool?)null;
            bool.TryParse(getData("login_success"), out isLoginSuccess);
            bool.TryParse(getData("rescan"), out reScan);
            long time;
            if (long.TryParse(getData("scan_time"), out time))
                scanTime = DateTime.FromBinary(time);
            base.updateDataFromXml();
        }
    }
}
