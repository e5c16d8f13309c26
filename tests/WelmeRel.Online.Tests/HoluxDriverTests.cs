using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class HoluxDriverTests
	{
		public HoluxDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A Holux Tracker005 sends an SOS event report ($IMEI,EM,time,lat,lon,speed,heading,fix,satellites,battery,GSM,
		/// model*checksum) to the Holux TCP listener (50005): it is logged in by its IMEI, answered "OK" and, by SMS,
		/// "#12345,SOS,0*"; the position is stored with the SOS flag its definition maps.
		/// </summary>
		[Fact]
		public void EventReportOverTcpIsStored()
		{
			Group2SmsProxy.Start();
			Group2Devices.Register("WelmeRel.Holux.Tracker005DeviceDefinition", "356000000048001", "+46700048001");
			string strTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
			string strReport = "$356000000048001,EM," + strTime + ",59.4801,18.0480,36,90,A,7,80,60,Tracker005";
			using (TcpClient client = new TcpClient("127.0.0.1", 50005))
			{
				NetworkStream stream = client.GetStream();
				byte[] arrData = Encoding.ASCII.GetBytes(strReport + "*" + Group2Devices.Checksum(strReport) + "\r\n");
				stream.Write(arrData, 0, arrData.Length);
				Group2Devices.ReadUntil(stream, "OK");
				Assert.Equal("#12345,SOS,0*", Group2SmsProxy.NextSentTo("+46700048001"));
			}
			string strPoint = Group2Devices.WaitForPosition(59.4801, 18.0480);
			Assert.Equal("1", Group2Devices.Field(strPoint, "WelmeRel", "SOS"));
		}
	}
}
