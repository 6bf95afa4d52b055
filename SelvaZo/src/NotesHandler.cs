using System;
using System.IO;

namespace SelvaZo
{
    /// <summary>
    /// The notes that FormPrintNotes prints go through a page it writes in the data folder.
    /// </summary>
    public class NotesHandler
    {
        /// <summary>
        /// Runs once the data folder exists: removes the page a previous run left, so no earlier
        /// notes stay on disk and the print form starts from its own page.
        /// </summary>
        public static void Init()
        {
            File.Delete(AppGeneralInfo.DataFolder() + "temp2.html");
        }
    }
}
