using System;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Builds the "_CmdQueueReset" command (inline parameters: queue type, queue id, "1"/"0"
    /// for outgoing, and optionally which queue: "Commands" or "SMS"; none resets both).
    /// </summary>
    public class CmdQueueResetCmdBuilder : FRCMD
    {
        public CmdQueueResetCmdBuilder(string strQueueType, int iQueueID, bool bOutgoing)
            : base(null, "_CmdQueueReset", strQueueType, iQueueID.ToString(), SentenceBuilder.BuildNmeaBool(bOutgoing))
        {
        }

        public CmdQueueResetCmdBuilder(string strQueueType, int iQueueID, bool bOutgoing, string strQueue)
            : base(null, "_CmdQueueReset", strQueueType, iQueueID.ToString(), SentenceBuilder.BuildNmeaBool(bOutgoing), strQueue)
        {
        }
    }
}
