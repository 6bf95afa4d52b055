/*
 * Holds one application's block decision: whether to block, a reason, the canvas name and the
 * numeric app ID, plus an optional attached SelvaZolication. setAppData attaches that application,
 * and Clone copies everything, including a clone of it. The two DataObject hooks persist only the
 * four plain values.
 */
using System;
using SelvaZo;
namespace SelvaZo
{
    public class SelvaZoPolicy : DataObject, ICloneable
    {
        public string canvasName;
        public long appID;
        public bool shouldBlock;
        public string reason;
        public SelvaZolication fzApp;

        public SelvaZoPolicy()
            : base(j.bv(-2096841015))
        {
            canvasName = string.Empty;
            shouldBlock = false;
            reason = string.Empty;
            fzApp = null;
            appID = 0;
        }

        public void setAppData(SelvaZolication inputFzApp)
        {
            fzApp = inputFzApp;
        }

        /// <summary>
        /// Null or empty strings are skipped and keep the constructor's empty string in the copy,
        /// so a null reason comes back as empty.
        /// </summary>
        public object Clone()
        {
            SelvaZoPolicy clone = new SelvaZoPolicy();
            clone.shouldBlock = shouldBlock;
            if (reason != null && reason != string.Empty)
            {
                clone.reason = string.Copy(reason);
            }
            if (canvasName != null && canvasName != string.Empty)
            {
                clone.canvasName = string.Copy(canvasName);
            }
            if (fzApp != null)
            {
                clone.fzApp = (SelvaZolication)fzApp.Clone();
            }
            clone.appID = appID;

            return clone;
        }

        /// <summary>
        /// fzApp is not written, so after a load it keeps whatever it held, which is null for a new
        /// policy, until setAppData is called.
        /// </summary>
        protected internal override void updateDataToXml()
        {
            init();

            setData(j.bv(-2096840967), shouldBlock.ToString());
            setData(j.bv(-2096840768), reason);
            setData(j.bv(-2096840981), canvasName.ToString());
            setData(j.bv(-2096843346), appID.ToString());
        }

        protected internal override void updateDataFromXml()
        {
            // bool.Parse and long.Parse throw on a stored value that does not parse, so the load
            // stops before ClearXMLData runs.
            shouldBlock = bool.Parse(getData(j.bv(-2096840967)));
            reason = getData(j.bv(-2096840768));

            canvasName = getData(j.bv(-2096840981));
            appID = long.Parse(getData(j.bv(-2096843346)));

            //No longer needs any XML metadata
            ClearXMLData();
        }
    }
}
