/*
 * Sends a SelvoVel sentence that starts periodic reporting. Its codes are chosen from the
 * command's two transport settings, and a time filter is added as a four-digit hex count. Only TCP
 * and SMS are accepted; any other combination throws before a sentence is built.
 */
using System;

namespace WelmeRel.SelvoVel.Command
{
    using WelmeRel.Online.Command.Outgoing;
    using WelmeRel.Online;
    using NLog;
    using Privitix.Nmea;
    using Privitix.Reflection;

    /// <summary>
    /// SelvoVel implementation of _StartTracking.
    /// Asks SelvoVel device to start sending updates.
    /// </summary>
    [Loadable(Installable=true, Description="SelvoVel implementation of _StartTracking. Asks SelvoVel device to start sending updates.")]
    public class SelvoVelStartTrackingCmdExe : StartTrackingCmdExe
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
            // The flag named udp is true when either transport setting equals tcp, ignoring case.
            // A null setting compares unequal.
            bool udp = string.Compare(this.Transport, "tcp", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(this.Transport2, "tcp", StringComparison.InvariantCultureIgnoreCase) == 0;
            bool sms = string.Compare(this.Transport, "sms", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(this.Transport2, "sms", StringComparison.InvariantCultureIgnoreCase) == 0;

            if (!sms && !udp)
                throw new GateCmdException("Unsupported trasnport. Must be TCP or SMS.");

            SelvoVelBuilder oBuilder = new SelvoVelBuilder(false);
            Sentence oNmeaSen = null;
            oBuilder.Reset();
            oBuilder.SetField(0, 0x33B);

            int index = 1;
            {
                // SMS alone sends only 0x0C. Any case with TCP sends 0x0D and then 0x17, followed
                // by 1 when SMS is also set and 0 otherwise.
                if (sms && !udp)
                    oBuilder.SetField(index++, 0x0C);
                else
                {
                    oBuilder.SetField(index++, 0x0D);
                    oBuilder.SetField(index++, 0x17);
                    if (sms)
                        oBuilder.SetField(index++, 1);
                    else
                        oBuilder.SetField(index++, 0);
                }
            }
            oBuilder.SetField(index++, 0x4F);// CMD
            // Rounds up to whole steps and clamps to 0..0x3FFF so the value fits four hex digits.
            // A filter of 10 gives 13/4 = 3; a filter of -10 gives -7/4 = -1, which the lower
            // clamp raises to 0.
            int timeFiltervalue = (this.TimeFilter+3)/4; // The find cmd has a 4 second resolution.
            if (timeFiltervalue > 0x3FFF)
                timeFiltervalue = 0x3FFF;
            if (timeFiltervalue < 0)
                timeFiltervalue = 0;

            oBuilder.SetField(index++, SentenceBuilder.BuildNmeaHex(timeFiltervalue, 4));
            oBuilder.SetField(index++, 0);// API ACK Disabled
            oNmeaSen = oBuilder.ToSentence();
            this.SendToDevice(oNmeaSen.ToByteArray());
        }

    } // SelvoVelStartTrackingCmdExe
}
