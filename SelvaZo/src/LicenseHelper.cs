using System;
using SylaRix;

namespace SelvaZo
{
    /// <summary>
    /// The product's running mode. Until Start succeeds the mode is RM_INVALID, which the gates
    /// block. A one-day scan build (AppGeneralInfo.IsOneDayScan) runs as ONEDAY; otherwise the
    /// seven-day trial of TimeBomb decides, started on the first run. A paid mode needs a licence
    /// key that the licensing server accepts; none has been, so IsPaidVersion is false.
    /// </summary>
    public static class LicenseHelper
    {
        public const int PRODUCT_CODE = 100;

        static PRODUCT_RUNNING_MODE licenseMode = PRODUCT_RUNNING_MODE.RM_INVALID;

        public static PRODUCT_RUNNING_MODE LicenseMode
        {
            get { return licenseMode; }
        }

        public static bool IsPaidVersion
        {
            get { return false; }
        }

        public static bool IsWelcomeScreenOn
        {
            get { return true; }
        }

        /// <summary>
        /// Ends with the four-character OEM code; "1001" means none.
        /// </summary>
        public static string HU100
        {
            get { return PRODUCT_CODE.ToString() + AppGeneralInfo.OEMCode(); }
        }

        public static string GetRedirectMode()
        {
            return Enum.GetName(typeof(PRODUCT_RUNNING_MODE), licenseMode).ToLower();
        }

        public static void Start()
        {
            if (AppGeneralInfo.IsOneDayScan())
            {
                licenseMode = PRODUCT_RUNNING_MODE.ONEDAY;
                return;
            }

            TimeBomb bomb = new TimeBomb();
            if (!bomb.IsTrialStarted() && !bomb.Start())
                throw new Exception(bomb.ErrorMessage);
            if (!bomb.CheckTime())
                throw new Exception(bomb.ErrorMessage);

            licenseMode = bomb.GetStatus() == TimeStatus.TRIAL ? PRODUCT_RUNNING_MODE.RM_TRIAL : PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED;
        }
    }
}
