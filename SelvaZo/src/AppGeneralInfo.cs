/*
 * Supplies process-wide settings. Data folder paths, the assembly version, the updater mutex name
 * and the OEM code are built on first use and cached in static strings. Two checks read values
 * under the current user's registry key; they never throw, and on failure they return false and
 * leave the message in LastError. Each cache test compares against String.Empty, so a value that
 * computes to empty is rebuilt on every call.
 */
using System;
using Microsoft.Win32;
using System.Reflection;

namespace SelvaZo
{
    public class AppGeneralInfo
    {
        static String dataFolder = String.Empty;
        static String safeGuardAppDataFolder = String.Empty;
        static String safeGuardAppVersion = String.Empty;
        static String updaterMutex = String.Empty;
        static String oemCodeValue = String.Empty;

        /// <summary>
        /// Written only by the registry checks. IsCorrectUser clears it at the start; IsStaging
        /// does not.
        /// </summary>
        static String lastError = String.Empty;
        public static String LastError
        {
            get { return lastError; }
        }

        public static String DataFolder()
	    {
            if (dataFolder == String.Empty)
            {
                // Ends with a backslash so file names can be appended directly, as BadWordsHandler
                // does with "BadWords.txt".
                dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\"+Properties.Resources.CompanyNameShort+"\\"+Properties.Resources.ProductNameUIShort+"\\";
            }
            return dataFolder;
	    }
        public static String SGAppDataFolder()
        {
            if (safeGuardAppDataFolder == String.Empty)
            {
                // Same path as DataFolder but without the trailing separator.
                safeGuardAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\"+Properties.Resources.CompanyNameShort+"\\"+Properties.Resources.ProductNameUIShort;
            }
            return safeGuardAppDataFolder;
        }
        public static String SGAppVersion()
        {
            if(safeGuardAppVersion == String.Empty)
            {
                safeGuardAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            return safeGuardAppVersion;
        }

        public static bool IsCorrectUser()
        {
            bool correct = false;
            lastError = String.Empty;
            try 
            {
                RegistryKey hkcu;
                // The key path uses ProductNameShort, while the folder paths above use
                // ProductNameUIShort.
                string path = @"Software\"+Properties.Resources.CompanyNameShort+"\\"+Properties.Resources.ProductNameShort;
                // A missing key gives a null key and a missing Status value gives null. Either one
                // throws here, is reported through LastError, and the result stays false.
                using (hkcu = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (hkcu.GetValue("Status").ToString() == "Configured")
                    {
                      correct = true;  
                    }
                }
            }
            catch (Exception e) 
            {
                lastError = "base failure: "+e.Message;
            }
            return correct;
        }

        public static string UpdMutexName()
        {
            if (updaterMutex == String.Empty)
            {
                // The "Global\" prefix puts the mutex in the machine-wide namespace, so it is
                // shared across sessions.
                updaterMutex = @"Global\"+Properties.Resources.ProductNameUIShort;
            }

            return updaterMutex;
        }

        public static string OEMCode()
        {
            if (oemCodeValue == String.Empty)
            {
                oemCodeValue = Properties.Resources.OEMCode;
            }

            return oemCodeValue;
        }

        public static bool IsOneDayScan()
        {
            string oemCode = OEMCode();
            if (String.IsNullOrEmpty(oemCode)) return false;

            // True only when the last character of the OEM code is '4'. For example "XY04" gives
            // true and "XY40" gives false.
            return oemCode[oemCode.Length - 1] == '4';
        }


        public static bool IsStaging()
        {
            bool isStaging = false;
            try
            {
                RegistryKey hkcu;
                string path = @"Software\" + Properties.Resources.CompanyNameShort + "\\" + Properties.Resources.ProductNameShort;
                hkcu = Registry.CurrentUser.OpenSubKey(path);
                // Only the presence of the Staging value matters, not its content.
                if (hkcu.GetValue("Staging") != null)
                {
                    isStaging = true;
                }
                hkcu.Close();
            }
            catch (Exception e)
            {
                lastError = "base failure: " + e.Message;
            }
            return isStaging;
        }
    }
}
