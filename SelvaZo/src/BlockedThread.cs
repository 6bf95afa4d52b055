/*
 * Holds a thread id and a reason, written to and read back from XML nodes through the DataObject
 * base. A parse failure on read resets both to the defaults, -1 and empty, instead of throwing.
 */
using System;

namespace SelvaZo
{
    public class BlockedThread : DataObject
    {
        public long tid;
        public String reason;
        public BlockedThread() : base(Nodes.BlockedThread) 
        {
            // -1 marks that no thread id is set.
            tid = -1L;
            reason = "";
        }

        protected internal override void updateDataToXml()
        {
            init();

            setData(Nodes.TID, tid.ToString());
            setData(Nodes.DESC, reason);
        }

        protected internal override void updateDataFromXml()
        {
            try
            {
                tid = Int64.Parse(getData(Nodes.TID));
                reason = getData(Nodes.DESC);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                tid = -1L;
                reason = "";
            }

            // Runs after both a successful read and a failed one.
            ClearXMLData();
        }
    }
}
