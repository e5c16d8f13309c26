using System;
using System.Globalization;
using System.Net.Sockets;
using Privitix.Nmea;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class BelroVelDriverTests
	{
		private const string IMEI = "359587010124900";

		public BelroVelDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 092/093: a TZ-AVL09 on TCP 7700 sends "$$" reports (fields by "|": "$$", length and IMEI; alarm type and
		/// RMC; DOPs; the status digits; the clock; ...), first a plain one, then an SOS alarm (01); it logs in and the
		/// position is stored with the SOS its definition maps. A queued _TakePicture (093) arrives as
		/// "*000000,210,1#" (default password, camera 1); the unit's picture chunk ("$V", IMEI, picture number, packet
		/// count, sequence 001, time and position, data, "#") is saved by the camera part and completes the command. An
		/// unknown IMEI is recorded.
		/// </summary>
		[Fact]
		public void ReportIsStoredAndPictureTaken()
		{
			WelmeRel.Online.Directory.Device dev = DirectoryDevices.Register("WelmeRel.BelroVel.TZAVL09DeviceDefinition", IMEI);
			DateTime dtUtc = DateTime.UtcNow;
			using (TcpClient client = new TcpClient("127.0.0.1", 7700))
			{
				NetworkStream stream = client.GetStream();
				DirectoryDevices.Send(stream, Report(IMEI, "02", dtUtc.AddSeconds(-1), "4903.0000"));
				DirectoryDevices.WaitForDevicePosition(IMEI, 49.05, 22.0203);
				DirectoryDevices.Send(stream, Report(IMEI, "01", dtUtc, "4903.2310"));
				string strPoint = DirectoryDevices.WaitForPosition(49.0539, 22.0203);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "SOS"));

				DirectoryDevices.Queue(new Privitix.Nmea.Command.TemplateCmdBuilder("_TakePicture", new ROUTE("device", dev.ID.ToString(CultureInfo.InvariantCulture), "tcp")));
				Assert.Equal("*000000,210,1#", DirectoryDevices.ReadUntil(stream, "#"));

				DirectoryDevices.Send(stream, "$V" + IMEI + "00012001001" + dtUtc.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) +
					"49032310N022012180EJPEGDATA#\r\n");
				Assert.NotNull(DirectoryDevices.WaitFor("SELECT camera_picture_id FROM camera_picture WHERE device_id = ? AND picture_id LIKE ? AND received_packages = 1",
					dev.ID, "%\\_12"));
				Assert.NotNull(DirectoryDevices.WaitFor("SELECT cmd_queue_item_id FROM cmd_queue_item WHERE client_device_id = ? AND gate_command_name = '_TakePicture' AND step_current = 3",
					dev.ID));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 7700))
			{
				DirectoryDevices.Send(client.GetStream(), Report("359587010199999", "02", dtUtc, "4903.2310"));
				DirectoryDevices.WaitForFailedLogin("BelroVel", "tcp", "359587010199999");
			}
		}

		private static string Report(string strIMEI, string strAlarm, DateTime dtUtc, string strLatitude)
		{
			string strRmc = DirectoryDevices.Nmea("$GPRMC," + dtUtc.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A," + strLatitude + ",N,02201.2180,E,0.5,87.5," +
				dtUtc.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A").TrimEnd();
			return "$$B6" + strIMEI + "|" + strAlarm + strRmc + "|02.1|01.2|01.7|000000000000|" + dtUtc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) +
				"|14151000|00000000|1234ABCD|0000|0.0000|0001|4F2A\r\n";
		}
	}
}
