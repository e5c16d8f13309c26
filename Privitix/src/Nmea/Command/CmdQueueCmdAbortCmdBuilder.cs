using System;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Builds the "_CmdQueueCmdAbort" command (inline parameters: device id, queue item id),
    /// which aborts one item of a device's command queue.
    /// </summary>
    public class CmdQueueCmdAbortCmdBuilder : FRCMD
    {
        public CmdQueueCmdAbortCmdBuilder(int iDeviceID, long lQueueItemID)
            : base(null, "_CmdQueueCmdAbort", iDeviceID.ToString(), lQueueItemID.ToString())
        {
        }
    }
}
