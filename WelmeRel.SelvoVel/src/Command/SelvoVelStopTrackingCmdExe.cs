/*
 * Sends a SelvoVel sentence that stops periodic reporting: the shared leading value, code 0x4F and
 * the closing 0. SelvoVelStartTrackingCmdExe sends the same 0x4F code but follows it with a
 * time-filter value; here nothing comes between 0x4F and the 0.
 */
namespace WelmeRel.SelvoVel.Command
{
    using WelmeRel.Online.Command.Outgoing;
    using WelmeRel.Online;
    using NLog;
    using Privitix.Nmea;
    using Privitix.Reflection;

    /// <summary>
    /// SelvoVel implementation of _StopTracking.
    /// Asks SelvoVel device to stop sending updates.
    /// </summary>
    [Loadable(Installable=true, Description="SelvoVel implementation of _StopTracking. Asks SelvoVel device to stop sending updates.")]
    public class SelvoVelStopTrackingCmdExe : StopTrackingCmdExe
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override string Namespace
        {
            get { return "SelvoVel"; }
        }

        protected override void Execute()
        {
            SelvoVelBuilder oBuilder = new SelvoVelBuilder(false);
            Sentence oNmeaSen = null;
            oBuilder.SetField(0, 0x33B);
            int index = 1;
            {
                oBuilder.SetField(index++, 0x4F);
            }
            {
                oBuilder.SetField(index++, 0); // API ACK Disabled
            }
            oNmeaSen = oBuilder.ToSentence();
            this.SendToDevice(oNmeaSen.ToByteArray());
        }

        /// <summary>
        /// Tells the base command an acknowledgment is expected. This flag is separate from the
        /// sentence's API ACK field, which is sent as 0.
        /// </summary>
        public override bool RequiresAck
        {
            get { return true; }
        }
    } // SelvoVelStopTrackingCmdExe
}
