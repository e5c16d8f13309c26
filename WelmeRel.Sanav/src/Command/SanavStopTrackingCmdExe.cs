using System;
using System.Linq;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using NLog;

namespace WelmeRel.Sanav.Command
{
    /// <summary>
    /// Stops periodic reporting by sending the tracking setup with zero in both the interval and
    /// the second parameter.
    /// </summary>
    [Loadable( Installable=true, Description="Sanav implementation of _StopTracking. Asks device to send one position update.")]
    public class SanavStopTrackingCmdExe : StopTrackingCmdExe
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
            builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SetupTracking);

            builder.SetField(SanavCtrlMsg.Param1, 0);
            builder.SetField(SanavCtrlMsg.Param2, 0);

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
            // Only a text reply completes this command. Position reports that arrive while it
            // waits are ignored, unlike in the start and poll commands.
            bool bDone = false;
            string sData = oDeviceData as string;
            if (sData != null)
            {
                if (SanavCtrlParser.IsErrorMessage(sData))
                    throw new GateCmdException(sData);

                bDone = true;
            }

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
