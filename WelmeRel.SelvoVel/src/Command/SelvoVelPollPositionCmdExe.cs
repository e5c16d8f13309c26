/*
 * Requests a single position report by sending a three-field SelvoVel sentence: the shared leading
 * value, the command code 0x0B and the closing 0.
 */
namespace WelmeRel.SelvoVel.Command
{
    using WelmeRel.Online.Command.Outgoing;
    using WelmeRel.Online;
    using NLog;
    using Privitix.Nmea;
    using Privitix.Reflection;

    /// <summary>
    /// SelvoVel implementation of _POllPosition.
    /// Requests one position update for SelvoVel devices.
    /// </summary>
    [Loadable(Installable=true, Description="SelvoVel implementation of _POllPosition. Requests one position update for SelvoVel devices.")]
    public class SelvoVelPollPositionCmdExe : PollPositionCmdExe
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
            oBuilder.SetField(index++, 0x0B);
            // API ACK DISABLED
            {
                oBuilder.SetField(index++, 0);
            }
            oNmeaSen = oBuilder.ToSentence();
            this.SendToDevice(oNmeaSen.ToByteArray());
        }

        /// <summary>
        /// Tells the base command that this request expects an acknowledgment. This flag is
        /// separate from the API ACK field in the sentence, which is sent as 0.
        /// </summary>
        public override bool RequiresAck
        {
        	get { return true; }
        }
    } // SelvoVelPollPositionCmdExe
}
