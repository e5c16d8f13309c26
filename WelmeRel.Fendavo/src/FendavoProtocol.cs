using System;

using Privitix.Nmea;
using Privitix.Geo;

using WelmeRel.Online.Net;

namespace WelmeRel.Fendavo
{
    /// <summary>
    /// An implementation of Protocol specific to the Fendavo devices' specification
    /// </summary>
    public class FendavoProtocol : PoolProtocol
    {
        private FendavoParser m_parser = new FendavoParser();

        public FendavoProtocol(NmeaConnection nmeaConn)
            : base(nmeaConn)
        {
        }
        
        /// <summary>
        /// The whole array is written to the parser; iStart and iLength are not used.
        /// </summary>
        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            FendavoReport report = null;

            // Bytes are buffered first so that several packets in one read, or one packet split
            // over reads, are all handled by the loop.
            m_parser.Write(arrData);

            try
            {
                //Get next report and pass its TrackPoint on to WelmeRel
                while ((report = m_parser.NextReport()) != null)
                {
                    //Check if there's pooling information command on the report
                    if (PoolLogin(report.ToByteArray(), report.DeviceSerialNumber)) return;

                    if (report.HasTrackPoint)
                    {
                        base.ToWelmeRel(report.TrackPoint, report.Status);
                    }

                    //Ack back to device if there's any command requiering that
                    if (report.GetAck() != null)
                    {
                        // Only login reports produce an ack; position reports return null here.
                        NmeaConnection.ProtocolToDevice(report.GetAck());
                    }

                    // Check if there is pending command
                    ProcessPendingCommand(report);

                }
            }
            catch (Exception ex)
            {
                // Errors from parsing or forwarding are rethrown as a FormatException.
                throw new FormatException("Could not parse message", ex);
            }
        }

        public override string StringID
        {
            get { return "Fendavo"; }
        }

        public override Privitix.Nmea.IPoolParser PoolParser
        {
            get { return m_parser; }
        }
    }
}
