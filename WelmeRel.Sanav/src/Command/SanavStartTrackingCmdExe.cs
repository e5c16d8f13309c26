using System;
using System.Linq;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using NLog;
using Privitix.Directory;

namespace WelmeRel.Sanav.Command
{
    /// <summary>
    /// Sends the tracking setup over SMS and finishes on the first position report or non-error
    /// reply.
    /// </summary>
    [Loadable( Installable=true, Description="Sanav implementation of _StartTracking. Asks device to send one position update.")]
    public class SanavStartTrackingCmdExe : StartTrackingCmdExe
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
            // This cast is not null-checked. A device that lacks a Sanav definition would fail
            // when TrackingInterval is called below.
            SanavDeviceDefinition definition = OutgoingDevice.DeviceDefinition as SanavDeviceDefinition;

            string sTransport = "tcp";
            UserSettings oSettings = new UserSettings();
            oSettings.LoadByKey("Sanav", OutgoingDevice.DeviceOwnerID, "Transport");
            if (oSettings.Count > 0)
            {
                sTransport = (string) oSettings.GetValue("Transport", null, typeof(string));
            }

            SanavCtrlBuilder builder = new SanavCtrlBuilder();
            builder.SetField(SanavCtrlMsg.Username, SanavCtrlBuilder.BuildDeviceUsername(OutgoingDevice.DeviceOwnerID));
            builder.SetField(SanavCtrlMsg.Password, SanavCtrlBuilder.BuildDevicePassword(OutgoingDevice.DeviceOwnerID));
            builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SetupTracking);

            // An exact "sms" transport uses the SMS time filter. Any other transport uses the
            // general time filter, and the model's definition converts the result into its own
            // units.
            int nInterval = (sTransport == "sms") ? SmsTimeFilter : TimeFilter;
            builder.SetField(SanavCtrlMsg.Param1, definition.TrackingInterval(nInterval));
            // Turn of battery saving mode.
            builder.SetField(SanavCtrlMsg.Param2, 9999);

            // Models that have a distance interval get zero in Param3 and Param4. Other models
            // send only the first two parameters.
            if (definition.SupportsDistanceInterval)
            {
                builder.SetField(SanavCtrlMsg.Param3, 0);
                builder.SetField(SanavCtrlMsg.Param4, 0);
            }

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
            if (report != null)
                bDone = true;
            else if (sData != null)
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
