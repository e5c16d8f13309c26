using System;
using System.Net.Sockets;
using System.Text;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class SelvoVelDriverTests
	{
		public SelvoVelDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 084: an EvleTec RX-8 sends reports on TCP 6082 (header "IMEI,HB", message 1 with its position and event bits,
		/// message 2 with satellites and voltages), first with no event; it logs in and the position is stored with its
		/// low battery mapped. A
		/// queued _PollPosition arrives in the SelvoVel form ("05*" prefix, fields 0x33B and 0x0B, CR). An R9 Pro sends a
		/// Rover9 history record over UDP (the listener its App.config port turned on). An unknown IMEI is recorded.
		/// </summary>
		[Fact]
		public void Rx8ReportIsStoredAndPollArrives()
		{
			DateTime dtUtc = DateTime.UtcNow;
			string strTimeBefore = dtUtc.AddSeconds(-1).ToString("yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
			string strTime = dtUtc.ToString("yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
			WelmeRel.Online.Directory.Device dev = DirectoryDevices.Register("WelmeRel.SelvoVel.RX8DeviceDefinition", "353463123456789");
			using (TcpClient client = new TcpClient("127.0.0.1", 6082))
			{
				NetworkStream stream = client.GetStream();
				// First without events, then with low battery (event bit 0x00010000).
				DirectoryDevices.Send(stream, "353463123456789,HB\r\n" +
					"1," + strTimeBefore + ",A,5536.0000N,01300.2280E,12.5,90,1.2,0000000021\r\n");
				DirectoryDevices.WaitForDevicePosition("353463123456789", 55.6, 13.0038);
				DirectoryDevices.Send(stream, "353463123456789,HB\r\n" +
					"1," + strTime + ",A,5536.3000N,01300.2280E,12.5,90,1.2,0001000021\r\n" +
					"2," + strTime + ",9,25,12.6,4.1,3600\r\n");
				string strPoint = DirectoryDevices.WaitForPosition(55.605, 13.0038);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "Low Battery"));
				Assert.Equal("6.43 90 25", DirectoryDevices.PointValue(strPoint, "CONCAT(ROUND(ground_speed, 2), ' ', ROUND(heading), ' ', ROUND(altitude))"));

				DirectoryDevices.Queue(new PollPosition(new ROUTE("device", dev.ID.ToString(), "tcp"), "tcp", null));
				Assert.Equal("05*827,11,0\r", DirectoryDevices.ReadUntil(stream, "\r"));
			}

			DirectoryDevices.Register("WelmeRel.SelvoVel.R9ProDeviceDefinition", "353463123450002");
			using (UdpClient client = new UdpClient())
			{
				// Time (hour, minute, second), 5536.6000 N 01300.6000 E, 12.5 kn, heading 90, date (day, month, year);
				// second 30 (a letter) of the minute before: no later test finds a position of the future stored as the latest.
				DateTime dt = dtUtc.AddSeconds(30 - dtUtc.Second).AddMinutes(-1);
				byte[] arrData = Encoding.ASCII.GetBytes(Rover9Record(dt, "55366000"));
				client.Send(arrData, arrData.Length, "127.0.0.1", 6082);
				DirectoryDevices.WaitForDevicePosition("353463123450002", 55.61, 13.01);
				Assert.Equal(dt.ToString("HH:mm:ss"), ((DateTime)DirectoryDevices.Scalar("SELECT time_stamp FROM device WHERE imei = ?", "353463123450002")).ToString("HH:mm:ss"));

				// Two records in one datagram (5536.9000 N, then 5537.2000 N): both are read.
				arrData = Encoding.ASCII.GetBytes(Rover9Record(dt.AddSeconds(1), "55369000") + Rover9Record(dt.AddSeconds(2), "55372000"));
				client.Send(arrData, arrData.Length, "127.0.0.1", 6082);
				DirectoryDevices.WaitForDevicePosition("353463123450002", 55.62, 13.01);
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 6082))
			{
				DirectoryDevices.Send(client.GetStream(), "353463199999999,HB\r\n1," + strTime + ",A,5536.3000N,01300.2280E,12.5,90,1.2,0000000021\r\n");
				DirectoryDevices.WaitForFailedLogin("SelvoVel", "tcp", "353463199999999");
			}
		}

		/// <summary>
		/// 084: an EvleTec RV-8 (product code 5401..) sends two reports in one write; the parser reads both as RV-8
		/// reports, the last too, whose header the first call read.
		/// </summary>
		[Fact]
		public void Rv8ReportsInOneWriteAreReadAsRv8()
		{
			WelmeRel.SelvoVel.EvleTecRX8Parser parser = new WelmeRel.SelvoVel.EvleTecRX8Parser();
			parser.Write("353463123456790,540100\r\n1,240315123045,A,5536.0000N,01300.2280E,12.5,90,1.2,0100000021\r\n" +
				"353463123456790,540100\r\n1,240315123046,A,5536.3000N,01300.2280E,12.5,90,1.2,0100000021\r\n");
			Assert.IsType<WelmeRel.SelvoVel.EvleTecRV8Report>(parser.NextReport());
			Assert.IsType<WelmeRel.SelvoVel.EvleTecRV8Report>(parser.NextReport());
			Assert.Null(parser.NextReport());
		}

		/// <summary>A Rover9 history record of the R9 Pro at the time and latitude (ddmmmmmm), 01300.6000 E.</summary>
		private static string Rover9Record(DateTime dt, string strLatitude)
		{
			return "353463123450002," + Rover9(dt.Hour) + Rover9(dt.Minute, true) + Rover9(dt.Second, true) + strLatitude +
				"01300600000125090" + Rover9(dt.Day) + Rover9(dt.Month) + Rover9(dt.Year - 2000) + ",\r";
		}

		/// <summary>
		/// A number of a Rover9 time or date as SelvoVelTrackPointHistory reads it: '0' + n, and a minute or second
		/// from 10 on ('A') 7 more.
		/// </summary>
		private static char Rover9(int n, bool bMinSec = false)
		{
			return (char)(bMinSec && n >= 10 ? '0' + 7 + n : '0' + n);
		}
	}
}
