using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Net.Sockets;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class CydaTroDriverTests
	{
		public CydaTroDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 085: an IntelliTrac X8 sends an ASCII report on TCP 20085 (unit ID, time, longitude, latitude, km/h, heading,
		/// altitude, satellites, report ID, inputs, outputs, CR LF); it logs in by its unit ID and its position is
		/// stored. A queued _PollPosition arrives as "$ST+GETPOSITION=0000" (the default device password). An unknown unit
		/// ID is recorded as a failed login.
		/// </summary>
		[Fact]
		public void AsciiReportIsStoredAndPollArrives()
		{
			WelmeRel.Online.Directory.Device dev = DirectoryDevices.Register("WelmeRel.CydaTro.X8DeviceDefinition", "1012345678");
			string strTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			using (TcpClient client = new TcpClient("127.0.0.1", 20085))
			{
				NetworkStream stream = client.GetStream();
				DirectoryDevices.Send(stream, "1012345678," + strTime + ",14.155900,57.782600,36,180,120,7,1,3,0\r\n");
				DirectoryDevices.WaitForDevicePosition("1012345678", 57.7826, 14.1559);

				DirectoryDevices.Queue(new PollPosition(new ROUTE("device", dev.ID.ToString(CultureInfo.InvariantCulture), "tcp"), "tcp", null));
				Assert.Equal("$ST+GETPOSITION=0000\r\n", DirectoryDevices.ReadUntil(stream, "\r\n"));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 20085))
			{
				DirectoryDevices.Send(client.GetStream(), "1099999999," + strTime + ",14.155900,57.782600,36,180,120,7,1,3,0\r\n");
				DirectoryDevices.WaitForFailedLogin("CydaTro", "tcp", "1099999999");
			}
		}

		/// <summary>
		/// 085, CAREU family: a U1 sends binary position reports on TCP 20085 (ignition off, then on); each is
		/// acknowledged with its transaction ID and the last position is stored with the ignition the definition maps. A
		/// queued _PollPosition arrives as an AT command frame (AT$GETPDS). A Garmin packet of 300 bytes tunnelled to the
		/// unit arrives in an AT$SNDGA frame whose two-byte length counts all 309 bytes.
		/// </summary>
		[Fact]
		public void BinaryReportIsAcknowledgedAndPollArrivesAsAtFrame()
		{
			WelmeRel.Online.Directory.Device dev = DirectoryDevices.Register("WelmeRel.CydaTro.U1DeviceDefinition", "356173061234564");
			DateTime dtUtc = DateTime.UtcNow;
			using (TcpClient client = new TcpClient("127.0.0.1", 20085))
			{
				NetworkStream stream = client.GetStream();
				Send(stream, Report(1, 356173061234564, dtUtc.AddSeconds(-1), 5840000, 0));
				Assert.Equal(new byte[] { 0, 1, 0x07, 0x00, 0x00, 0x01, 0x01 }, DirectoryDevices.Read(stream, 7));
				Send(stream, Report(2, 356173061234564, dtUtc, 5841234, 1));
				Assert.Equal(new byte[] { 0, 2, 0x07, 0x00, 0x00, 0x01, 0x01 }, DirectoryDevices.Read(stream, 7));

				string strPoint = DirectoryDevices.WaitForPosition(58.41234, 15.62346);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "Ignition"));

				DirectoryDevices.Queue(new PollPosition(new ROUTE("device", dev.ID.ToString(CultureInfo.InvariantCulture), "tcp"), "tcp", null));
				byte[] arrFrame = DirectoryDevices.Read(stream, 15);
				Assert.Equal(new byte[] { 0x01, 0x00, 0x00, 9 }, new byte[] { arrFrame[2], arrFrame[3], arrFrame[4], arrFrame[5] });
				Assert.Equal("AT$GETPDS", Encoding.ASCII.GetString(arrFrame, 6, 9));

				byte[] arrGarmin = new byte[300];
				arrGarmin[0] = 0x10;
				NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetIncomingConnections(dev)[0].Protocol.TunnelToDevice(arrGarmin);
				arrFrame = DirectoryDevices.Read(stream, 6 + 309);
				Assert.Equal(new byte[] { 0x01, 0x00, 1, 309 - 256 }, new byte[] { arrFrame[2], arrFrame[3], arrFrame[4], arrFrame[5] });
				Assert.Equal("AT$SNDGA=", Encoding.ASCII.GetString(arrFrame, 6, 9));
			}
		}

		/// <summary>
		/// A binary position report as CydaTroBinaryReport reads it: transaction ID, type 0x00, direction 0x02 (from the
		/// unit), IMEI (8), message ID 1, length of the 45 bytes that follow; time, latitude and longitude (1e-5 degrees),
		/// altitude (3), speed and heading (0.1), odometer, HDOP, satellites, the status (ignition bit 0), engine and
		/// motion, two analog inputs (mV), GPS time, 5 more bytes.
		/// </summary>
		private static byte[] Report(int iTransactionID, long lIMEI, DateTime dtUtc, int iLatitude, byte bIgnition)
		{
			List<byte> lst = new List<byte> { (byte)(iTransactionID >> 8), (byte)iTransactionID, 0x00, 0x02 };
			for (int i = 7; i >= 0; i--)
			{
				lst.Add((byte)(lIMEI >> (8 * i)));
			}
			lst.AddRange(new byte[] { 0, 1, 0, 45 });
			byte[] arrTime = { (byte)(dtUtc.Year - 2000), (byte)dtUtc.Month, (byte)dtUtc.Day, (byte)dtUtc.Hour, (byte)dtUtc.Minute, (byte)dtUtc.Second };
			lst.AddRange(arrTime);
			lst.AddRange(new byte[] { (byte)(iLatitude >> 24), (byte)(iLatitude >> 16), (byte)(iLatitude >> 8), (byte)iLatitude });
			lst.AddRange(new byte[] { 0x00, 0x17, 0xD6, 0xEA }); // 1562346: 15.62346
			lst.AddRange(new byte[] { 0, 0, 95, 0, 120, 0x03, 0x84, 0, 0, 0, 0, 12, 8, 0, bIgnition, 0x01, 0x30, 0xD4, 0x0F, 0xA0 });
			lst.AddRange(arrTime);
			lst.AddRange(new byte[5]);
			return lst.ToArray();
		}

		private static void Send(NetworkStream stream, byte[] arrData)
		{
			stream.Write(arrData, 0, arrData.Length);
		}
	}
}
