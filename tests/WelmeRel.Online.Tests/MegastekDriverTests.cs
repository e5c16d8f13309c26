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
		/// and the position is stored with the Help alarm as the SOS its definition maps.
		/// </summary>
		[Fact]
		public void ReportOverTcpIsStored()
		{
			Group2Devices.Register("WelmeRel.Megastek.MegastekDeviceDefinition", "356000000053001");
			DateTime dtNow = DateTime.UtcNow;
			string strReport = "STX,$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A,5928.3060,N,01803.1800,E,20.0,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A*00,F,Help,imei:356000000053001,08,45.0,Battery=80%,,1,240,01,0A1B,00C2\r\n";
			using (TcpClient client = new TcpClient("127.0.0.1", 8000))
			{
				byte[] arrData = Encoding.ASCII.GetBytes(strReport);
				client.GetStream().Write(arrData, 0, arrData.Length);
				string strPoint = Group2Devices.WaitForPosition(59.4718, 18.0530);
				Assert.Equal("1", Group2Devices.Field(strPoint, "WelmeRel", "SOS"));
			}
		}
	}
}
