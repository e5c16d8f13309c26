using Privitix.Nmea;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// Admin command that aborts one queued command. Parameters: device ID, then queue item ID.
    /// </summary>
    [Loadable(Installable=true,Description="Cancel an ongoing command or remove it from the 'Commands' queue.")]
    public class CmdQueueCmdAbortCmdExe : IncomingCmd
    {
        public override void Begin()
        {
            // Checked in Begin so that Commit never runs for any other user.
            if (base.NmeaConnection.GateUser.Username != Privitix.Directory.User.SYSTEM_USERNAME)
            {
                // Only SYSTEM user can execute this command (at least for now)
                throw new Privitix.Directory.AuthenticationException(string.Format("Only SYSTEM can execute this command - {0}", this));
            }

        }
        protected override void DoProcessSentence(Sentence sentence){}
        public override void Rollback(){}
        public override void Commit()
        {
            // The device ID is the 1:st parameter and the queue item ID the 2:nd
            string strDeviceID = FRCMD.GetParameter(0);
            string strQueueItemID = FRCMD.GetParameter(1);

            // Both values must be integers; a device ID of 0 makes GetQueue throw.
            int iDeviceID = int.Parse(strDeviceID);
            int iQueueItemID = int.Parse(strQueueItemID);

            // Abort the queue item
            CmdQueue queue = CmdQueue.GetQueue(iDeviceID);
            queue.AbortQueueItem(iDeviceID, iQueueItemID);


            base.Commit();
        }
        public override string Name
        {
            get{ return "_CmdQueueCmdAbort"; }
        }
        public override string Namespace
        {
            get{ return "WelmeRel"; }
        }

    }
}
