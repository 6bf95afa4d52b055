using System;
using System.Globalization;
using System.Threading;

namespace SelvaZo
{
    /// <summary>
    /// Keeps the interface language chosen for the process (taken from the UI culture of the first
    /// thread that asks) and applies it to worker threads, which otherwise start with the system's.
    /// </summary>
    public class LanguageHandler
    {
        private static LanguageHandler instance = null;
        private static object instanceLock = new object();
        private CultureInfo culture;

        private LanguageHandler()
        {
            culture = Thread.CurrentThread.CurrentUICulture;
            // The invariant culture has no name; the product's own language is then used.
            if (string.IsNullOrEmpty(culture.Name))
                culture = new CultureInfo("en-US");
        }

        public static LanguageHandler Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new LanguageHandler();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The language in "en-US" form.
        /// </summary>
        public string Culture
        {
            get { return culture.Name; }
        }

        /// <summary>
        /// Applies the chosen language to the calling thread.
        /// </summary>
        public static void SetLanguage()
        {
            Thread.CurrentThread.CurrentUICulture = Instance.culture;
        }
    }
}
