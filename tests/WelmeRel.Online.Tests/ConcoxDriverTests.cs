using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ConcoxDriverTests
	{
		private static readonly Guid CONCOX_GT06 = new Guid("{A60DD3C6-F472-48a0-BFF1-0865EA719052}");
		private static readonly Guid CONCOX_GT02 = new Guid("{BD7FE85D-6B3A-49ec-966F-0C273DD9943F}");

		/// <summary>Robustel's listeners install the same default port (8821): this run moves Concox's.</summary>
		private const int PORT = 18821;

		public ConcoxDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 038: a GT06 logs in (0x01 with its IMEI in BCD) and sends an alarm report (0x16); each frame is answered
		/// with its protocol number and serial, the position is stored with the ignition and SOS its definition maps.
		/// An unknown IMEI is refused and recorded.
		/// </summary>
		[Fact]
		public void LoginAndAlarmReportAreAnsweredAndStored()
		{
			AdminPageDevices.Register("359710041234567", CONCOX_GT06);
			AdminPageDevices.MoveListener("WelmeRel.Concox.ConcoxTcpListener", PORT);
			using (TcpClient client = new TcpClient("127.0.0.1", PORT))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				AdminPageDevices.Send(stream, Frame(0x01, new byte[] { 0x03, 0x59, 0x71, 0x00, 0x41, 0x23, 0x45, 0x67 }, 1));
				Assert.Equal(Frame(0x01, new byte[0], 1), AdminPageDevices.Receive(stream, 10));

				// 2024-06-01 08:30:15, 9 satellites, 41.123456 N 2.123456 W, 36 km/h, course 200, positioned;
				// cell 214/7/0x1234/0x00ABCD; ignition on, alarm code 4 (SOS); voltage 6, GSM 4, alarm byte SOS, language.
				int iLat = (int)Math.Round(41.123456 * 1800000), iLon = (int)Math.Round(2.123456 * 1800000);
				AdminPageDevices.Send(stream, Frame(0x16, new byte[] {
					24, 6, 1, 8, 30, 15,
					0xC9, (byte)(iLat >> 24), (byte)(iLat >> 16), (byte)(iLat >> 8), (byte)iLat, (byte)(iLon >> 24), (byte)(iLon >> 16), (byte)(iLon >> 8), (byte)iLon,
					36, 0x1C, 200,
					0x09, 0x00, 214, 7, 0x12, 0x34, 0x00, 0xAB, 0xCD,
					0x22, 6, 4, 0x01, 0x02 }, 2));
				Assert.Equal(Frame(0x16, new byte[0], 2), AdminPageDevices.Receive(stream, 10));

				string strPoint = AdminPageDevices.WaitForTrackPoint(41.123456, -2.123456);
				Assert.NotNull(strPoint);
				Assert.Equal("10 200 1", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed), ' ', ROUND(heading), ' ', valid)"));
				Assert.Equal(1, Convert.ToInt32(AdminPageDevices.Field(strPoint, "WelmeRel", "Ignition")));
				Assert.Equal(1, Convert.ToInt32(AdminPageDevices.Field(strPoint, "WelmeRel", "SOS")));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", PORT))
			{
				AdminPageDevices.Send(client.GetStream(), Frame(0x01, new byte[] { 0x03, 0x59, 0x71, 0x00, 0x41, 0x99, 0x99, 0x99 }, 1));
				AdminPageDevices.AssertFailedLogin("Concox", "359710041999999");
			}
		}

		/// <summary>
		/// The other framings of 038: a GT02 (0x68 0x68, IMEI in every frame) heartbeat is answered and its position
		/// report (0x10) stored; a GT frame whose CRC does not match is dropped unanswered.
		/// </summary>
		[Fact]
		public void Gt02FramesAreHandledAndGtFrameWithBadCrcDropped()
		{
			AdminPageDevices.Register("359710041234500", CONCOX_GT02);
			AdminPageDevices.MoveListener("WelmeRel.Concox.ConcoxTcpListener", PORT);
			byte[] arrIMEI = new byte[] { 0x03, 0x59, 0x71, 0x00, 0x41, 0x23, 0x45, 0x00 };
			using (TcpClient client = new TcpClient("127.0.0.1", PORT))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				AdminPageDevices.Send(stream, Gt02Frame(arrIMEI, 0x1A, new byte[0]));
				Assert.Equal(new byte[] { 0x54, 0x68, 0x1A, 0x0D, 0x0A }, AdminPageDevices.Receive(stream, 5));

				// 2024-06-02 09:00:00, 30.5 N 120.25 E, 50 km/h, course 90, positioned, north, east.
				int iLat = (int)(30.5 * 1800000), iLon = (int)(120.25 * 1800000);
				AdminPageDevices.Send(stream, Gt02Frame(arrIMEI, 0x10, new byte[] { 24, 6, 2, 9, 0, 0,
					(byte)(iLat >> 24), (byte)(iLat >> 16), (byte)(iLat >> 8), (byte)iLat, (byte)(iLon >> 24), (byte)(iLon >> 16), (byte)(iLon >> 8), (byte)iLon,
					50, 0, 90, 0, 0, 0, 0, 0, 0, 0x07 }));
				string strPoint = AdminPageDevices.WaitForTrackPoint(30.5, 120.25);
				Assert.NotNull(strPoint);
				Assert.Equal("14 90 1", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed), ' ', ROUND(heading), ' ', valid)"));
			}

			AdminPageDevices.Register("359710041234511", CONCOX_GT06);
			using (TcpClient client = new TcpClient("127.0.0.1", PORT))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				byte[] arrLogin = Frame(0x01, new byte[] { 0x03, 0x59, 0x71, 0x00, 0x41, 0x23, 0x45, 0x11 }, 1);
				arrLogin[arrLogin.Length - 3] ^= 0x01;
				AdminPageDevices.Send(stream, arrLogin);
				Assert.False(client.Client.Poll(500000, SelectMode.SelectRead), "A frame with a bad CRC was answered");
				AdminPageDevices.Send(stream, Frame(0x01, new byte[] { 0x03, 0x59, 0x71, 0x00, 0x41, 0x23, 0x45, 0x11 }, 2));
				Assert.Equal(Frame(0x01, new byte[0], 2), AdminPageDevices.Receive(stream, 10));
			}
		}

		/// <summary>
		/// A GT230 cell tower report (0x28: date, then MCC, MNC, LAC, cell ID, RSSI) gives the cell it names.
		/// </summary>
		[Fact]
		public void Gt230CellReportGivesItsCell()
		{
			// 2024-06-01 08:30:15; cell 460/1/0x1234/0x00ABCD, RSSI 0x40; no neighbours, timing advance, language.
			WelmeRel.Concox.ConcoxGTBase report = WelmeRel.Concox.ConcoxGTParser.CreateBase(new WelmeRel.Concox.ConcoxGTPackage(Frame(0x28, new byte[] {
				24, 6, 1, 8, 30, 15, 0x01, 0xCC, 1, 0x12, 0x34, 0x00, 0xAB, 0xCD, 0x40, 0xFF, 0x00, 0x02 }, 3)));
			Assert.Equal("460 1 4660 43981", string.Format("{0} {1} {2} {3}", report.Status["MCC"], report.Status["MNC"], report.Status["LAC"], report.Status["CellID"]));
		}

		/// <summary>
		/// A GT02 frame as ConcoxGT02Parser reads it: 0x68 0x68, length (from the power byte to the end of the
		/// content), power, GSM signal, IMEI (8 BCD bytes), serial number, protocol number, content, CR LF.
		/// </summary>
		private static byte[] Gt02Frame(byte[] arrIMEI, byte bProtocol, byte[] arrContent)
		{
			List<byte> lst = new List<byte> { 0x68, 0x68, (byte)(arrContent.Length + 13), 0x06, 0x04 };
			lst.AddRange(arrIMEI);
			lst.AddRange(new byte[] { 0x00, 0x01, bProtocol });
			lst.AddRange(arrContent);
			lst.AddRange(new byte[] { 0x0D, 0x0A });
			return lst.ToArray();
		}

		/// <summary>
		/// A GT frame as ConcoxGTParser reads it: 0x78 0x78, length (protocol number to CRC), protocol number, content,
		/// serial number, CRC-ITU over length to serial, CR LF. Without content it is the server's answer.
		/// </summary>
		private static byte[] Frame(byte bProtocol, byte[] arrContent, int iSerial)
		{
			List<byte> lst = new List<byte> { 0x78, 0x78, (byte)(arrContent.Length + 5), bProtocol };
			lst.AddRange(arrContent);
			lst.Add((byte)(iSerial >> 8));
			lst.Add((byte)iSerial);
			int iCrc = 0xFFFF;
			for (int i = 2; i < lst.Count; i++)
			{
				iCrc ^= lst[i];
				for (int j = 0; j < 8; j++)
				{
					iCrc = (iCrc & 1) != 0 ? (iCrc >> 1) ^ 0x8408 : iCrc >> 1;
				}
			}
			iCrc ^= 0xFFFF;
			lst.AddRange(new byte[] { (byte)(iCrc >> 8), (byte)iCrc, 0x0D, 0x0A });
			return lst.ToArray();
		}
	}
}
