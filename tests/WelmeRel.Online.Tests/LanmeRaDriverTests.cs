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
			TemplateMapperDevices.Register("WelmeRel.LanmeRa.GL200DeviceDefinition", "356000000077200");
			string strTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			string strData = "+RESP:GTSOS,02010B,356000000077200,,0,0,1,1,4.3,92,70.0,18.0770,59.4770," + strTime + ",0240,0001,0A1B,00C2,00," + strTime + ",0011$" +
				"+ACK:GTHBD,02010B,356000000077200,," + strTime + ",0012$";
			using (TcpClient client = new TcpClient("127.0.0.1", 13513))
			{
				NetworkStream stream = client.GetStream();
				byte[] arrData = Encoding.ASCII.GetBytes(strData);
				stream.Write(arrData, 0, arrData.Length);
				Assert.EndsWith("+SACK:GTHBD,02010B,0012$", TemplateMapperDevices.ReadUntil(stream, "0012$"));
			}
			string strPoint = TemplateMapperDevices.WaitForPosition(59.4770, 18.0770);
			Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "SOS"));
		}
	
		/// <summary>
		/// A GL200 with a phone number gets _PollPosition by SMS (the SMS route through the proxy provider) as
		/// "AT+GTRTO=password,1,time"; its SMS reply, a GTRTL report, comes in through the same route, is stored and
		/// completes the command.
		/// </summary>
		[Fact]
		public void PollPositionBySmsAndReplyBySms()
		{
			SmsRouteProxy.Start();
			WelmeRel.Online.Directory.Device device = TemplateMapperDevices.Register("WelmeRel.LanmeRa.GL200DeviceDefinition", "356000000077201", "+46700077201");
			TemplateMapperDevices.Queue(new DeviceRoutedCmd(device.ID, "sms", "_PollPosition"));
			string strSms = SmsRouteProxy.NextSentTo("+46700077201");
			Assert.StartsWith("AT+GTRTO=" + ((WelmeRel.LanmeRa.LanmeRaDeviceDefinition)device.DeviceDefinition).DefaultDevicePassword + ",1,", strSms);

			string strTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			SmsRouteProxy.FromDevice("+46700077201", "+RESP:GTRTL,02010B,356000000077201,,0,0,1,1,4.3,92,70.0,18.0771,59.4771," + strTime + ",0240,0001,0A1B,00C2,00," + strTime + ",0013$");
			TemplateMapperDevices.WaitForPosition(59.4771, 18.0771);
			TemplateMapperDevices.WaitForCommandDelivered(device.ID, "_PollPosition");
		}
	}
}
