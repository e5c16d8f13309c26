using System;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Net;
using NLog;
using WelmeRel.Online;
using WelmeRel.Online.Directory;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroProtocol : Protocol
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private VelvoTroParser m_parser = new VelvoTroParser();
		public VelvoTroProtocol(NmeaConnection conn)
			: base(conn)
		{
		}

		public override void TranslateFromDevice(ProviderMessage msg)
		{
			// SMS messages identify the device by the sender's number, not by a unit ID.
			NmeaConnection.Login("msisdn", msg.ClientAddress, null);
			ProcessPendingCommand(msg.Message);
		}

		public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
		{
			byte[] arrChunk = new byte[iLength];
			Array.Copy(arrData, iStart, arrChunk, 0, iLength);
			m_parser.Write(arrChunk);
			VelvoTroMsg msg = null;
			// Drains complete frames until NextMsg returns null. Frames still buffered after that
			// wait for the next chunk.
			while ((msg = m_parser.NextMsg()) != null)
			{
				// Login happens only while the connection has no session, from the first message
				// that carries a unit ID.
				if (msg.UnitID != null && NmeaConnection.Session == null)
				{
					if (msg is VelvoTroMsgPresentation)
					{
						try
						{
							//	Check that the UnitID really is an IMEI. 
							//	Operational modes or application modes are required sent an ok after the unit ID when using text presentation mode

							Device dev = new Device();
							// A presentation unit ID is used for login only if a device loads by
							// it as an IMEI. Any exception skips the login.
							dev.LoadByIMEI(msg.UnitID);

							NmeaConnection.Login("imei", msg.UnitID, null);
						}
						catch (Exception)
						{
							//UnitId probably was not an IMEI
						}
					}
					else
					{
						NmeaConnection.Login("imei", msg.UnitID, null);
					}
				}

				if (NmeaConnection.Session != null)
				{
					ProcessPendingCommand(msg);

					TrackPoint tp = msg.TrackPoint;
					// A point without a fix time takes the device's last known time, or the
					// current UTC time if that is also unset.
					if (tp != null && tp.UTC == DateTime.MinValue)
					{
						DateTime d = NmeaConnection.Device.TrackPoint.UTC;
						if (d == DateTime.MinValue)
							d = DateTime.UtcNow;
						tp = new TrackPoint(tp.Position, tp.Velocity, d, tp.Valid);
					}

					//	Process tag and data and fill track info
					ToWelmeRel(tp, msg.Status);
				}
				else
				{
					// Connections without a session get 300000 ms before they are closed.
					NmeaConnection.TimeoutBeforeKill = 300000;	//	Increased from 30 seconds to 5 minutes
				}
			}
		}

		public override string StringID
		{
			get { return "VelvoTro"; }
		}

		public static byte[] WrapData(byte[] arrData, int iSeqNum)
		{
			// Wrap raw data into a VelvoTro message
			byte[] arrMsg = new byte[arrData.Length + 6];

			// The inner header is the sequence number, the data length and a checksum over the
			// data only, two bytes each, followed by the data.
			VelvoTroBuilder.BuildUShort(iSeqNum, arrMsg, 0);							//	Sequence number
			VelvoTroBuilder.BuildUShort(arrData.Length, arrMsg, 2);					//	Length of Data
			int iChecksum = VelvoTroParser.CalculateCheckSum(arrData, 0, arrData.Length);	//	Perform checksum
			VelvoTroBuilder.BuildUShort(iChecksum, arrMsg, 4);
			for (int i = 0; i < arrData.Length; ++i)
			{
				arrMsg[i + 6] = arrData[i];
			}

			// Calculate number of additional bytes needed by escaping
			int i2 = VelvoTroBuilder.EscapeLength(arrMsg);
			// The frame is 0x02, command type 49, the escaped header and data, then 0x03.
			byte[] retVal = new byte[i2 + 3];
			retVal[0] = 0x02;
			retVal[1] = 49;
			VelvoTroBuilder.Escape(arrMsg, retVal, 2);
			retVal[retVal.Length - 1] = 0x03;

			return retVal;
		}
	}
}
