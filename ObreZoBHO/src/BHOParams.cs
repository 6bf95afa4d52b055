using System;
using Microsoft.Win32;

namespace BHO
{
    /// <summary>
    /// What the browser plug-in, the updater and a second copy of the app share with the app's
    /// local server (BHOServer): the port it listens on and the words of its protocol.
    /// </summary>
    public class BHOParams
    {
        const int DefaultPort = 5452;
        const string PortValue = "BHOPort";

        // plug-in requests and replies
        public const string getBlockedThreadsCmd = "getBlockedThreads";
        public const string callForOpenCmd = "callForOpen";
        public const string getToolbar = "getToolbar";
        public const string getToolbar2 = "getToolbar2";
        public const string getWarningsList = "getWarningsList";
        public const string getWarningsList2 = "getWarningsList2";
        public const string openAppUserEmailCmd = "openAppUserEmail";
        public const string openAppUserUIDCmd = "openAppUserUID";
        public const string sessionIDParam = "sessionID";
        public const string theUIDParam = "theUID";
        public const string ERROR = "ERROR";
        public const string okCmd = "OK";
        public const string toolbar = "toolbar";
        public const string crlf = "\r\n";
        public const string sz_crlf = "\r\n";

        // the updater's states, as it sends them
        public const string YesCmd = "chk_new_version";
        public const string RemindTomorrowCmd = "chk_no_new_version";
        public const string RemindLaterCmd = "chk_error";
        public const string DownloadRetryCmd = "get_error";
        public const string CertRetryCmd = "get_cert_error";
        public const string VerRetryCmd = "set_error";
        public const string CancelCmd = "sg_close";

        static string KeyPath(string company, string product)
        {
            return @"Software\" + company + "\\" + product;
        }

        /// <summary>
        /// The port stored by RegisterPort, or DefaultPort when none is stored or it can't be read.
        /// </summary>
        public static void GetPort(out int port, string company, string product)
        {
            port = DefaultPort;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(company, product)))
                {
                    if (key != null)
                        port = Convert.ToInt32(key.GetValue(PortValue, DefaultPort));
                }
            }
            catch (Exception)
            {
                port = DefaultPort;
            }
        }

        public static void RegisterPort(int port, string company, string product)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath(company, product)))
            {
                key.SetValue(PortValue, port, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Registers the port afresh; the value an earlier registration left is overwritten.
        /// </summary>
        public static void registerBHO(int port, string company, string product)
        {
            RegisterPort(port, company, product);
        }
    }
}
