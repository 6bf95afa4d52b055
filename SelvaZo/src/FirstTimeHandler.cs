/*
 * Holds process-wide flags about password use, trial state and the outcomes of password and
 * security-phrase prompts, and makes sure a per-user registry key exists. Every flag is a static
 * field behind a plain get/set property, so all callers in the process share one copy and see any
 * change at once. Init opens or creates the key under HKEY_CURRENT_USER, whose path is built from
 * two resource strings, and then closes it without storing any values.
 */
using Microsoft.Win32;

namespace SelvaZo
{
    public class FirstTimeHandler
    {
        #region Static Members

        private static bool usePass = false;
        private static bool isPassSet = false;
        private static bool isPassOK = false;
        private static bool isSecPhraseOK = false;
        private static bool isPassCancel = false;
        /// <summary>
        /// Starts true, so the program counts as a trial until something sets IsTrial to false.
        /// </summary>
        private static bool isTrial = true;
        #endregion
        #region Static Properties
        public static bool UsePass
        {
            get { return usePass; }
            set { usePass = value; }
        }

        public static bool IsTrial
        {
            get { return isTrial; }
            set { isTrial = value; }
        }

        public static bool IsPassOK
        {
            get { return isPassOK; }
            set { isPassOK = value; }
        }
        public static bool IsSecPhraseOK
        {
            get { return isSecPhraseOK; }
            set { isSecPhraseOK = value; }
        }
        public static bool IsPassSet
        {
            get { return isPassSet; }
            set { isPassSet = value; }
        }
        public static bool IsPassCancel
        {
            get { return isPassCancel; }
            set { isPassCancel = value; }
        }
        #endregion

        public enum eFirstTimeState
        {
            NONE,
            LOGIN,
            AGE_CONFIRMATION,
            DONE,
            FINISHED_MAIN_PROCESSING,
            STARTED_URLS,
            FINISHED_URLS,
            FINISHED_MUTUALS,
            DONE_SECOND
        };
        /// <summary>
        /// The path is fixed when the type is initialized, as Software\ followed by the short
        /// company name, a backslash and the short product name from resources.
        /// </summary>
        static string sFtRegKeyName = "Software\\" + Properties.Resources.CompanyNameShort + "\\" + Properties.Resources.ProductNameShort;

        public static void Init()
        {
            RegistryKey parent = Registry.CurrentUser;
            // Opened writable; when the key is absent OpenSubKey returns null and the key is
            // created instead, so after Init returns without an exception the key exists.
            RegistryKey key = parent.OpenSubKey(sFtRegKeyName, true);
            if (key == null)
                key = Registry.CurrentUser.CreateSubKey(sFtRegKeyName);
            key.Close();
        }
    }
}
