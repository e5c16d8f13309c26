using System;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class FalcomDriverTests
	{
		private static readonly Guid FALCOM_MAMBO2 = new Guid("{B8E12A18-6C9D-4a61-BAA3-65838BCA0FF6}");

		public FalcomDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 044: a Falcom Mambo2 sends a report on TCP 2222 ("$IMEI=", an alarm $SOS, an $GPRMC position and the
		/// $GPIOP inputs, ended by "$&lt;end&gt;"); it is logged in by its IMEI and the position is stored with the
		/// SOS its definition maps. An unknown IMEI is refused and recorded.
		/// </summary>
		[Fact]
		public void ReportIsStoredWithItsAlarm()
		{
			AdminPageDevices.Register("357541000011111", FALCOM_MAMBO2);
			using (TcpClient client = new TcpClient("127.0.0.1", 2222))
			{
				byte[] arrReport = Report("357541000011111");
				client.GetStream().Write(arrReport, 0, arrReport.Length);

				string strPoint = AdminPageDevices.WaitForTrackPoint(48 + 7.038 / 60, 11 + 31.000 / 60);
				Assert.NotNull(strPoint);
				Assert.Equal("11.5 84.4 2024-09-23 12:35:19", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed, 1), ' ', ROUND(heading, 1), ' ', time_stamp)"));
				Assert.Equal(1, Convert.ToInt32(AdminPageDevices.Field(strPoint, "WelmeRel", "SOS")));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 2222))
			{
				byte[] arrReport = Report("357541000099999");
				client.GetStream().Write(arrReport, 0, arrReport.Length);
				AdminPageDevices.AssertFailedLogin("Falcom", "357541000099999");
			}
		}

		private static byte[] Report(string strIMEI)
		{
			string strRMC = "GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230924,003.1,W";
			byte bChecksum = 0;
			foreach (char c in strRMC)
			{
				bChecksum ^= (byte)c;
			}
			return Encoding.ASCII.GetBytes("$IMEI=" + strIMEI + "\r\n$SOS\r\n$" + strRMC + "*" + bChecksum.ToString("X2") + "\r\n$GPIOP,10000001,00000000,1.5,0,0,0,12.8,4.1\r\n$<end>");
		}
	}
}
