/*
 * Builds and sends one SelvoVel sentence carrying the GPRS settings of the outgoing command: APN,
 * host name, TCP port and SMS proxy number. Each setting is written as a parameter code followed
 * by its value. R10 devices are refused before anything is built, and the finished sentence is
 * sent as bytes.
 */
namespace WelmeRel.SelvoVel.Command
{
    using WelmeRel.Online.Command.Outgoing;
    using WelmeRel.Online;
    using NLog;
    using Privitix.Nmea;
    using Privitix.Reflection;

    /// <summary>
    /// SelvoVel implementation of _GprsSettings.
    /// Sends GPRS settings to SelvoVel devices.
    /// </summary>
    [Loadable(Installable=true, Description="SelvoVel implementation of _GprsSettings. Sends GPRS settings to SelvoVel devices.")]
    public class SelvoVelGprsSettingsCmdExe : GprsSettingsCmdExe
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override string Namespace
        {
            get { return "SelvoVel"; }
        }

        public override bool RequiresAck
        {
            get { return true; }
        }

        protected override void Execute()
        {
            // The as-cast yields null for a definition that is not a SelvoVel one, and the is-test
            // on null is false, so such devices still get the sentence.
            SelvoVelDeviceDefinition oDefinition = this.OutgoingDevice.DeviceDefinition as SelvoVelDeviceDefinition;
            if (oDefinition is R10DeviceDefinition)
                throw new GateCmdException("Use Template Commands.");

            SelvoVelBuilder oBuilder = new SelvoVelBuilder(false);
            Sentence oNmeaSen = null;
            // Field 0 carries the leading value shared by every SelvoVel command here. Later
            // fields, indexed from 1, alternate a parameter code and its value.
            oBuilder.SetField(0, 0x33B);
            int index = 1;
            oBuilder.SetField(index++, 0x11);
            oBuilder.SetField(index++, this.GprsApn);
            oBuilder.SetField(index++, 0x1D);
            oBuilder.SetField(index++, this.ProtocolHostname);
            oBuilder.SetField(index++, 0x18);
            oBuilder.SetField(index++, this.GetProtocolPort("tcp"));
            oBuilder.SetField(index++, 0x05);
            oBuilder.SetField(index++, this.SmsProxyPhoneNumber.ToString());
            oBuilder.SetField(index++, 0x13);
            oBuilder.SetField(index++, 1);
            // The trailing 0 closes the sentence, as in the other SelvoVel commands.
            oBuilder.SetField(index++, 0); // API ACK Disabled
            oNmeaSen = oBuilder.ToSentence();
            this.SendToDevice(oNmeaSen.ToByteArray());
        }
    } // SelvoVelGprsSettingsCmdExe
}
