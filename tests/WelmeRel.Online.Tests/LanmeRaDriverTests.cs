using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class LanmeRaDriverTests
	{
		public LanmeRaDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A GL200 (GL layout: protocol version in field 1, IMEI in field 2) sends a GTSOS report and a heartbeat
		/// acknowledgement to the LanmeRa TCP listener (13513): it is logged in by its IMEI, the position is stored with
		/// the SOS its definition maps, and the heartbeat is answered "+SACK:GTHBD,version,count$".
		/// </summary>
		[Fact]
		public void GlSosReportStoredAndHeartbeatAnswered()
		{
			Group2Devices.Register("WelmeRel.LanmeRa.GL200DeviceDefinition", "356000000077200");
			string strTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			string strData = "+RESP:GTSOS,02010B,356000000077200,,0,0,1,1,4.3,92,70.0,18.0770,59.4770," + strTime + ",0240,0001,0A1B,00C2,00," + strTime + ",0011$" +
				"+ACK:GTHBD,02010B,356000000077200,," + strTime + ",0012$";
			using (TcpClient client = new TcpClient("127.0.0.1", 13513))
			{
				NetworkStream stream = client.GetStream();
				byte[] arrData = Encoding.ASCII.GetBytes(strData);
				stream.Write(arrData, 0, arrData.Length);
				Assert.EndsWith("+SACK:GTHBD,02010B,0012$", Group2Devices.ReadUntil(stream, "0012$"));
			}
			string strPoint = Group2Devices.WaitForPosition(59.4770, 18.0770);
			Assert.Equal("1", Group2Devices.Field(strPoint, "WelmeRel", "SOS"));
		}
	}
}
