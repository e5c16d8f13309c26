/*
 * Listens for Sierra datagrams over UDP and routes each one to the connection of the device that
 * sent it. FindConnection extracts a device identifier by trying the NMEA $DEVID report, then
 * TAIP, then MTP, and looks up the connection by that identifier. New connections get a
 * SierraProtocol through SierraUdpConnection.
 */
using WelmeRel.Online.Net.Udp;
using System;
using System.Net;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using Privitix.Taip;
using WelmeRel.Online.Directory;
using NLog;

namespace WelmeRel.Sierra
{
    [Loadable(Installable = true, Description = "Sierra MP7XX Protocol over UDP")]
    public class SierraUdpListener : UdpNmeaListener
    {
        protected override UdpConnection FindConnection(IPEndPoint remoteEP, byte[] arrDatagram)
        {
            UdpConnection conn = null;
            string strID = null;
            // Sierra NMEA protocol
            if (strID == null && SierraNmeaReport.IsDEVID(arrDatagram))
            {
                SierraNmeaReport report = new SierraNmeaReport(arrDatagram);
                strID = report.DEVID;
            }

            // TAIP
            if (strID == null && arrDatagram.Length > 0 && arrDatagram[0] == 0x3E)
            {
                TaipParser parser = new TaipParser();
                parser.Write(arrDatagram);
                TaipSentence sentence = parser.NextSentence() as TaipSentence;
                if (sentence != null)
                {
                    strID = sentence.VehicleID;
                }
            }
            
            // MTP
            if (strID == null)
            {                               
                // A fresh parser is used, so identifying the sender consumes no data from any
                // connection's own MTP parser; only the first packet is examined.
                MtpParser parser = new MtpParser();
                parser.Write(arrDatagram, 0, arrDatagram.Length);
                MtpPacket packet = parser.NextPacket();
                // Succeeded in extracting a packet?
                if (packet != null)
                {
                    try
                    {
                        // A lookup failure is swallowed, which leaves strID null and the datagram
                        // unmatched.
                        Device dev = new Device();
                        dev.LoadByPartialImeiAndProtocol(packet.DeviceID.ToString(), "Sierra");
                        strID = dev.IMEI;
                    }
                    catch (Exception) { }                    
                }
            }
            if( strID != null )
            {
                conn = this.FindConnection(strID) as UdpConnection;                
            }
            // Null when no identifier could be extracted.
            return conn;
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new SierraUdpConnection(wrapper);
        }

        protected override void OnStart()
        {
            // A protocol instance with no connection is made only to call InstallProtocol before
            // the base listener starts.
            SierraProtocol protocol = new SierraProtocol(null);
            protocol.InstallProtocol();
            base.OnStart();
        }

        public override string ProtocolID
        {
            get { return "Sierra"; }
        }

        public override void Install(LoadableType typeInfo)
        {
            // Base class configures the server socket
            base.ServerPort = 8002;
            // Port and Enabled are assigned before base.Install runs.
            this.Enabled = true;
            base.Install(typeInfo);
        }
    }

}
