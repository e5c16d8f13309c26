using System;
using System.Linq;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using NLog;

namespace WelmeRel.Sanav.Command
{
    /// <summary>
    /// Requests a single position. The command finishes on the first position report or on a
    /// non-error text reply.
    /// </summary>
    [Loadable( Installable=true, Description="Sanav implementation of _PollPosition. Asks device to send one position update.")]
    public class SanavPollPositionCmdExe : PollPositionCmdExe
    {
        public override string Namespace
        {
            get { return "Sanav"; }
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Called when it is time to execute the command. (after the command has been sent to the thread pool)
        /// It should call <see cref="Privitix.CommunicationHub.Device.SendToDevice(System.Byte[])">device.SendToDevice</see>.
        /// When a response is received, the <see cref="Device">device</see> will call PendingCommit on the main thread.<br />
        /// While this method is running, most values in the command are not accessible. Store them in member variables instead.
        /// </summary>
        protected override void Execute()
        {
            SanavCtrlBuilder builder = new SanavCtrlBuilder();
            builder.SetField(SanavCtrlMsg.Username, SanavCtrlBuilder.BuildDeviceUsername(OutgoingDevice.DeviceOwnerID));
            builder.SetField(SanavCtrlMsg.Password, SanavCtrlBuilder.BuildDevicePassword(OutgoingDevice.DeviceOwnerID));
            builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.PollPosition);
            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "sms", true);
        }

        /// <summary>
        /// A device must call this method (via the main thread), whenever it has received data from the device which could commit the command.
        /// </summary>
        /// <param name="oDeviceData">anything the caller wants to pass to the command</param>
        /// <param name="strCustomState">a custom state that is used internally by the command</param>
        /// <returns>true if the command is commited and done, else wait for more PendingCommit()</returns>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            bool bDone = false;
            SanavReport report = oDeviceData as SanavReport;
            string sData = oDeviceData as string;
            // Either a position report or a plain acknowledgement counts as completion. An error
            // text raises an exception instead.
            if (report != null)
                bDone = true;
            else if (sData != null)
            {
                if (SanavCtrlParser.IsErrorMessage(sData))
                    throw new GateCmdException(sData);

                bDone = true;
            }
            
            // The base commit runs only once the command is done, and it receives the same data
            // that completed it.
            if (bDone)
                base.PendingCommit(oDeviceData, strCustomState);

            return bDone;
        }

        public override bool RequiresAck
        {
            get { return true; }
        }
    }
}
