/*
 * Plain mutable holder of URL-processing results; the constructor gives every public field an
 * empty or false default, so a new instance holds no nulls.
 */
using System.Collections.Generic;

namespace SelvaZo {
    public class ProcessUrlResults {

        public ProcessUrlResults() {
            this.newUrl = string.Empty;
            this.isMalicious = false;
            this.cats = new List<string>();
            this.catSuccess = false;
            this.spysiteSuccess = false;
        }

        #region Fields

        public string newUrl;

        public bool isMalicious;

        /// <summary>
        /// Starts empty rather than null, so entries can be added at once.
        /// </summary>
        public List<string> cats;

        public bool catSuccess;

        public bool spysiteSuccess;

        #endregion
    }
}
