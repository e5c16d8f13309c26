/*
 * Decodes tracker data from any connection type. It accepts ASCII sentences or binary packets,
 * logs the device in by IMEI, runs pending commands, forwards track points through ToWelmeRel and
 * sends acknowledgements. m_bIsBinary and m_bIsAscii decide which decoder receives a chunk, and
 * each decoder clears the other's flag after handling a report. m_bAckSent keeps a run of SOS
 * reports from being answered more than once.
 */
using System;
using System.Text;
using WelmeRel.Online.Net;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online;
using System.Net.Sockets;
using WelmeRel.Online.Directory;

namespace WelmeRel.Holux
{
	public class HoluxProtocol : Protocol
	{ 
		
		#region Fields
		static Logger m_nlog = LogManager.GetCurrentClassLogger();		
		HoluxBinaryParser m_binaryParser = new HoluxBinaryParser();
		HoluxParser       m_asciiParser  = new HoluxParser();
		bool              m_bIsBinary    = false;
		bool              m_bIsAscii     = false;
		/// <summary>
		/// Set once an SOS acknowledgement has been attempted. It is cleared by the next non-SOS
		/// event, so a later SOS is acknowledged again.
		/// </summary>
		bool              m_bAckSent     = false;
		#endregion
		
		public HoluxProtocol(NmeaConnection conn)
			: base(conn)
		{
		}
		

		/// <summary>
		/// MessageToEvent
		/// </summary>
		/// <param name="arrData"></param>
		/// <param name="iStart"></param>
		/// <param name="iLength"></param>
		public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
		{			
			// While both flags are false, as after construction, each chunk goes to the ASCII
			// decoder first and then to the binary decoder.
			if (!m_bIsBinary)
				m_HoluxAscii(arrData, iStart, iLength);

			if (!m_bIsAscii)
				m_HoluxBinary(arrData, iStart, iLength);
		}

		private void m_HoluxAscii(byte[] arrData, int iStart, int iLength)
		{
			m_asciiParser.Write(arrData, iStart, iLength);		
		
			HoluxSentence hs = null;
			// Drains every sentence the parser can return now; a null result ends the loop. The
			// cast relies on HoluxParser.CreateSentence producing HoluxSentence objects.
			while ((hs = (HoluxSentence)m_asciiParser.NextSentence()) != null)
			{
				m_nlog.Info("Holux: {0}", hs);
				
				HoluxBase report = null;
				
				// Event reports are checked before status reports, which need exactly three
				// fields. A sentence that is neither is logged and then ignored.
				if (EventReporting.IsEventReporting(hs))
				{
					report = new EventReporting(hs);	
				}
				else if (StatusReporting.IsStatusReporting(hs))
				{
					report = new StatusReporting(hs);				
				}
	
				if (report != null)
				{
					// Login
					NmeaConnection.Login("IMEI",report.IMEI,null); // No password used					
					// Login happens before pending commands and forwarding, so both act on the
					// device named by this report's IMEI.
					ProcessPendingCommand(hs);
					
					// Order per report: forward the data, then send the OK reply (TCP and
					// Tracker005DeviceDefinition only), then send the SOS acknowledgement.
					ToWelmeRel(report.TrackPoint, report.Status);
					m_AckOK();
					m_AckSOS(report.EventType);

					// Reset telling what is sent to us
					m_bIsBinary = false;
				}
			}			
		}

		private void m_HoluxBinary(byte[] arrData, int iStart, int iLength)
		{
			StringBuilder strOneRow = new StringBuilder();
			// Builds a log line with one "0xHH," entry per byte of arrData, e.g. bytes 36 and 65
			// give "0x24,0x41,".
			for(int index = 0; index < arrData.Length; index++)
			{
				strOneRow.AppendFormat("0x{0:X2}",arrData[index]);
				strOneRow.Append(",");	
			}
			
			m_nlog.Info(strOneRow);
			
			m_binaryParser.Write(arrData, iStart, iLength);

			HoluxBinaryBase hbr = null;
			while ((hbr = m_binaryParser.NextSentence()) != null)
			{
				// Logs in by IMEI only when no user is attached yet. The ASCII path, by contrast,
				// logs in on every report.
				if (NmeaConnection.GateUser == null)
				{
					// Set the IMEI as username if we received event data before configuration
					NmeaConnection.Login("IMEI", hbr.IMEI.ToString(), null); // No password used	
				}

				ProcessPendingCommand(hbr);

				// A report is dropped, with a connection-info notice, only when its event type is
				// Unknown and it has no track point or a UTC year of 2000 or earlier. For example,
				// an Unknown report from year 2000 is skipped, but the same report from 2001 is
				// forwarded. Any known event type is forwarded.
				if ((hbr.EventType == HoluxEventType.Unknown) && ((hbr.TrackPoint == null) || (hbr.TrackPoint.UTC.Year <= 2000)))
				{
					m_nlog.Info("Holux EventType is Unknown and time stamp is old. Report is ignored.");
					NmeaConnection.TriggerConnectionInfo(this, "Holux EventType is Unknown and time stamp is old. Report is ignored.");
				}
				
				else
					ToWelmeRel(hbr.TrackPoint, hbr.Status);
				
			
				// OK is attempted only when m_binaryParser.BetweenPackets is true. m_AckOK then
				// applies its own transport and model checks.
				if (m_binaryParser.BetweenPackets)
					m_AckOK();
			
				m_AckSOS(hbr.EventType);
			
				// Reset telling what is sent to us
				m_bIsAscii = false;
			}	
		}
		
		/// <summary>
		/// The first SOS in a run sends "#12345,SOS,0*" over the device's outgoing "sms"
		/// connection, and repeats send nothing until a non-SOS event resets m_bAckSent. A send
		/// exception is logged and swallowed, and m_bAckSent is still set, so the next SOS does not
		/// retry.
		/// </summary>
		private void m_AckSOS(HoluxEventType et)
		{
			// If SOS has been sent, negative acknowledgement
			if (et == HoluxEventType.SOS)
			{
				if (!m_bAckSent)
				{
					WelmeRel.Online.NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
			
					NmeaConnection conn = app.GetOutgoingConnection(NmeaConnection.Device, "sms", NmeaConnection.GateUser);
					ASCIIEncoding asciiEncoding = new ASCIIEncoding();
					
					byte[] arrBytes = asciiEncoding.GetBytes("#12345,SOS,0*");
					try
					{
						conn.ProtocolToDevice(arrBytes);
					}
					catch(Exception ex)
					{
						m_nlog.ErrorException(ex.GetType().ToString(), ex);
					}
					
				}
				
				m_bAckSent = true;
			}
			else
			{
				m_bAckSent = false;
			}
		}
		
		/// <summary>
		/// Replies "OK" only when the connection transport is "tcp" and the device definition is a
		/// Tracker005DeviceDefinition. Every other combination gets no reply.
		/// </summary>
		private void m_AckOK()
		{
			if (NmeaConnection.Transport == "tcp")
			{
				DeviceDefinition dd = NmeaConnection.Device.DeviceDefinition;
				
				if (dd is Tracker005DeviceDefinition)
				{
					m_nlog.Info("OK sent to tracker");
					NmeaConnection.ProtocolToDevice("OK");	
				}
			}
		}

		#region Overrides
		public override string StringID
		{
			get
			{
				return "Holux";
			}
		}
		#endregion
	}
}
