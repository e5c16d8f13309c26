using System;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Builds the "_CmdQueueStatus" command (inline parameters: queue type, queue id, "1"/"0"
    /// for outgoing); the reply holds FRVALs of the latest queue item.
    /// </summary>
    public class CmdQueueStatusCmdBuilder : FRCMD
    {
        /// <param name="strQueueType">Queue type, e.g. "device"</param>
        /// <param name="iQueueID">Queue id, e.g. the device id</param>
        /// <param name="bOutgoing">The outgoing queue</param>
        public CmdQueueStatusCmdBuilder(string strQueueType, int iQueueID, bool bOutgoing)
            : base(null, "_CmdQueueStatus", strQueueType, iQueueID.ToString(), SentenceBuilder.BuildNmeaBool(bOutgoing))
        {
        }
    }
}
