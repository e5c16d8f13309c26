using System;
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
			WelmeRel.Online.Directory.Device dev = Group3Devices.Register("WelmeRel.CydaTro.X8DeviceDefinition", "1012345678");
			string strTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			using (TcpClient client = new TcpClient("127.0.0.1", 20085))
			{
				NetworkStream stream = client.GetStream();
				Group3Devices.Send(stream, "1012345678," + strTime + ",14.155900,57.782600,36,180,120,7,1,3,0\r\n");
				Group3Devices.WaitForDevicePosition("1012345678", 57.7826, 14.1559);

				Group3Devices.Queue(new PollPosition(new ROUTE("device", dev.ID.ToString(CultureInfo.InvariantCulture), "tcp"), "tcp", null));
				Assert.Equal("$ST+GETPOSITION=0000\r\n", Group3Devices.ReadUntil(stream, "\r\n"));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 20085))
			{
				Group3Devices.Send(client.GetStream(), "1099999999," + strTime + ",14.155900,57.782600,36,180,120,7,1,3,0\r\n");
				Group3Devices.WaitForFailedLogin("CydaTro", "tcp", "1099999999");
			}
		}
	}
}
