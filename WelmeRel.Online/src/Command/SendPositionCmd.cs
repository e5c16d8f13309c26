/*
 * Receives exactly one FRPOS position from a device and turns it into a gate message. Begin reads
 * a track recorder ID and a validity flag from the command parameters and requires Nmea parameters
 * with one sentence. DoProcessSentence keeps that FRPOS. Commit builds the track point, then
 * routes it or updates the current state depending on the ID, and echoes valid points as RMC.
 */
using WelmeRel.Online.Message;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using Privitix.Geo;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Receives one position update")]
    public class SendPositionCmd : IncomingCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private bool m_bValid = true;
        private int m_iTrackRecorderID = 0;

        private FRPOS m_frpos = null;

        public override void Begin()
        {
            string strID = FRCMD.GetParameter(0);
            m_iTrackRecorderID = 0;
            // An unparsable ID is only logged at Info level. TryParse leaves it at 0, so the
            // position is still routed normally.
            if (!int.TryParse(strID, out m_iTrackRecorderID))
                m_nlog.Info("Failed to parse track recorder id: '{0}'", strID);

            string strValid = FRCMD.GetParameter(1);
            // A missing parameter 1 counts as valid, so a command with one parameter yields
            // m_bValid true.
            m_bValid = strValid != null ? Parser.ParseNmeaBool(strValid) : true;           

            // This check runs after the parameters are read, so an unparsable ID is logged before
            // it throws.
            if (!(FRCMD.ParameterType == ParameterType.Nmea && FRCMD.SentenceCount == 1))
                throw new GateCmdException("Sentence count must be 1 and type must be Nmea.");
        }

        public override void Commit()
        {            
            if (m_frpos != null)
            {
                TrackPoint tp = m_frpos.TrackPoint;

                if (!m_bValid)
                    tp = new TrackPoint(tp.Position, tp.Velocity, tp.UTC, m_bValid);


                // IDs of 0 and above route a new message, while -2 clears the track recorder and
                // updates instead of routing. -1 and other negative IDs do neither, but a valid
                // point is still echoed.
                if (m_iTrackRecorderID >= 0)
                {
                    GateMessageWriter gMsg = ((WelmeRelProtocol)NmeaConnection.Protocol).ReuseWriter(tp);
                    NmeaConnection.Protocol.AddDefaultMessageFields(gMsg);
                    NmeaConnection.RouteGateMessage(gMsg);
                }
                else if (m_iTrackRecorderID == -2)//Override current state.
                {
                    GateMessageWriter gMsg = ((WelmeRelProtocol)NmeaConnection.Protocol).ReuseWriter(tp);
                    gMsg.SetTrackRecorder(null);
                    NmeaConnection.Protocol.AddDefaultMessageFields(gMsg);
                    NmeaConnection.UpdateGateMessage(gMsg);
                }

                //RMC as response, if it's a valid trackpoint.
                if (tp.Valid)
                {
                    RMC rmc = new RMC(tp);
                    RouteSentence(rmc.ToSentence());
                }

                base.Commit();
            }
            else
                throw new GateCmdException("No FRPOS sentence received after _SendPosition");
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Any sentence other than FRPOS throws. A second FRPOS would replace the first, though
            // Begin allows only one sentence.
            if (FRPOS.IsFRPOS(sentence))
                m_frpos = new FRPOS(sentence);
            else
                throw new GateCmdException("No FRPOS sentence received after _SendPosition");
        }

        public override void Rollback()
        {
        }

        public override string Name
        {
            get
            {
                return "_SendPosition";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }
    }
}
