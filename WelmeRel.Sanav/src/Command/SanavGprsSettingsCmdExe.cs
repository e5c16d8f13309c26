/*
 * Configures a tracker for GPRS reporting through a chain of control messages, each sent over sms
 * and each moved on by the device's text reply. Execute sends the APN and credentials and records
 * Step_1. Each later PendingCommit call with a string reply builds the message for the recorded
 * step and records the next one. The steps are the phone number list (only when the definition
 * supports it), the server address and port, the proxy URL, the transport, and a position poll.
 * The command completes when a position report arrives in Step_6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Directory;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Sanav.Command
{
    [Loadable(Installable = true, Description = "Sanav implementation of _GprsSettings.")]
    public class SanavGprsSettingsCmdExe : GprsSettingsCmdExe
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Total step count passed to UpdateProgress, and completion reports STEPS_MAX of
        /// STEPS_MAX.
        /// </summary>
        private const int STEPS_MAX = 7;
        
        public override string Namespace
        {
            get { return "Sanav"; }
        }

        /// <summary>
        /// Called when it is time to execute the command. (after the command has been sent to the thread pool)
        /// It should call <see cref="Privitix.CommunicationHub.Device.SendToDevice(System.Byte[])">device.SendToDevice</see>.
        /// When a response is received, the <see cref="Device">device</see> will call PendingCommit on the main thread.<br />
        /// While this method is running, most values in the command are not accessible. Store them in member variables instead.
        /// </summary>
        protected override void Execute()
        {
            // The definition is needed for its SupportsEmptyGprsCredentials flag, so a device
            // without a matching definition fails before anything is sent.
            SanavDeviceDefinition definition = OutgoingDevice.DeviceDefinition as SanavDeviceDefinition;
            if (definition == null)
                throw new GateCmdException("Device definition not set for device");

            SanavCtrlBuilder builder = new SanavCtrlBuilder();
            builder.SetField(SanavCtrlMsg.Username, SanavCtrlBuilder.BuildDeviceUsername(OutgoingDevice.DeviceOwnerID));
            builder.SetField(SanavCtrlMsg.Password, SanavCtrlBuilder.BuildDevicePassword(OutgoingDevice.DeviceOwnerID));
            builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SetupGPRS);

            // Only a null APN falls back to internet, and an empty string is sent as it is.
            string sGprsApn = (GprsApn != null) ? GprsApn : "internet";
            builder.SetField(SanavCtrlMsg.Param1, sGprsApn);

            string sDefaultGprsCredential = definition.SupportsEmptyGprsCredentials ? "" : "guest";

            // A null or empty username or password becomes the default. That default is an empty
            // string when the definition accepts empty credentials, and guest otherwise.
            string sGprsUsername = String.IsNullOrEmpty(GprsUsername) ? sDefaultGprsCredential : GprsUsername;
            builder.SetField(SanavCtrlMsg.Param2, sGprsUsername);
            string sGprsPassword = String.IsNullOrEmpty(GprsPassword) ? sDefaultGprsCredential : GprsPassword;
            builder.SetField(SanavCtrlMsg.Param3, sGprsPassword);

            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "sms", true);
            // The state Step_1 given here is what the next PendingCommit call receives in
            // strCustomState.
            UpdateProgress(1, STEPS_MAX, "Sends GPRS settings to tracker. Waiting for reply...", "Step_1");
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
            // Text replies arrive as strings and drive the setup steps. Position reports arrive as
            // SanavReport and can only finish the command.
            string sData = oDeviceData as string;
            SanavReport report = oDeviceData as SanavReport;
            SanavDeviceDefinition definition = OutgoingDevice.DeviceDefinition as SanavDeviceDefinition;
            if (definition == null)
                throw new GateCmdException("Device definition not set for device");

            if (sData != null)
            {
                // A reply that the parser treats as an error ends the whole setup by throwing,
                // with the reply as the message.
                if (SanavCtrlParser.IsErrorMessage(sData))
                    throw new GateCmdException(sData);

                // The transport defaults to tcp and is replaced by the owner's stored Transport
                // setting when one exists. It chooses the server port and the value sent in the
                // transport step.
                string sTransport = "tcp";
                UserSettings oSettings = new UserSettings();
                oSettings.LoadByKey("Sanav", OutgoingDevice.DeviceOwnerID,
                    "Transport");
                if (oSettings.Count > 0)
                {
                    sTransport = (string)oSettings.GetValue("Transport", null, typeof(string));
                }

                bool bSendToDevice = false;
                SanavCtrlBuilder builder = new SanavCtrlBuilder();
                builder.SetField(SanavCtrlMsg.Username, SanavCtrlBuilder.BuildDeviceUsername(OutgoingDevice.DeviceOwnerID));
                builder.SetField(SanavCtrlMsg.Password, SanavCtrlBuilder.BuildDevicePassword(OutgoingDevice.DeviceOwnerID));
                
                if (strCustomState == "Step_1")
                {
                    if (definition.SupportsConfigPhoneNumberList)
                    {
                        builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SMSNumberList2);
                        builder.SetField(SanavCtrlMsg.Param1, SmsProxyPhoneNumber.ToString());
                        UpdateProgress(2, STEPS_MAX, "Sends Phone Number List. Waiting for reply...", "Step_2");
                        bSendToDevice = true;
                    }
                    else
                    {
                        // The steps are separate if blocks, so changing the local state here lets
                        // this same call fall through into the Step_2 block. That block sends the
                        // server address in place of the phone list.
                        strCustomState = "Step_2";
                        // Just continue.
                    } 
                }

                if (strCustomState == "Step_2")
                {
                    builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SetupGPRSServer);
                    int iPort;

                    // Any transport containing udp uses the udp protocol port, while tcp, sms or
                    // anything else uses the tcp port.
                    iPort = (sTransport.IndexOf("udp") != -1) ? GetProtocolPort("udp") : GetProtocolPort("tcp");
                    builder.SetField(SanavCtrlMsg.Param1, String.Format("{0}:{1}", 
                                                                        this.ProtocolIPAddress, 
                                                                        iPort));
                    // UpdateProgress records Step_3 for the next reply, but the local state is
                    // still Step_2. The later blocks therefore do not run in this call, and only
                    // one message is sent.
                    UpdateProgress(3, STEPS_MAX, "Sends server IP address to tracker. Waiting for reply...", "Step_3");
                    bSendToDevice = true;
                }
                if (strCustomState == "Step_3")
                {
                    builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SetupProxy);
                    // A port of 80 is left out of the URL, and any other port, such as 8080, is
                    // written after the host name with a colon.
                    int iPort = GetProtocolPort("http");
                    string sUrl = null;
                    // Skip the port number if port 80.
                    if (iPort == 80)
                        sUrl = String.Format("http://{0}/Sanav/", this.ProtocolHostname);
                    else
                        sUrl = String.Format("http://{0}:{1}/Sanav/", this.ProtocolHostname, iPort);

                    builder.SetField(SanavCtrlMsg.Param1, sUrl);
                    UpdateProgress(4, STEPS_MAX, "Sends server URL. Waiting for reply...", "Step_4");
                    bSendToDevice = true;
                }

                if (strCustomState == "Step_4")
                {
                    builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.SetupProtocol);
                    builder.SetField(SanavCtrlMsg.Param1, SanavCtrlBuilder.BuildSanavTransport(sTransport));
                    UpdateProgress(5, STEPS_MAX, String.Format("Asks device to send over {0}. Waiting for reply...", sTransport), "Step_5");
                    bSendToDevice = true;
                }
                
                if (strCustomState == "Step_5")
                {
                    builder.SetField(SanavCtrlMsg.Function, SanavCtrlMsg.PollPosition);
                    UpdateProgress(5, STEPS_MAX, String.Format("Ask device to send one position. Waiting for reply...", sTransport), "Step_6");
                    bSendToDevice = true;
                }

                // Nothing is sent when the state matches no step, for example when a text reply
                // arrives in Step_6.
                if (bSendToDevice)
                {
                    m_nlog.Info("To device: {0}", builder);
                    SendToDevice(builder.ToByteArray(), "sms", true);
                }
            }
            else if (report != null)
            {
                // When we get something back from the device, we can assume the setup is done.
                if (strCustomState == "Step_6")
                {
                    // Only a report received in Step_6 finishes the command. Reports in earlier
                    // states leave it waiting and return false.
                    UpdateProgress(STEPS_MAX, STEPS_MAX, "Tracker setup completed!", "Completed");
                    bDone = true;
                }
            }            
            else
            {
                // Data that is neither a string nor a SanavReport is only logged, and the command
                // keeps waiting.
                m_nlog.Error("This should not happen - {0}", oDeviceData);
            }

            return bDone;
        }

        public override bool RequiresAck
        {
            get { return true; }
        }

    }
}
