using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class MegastekDriverTests
	{
		public MegastekDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A Megastek tracker sends its text report (STX, the GPRMC fields, then after the '*' field: fix, alarm, imei,
		/// satellites, altitude, tags and cell data) to the Megastek TCP listener (8000): it is logged in by the imei tag
		/// and the position is stored with the Help alarm as the SOS its definition maps; the same over UDP.
		/// </summary>
		[Fact]
		public void ReportOverTcpAndUdpIsStored()
		{
			WelmeRel.Online.Directory.Device device = TemplateMapperDevices.Register("WelmeRel.Megastek.MegastekDeviceDefinition", "356000000053001");
			// The TCP report a second before the UDP one, neither in the future of the owner's later positions.
			DateTime dtNow = DateTime.UtcNow.AddSeconds(-1);
			using (TcpClient client = new TcpClient("127.0.0.1", 8000))
			{
				byte[] arrData = Encoding.ASCII.GetBytes(Report(dtNow, "5928.3060"));
				client.GetStream().Write(arrData, 0, arrData.Length);
				string strPoint = TemplateMapperDevices.WaitForPosition(59.4718, 18.0530);
				Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "SOS"));
				// The RMC speed, 20.0 knots, is stored as 10.3 m/s.
				string[] arrKey = strPoint.Split(':');
				Assert.Equal(10.3, Convert.ToDouble(TemplateMapperDevices.Scalar("SELECT ROUND(ground_speed, 1) FROM track_data_v6 WHERE track_info_id = ? AND sequence_num = ?",
					int.Parse(arrKey[0]), int.Parse(arrKey[1])), CultureInfo.InvariantCulture));
			}
			// The next report as a datagram to the Megastek UDP listener, which finds the device's connection by the imei.
			using (UdpClient client = new UdpClient())
			{
				byte[] arrData = Encoding.ASCII.GetBytes(Report(dtNow.AddSeconds(1), "5928.9060"));
				client.Send(arrData, arrData.Length, "127.0.0.1", 8000);
				TemplateMapperDevices.WaitForDevicePosition(device, 59.4818, 18.0530);
			}
		}

		private static string Report(DateTime dtUtc, string strLatitude)
		{
			return "STX,$GPRMC," + dtUtc.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A," + strLatitude + ",N,01803.1800,E,20.0,90.0," +
				dtUtc.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A*00,F,Help,imei:356000000053001,08,45.0,Battery=80%,,1,240,01,0A1B,00C2\r\n";
		}
	}
}
