/*
 * Takes raw bytes from the device, writes them into a parser and drains every packet it yields,
 * logging the connection in by the parser's IMEI. The packets are sorted by UTC timestamp and each
 * one's track point and status are passed on in that order. Finally, any acknowledgement the
 * parser builds is logged and sent back to the device.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net.Sockets;

using WelmeRel.Online.Net;

#endregion

namespace WelmeRel.Jalterex
{
    public class TelUdpProtocol : TelProtocol
    {
        #region Private Fields

        /// <summary>
        /// Held per protocol instance, so parser state, including its IMEI, carries from one call
        /// to the next.
        /// </summary>
        private TelUdpParser m_parser = new TelUdpParser(); 

        #endregion

        #region Constructors

        public TelUdpProtocol(NmeaConnection nmeaConn)
            : base(nmeaConn)
        {
        }

        #endregion

        #region Public Methods

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            if (m_nlog.IsDebugEnabled)
            {
                LogBinary("From Device:", arrData);
            }

            //Write the received data into the parser
            m_parser.Write(arrData);

            //Retrieve the TelPackets in memory
            List<TelPacket> allTelPackets = new List<TelPacket>();
            TelPacket packet;
            // NextPacket returning null ends the loop.
            while ((packet = m_parser.NextPacket()) != null)
            {
                // Runs once per packet, so with no packets there is no login.
                NmeaConnection.Login("imei", m_parser.IMEI, null);
                allTelPackets.Add(packet);
            }

            //now, sort the TelPackets to the UTC timestamp, so that the parsing will follow the time sequence
            allTelPackets.Sort(
                delegate(TelPacket x, TelPacket y)
                {
                    // Ascending by UTC; List.Sort is not stable, so packets with equal timestamps
                    // may swap order.
                    return x.TrackPoint.UTC.CompareTo(y.TrackPoint.UTC);
                }
            );

            //process each TelPacket 
            foreach (TelPacket telPacket in allTelPackets)
            {
                packet = telPacket;

                m_nlog.Info("Jalterex data: {0}", packet);

                JalterexToWelmeRel(packet.TrackPoint, packet.Status);
            }

            //acknowledge the received data
            byte[] ack = m_parser.GetACK();
            // The acknowledgement is sent only after every packet has been processed; a null ack
            // sends nothing.
            if(ack != null)
            {
                LogBinary("ACK:", ack);
                NmeaConnection.ProtocolToDevice(ack);
            }
        } 

        #endregion
    }
}
