using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class SanavDriverTests
	{
		public SanavDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A Sanav GC-101 sends its report (IMEI, the RMC sentence, then the status fields after its checksum: event,
		/// battery millivolts and an acknowledge request) to the Sanav TCP listener (1337): it is logged in by the IMEI,
		/// answered "@PCack,IMEI,0012", and the position is stored with the low battery event its definition maps; the
		/// same over UDP.
		/// </summary>
		[Fact]
		public void ReportOverTcpAndUdpIsStoredAndAcknowledged()
		{
			TemplateMapperDevices.Register("WelmeRel.Sanav.GC101DeviceDefinition", "356000000076000");
			// The TCP report a second before the UDP one, neither in the future of the owner's later positions.
			DateTime dtNow = DateTime.UtcNow.AddSeconds(-1);
			string strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5928.9600,N,01804.5600,E,0.00,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			using (TcpClient client = new TcpClient("127.0.0.1", 1337))
			{
				NetworkStream stream = client.GetStream();
				byte[] arrData = Encoding.ASCII.GetBytes("356000000076000," + strRmc + "*" + TemplateMapperDevices.Checksum(strRmc) + ",LP,3700mV,ACK0012\r\n");
				stream.Write(arrData, 0, arrData.Length);
				Assert.Equal("@PCack,356000000076000,0012\r\n", TemplateMapperDevices.ReadUntil(stream, "\r\n"));
			}
			string strPoint = TemplateMapperDevices.WaitForPosition(59.4827, 18.0760);
			Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "Low Battery"));

			// The same report as one datagram to the Sanav UDP listener (pooled by the IMEI it carries): the
			// acknowledge goes back as a datagram.
			dtNow = dtNow.AddSeconds(1);
			strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5929.5600,N,01804.5600,E,0.00,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			using (UdpClient client = new UdpClient())
			{
				client.Client.ReceiveTimeout = 10000;
				byte[] arrData = Encoding.ASCII.GetBytes("356000000076000," + strRmc + "*" + TemplateMapperDevices.Checksum(strRmc) + ",LP,3700mV,ACK0013\r\n");
				client.Send(arrData, arrData.Length, "127.0.0.1", 1337);
				System.Net.IPEndPoint ep = null;
				Assert.Equal("@PCack,356000000076000,0013\r\n", Encoding.ASCII.GetString(client.Receive(ref ep)));
			}
			TemplateMapperDevices.WaitForPosition(59.4927, 18.0760);
		}

		/// <summary>
		/// A report headed by the 17-digit IMEI-SV (the IMEI and two software version digits) that reaches the TCP
		/// listener in two parts, split after the RMC sentence: the device stays identified by the IMEI the first part
		/// began with, so the acknowledge names it and the position is stored.
		/// </summary>
		[Fact]
		public void ReportSplitAfterItsImeiSvAndRmcIsAcknowledgedWithTheImei()
		{
			TemplateMapperDevices.Register("WelmeRel.Sanav.GC101DeviceDefinition", "356000000076034");
			DateTime dtNow = DateTime.UtcNow;
			string strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5931.5600,N,01804.5600,E,0.00,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			using (TcpClient client = new TcpClient("127.0.0.1", 1337))
			{
				NetworkStream stream = client.GetStream();
				byte[] arrData = Encoding.ASCII.GetBytes("35600000007603412," + strRmc + "*" + TemplateMapperDevices.Checksum(strRmc) + ",");
				stream.Write(arrData, 0, arrData.Length);
				System.Threading.Thread.Sleep(1000);
				arrData = Encoding.ASCII.GetBytes("LP,3700mV,ACK0014\r\n");
				stream.Write(arrData, 0, arrData.Length);
				Assert.Equal("@PCack,356000000076034,0014\r\n", TemplateMapperDevices.ReadUntil(stream, "\r\n"));
			}
			TemplateMapperDevices.WaitForPosition(59.5260, 18.0760);
		}

		/// <summary>
		/// Reports of the other status layouts are stored: nine fields with the battery millivolts ahead of the
		/// event, the I/O mask, HDOP, satellites and two analog inputs, and six fields whose second is a parking event.
		/// </summary>
		[Fact]
		public void ReportsWithOtherStatusLayoutsAreStored()
		{
			TemplateMapperDevices.Register("WelmeRel.Sanav.GC101DeviceDefinition", "356000000076001");
			DateTime dtNow = DateTime.UtcNow;
			string strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5929.9600,N,01804.5600,E,0.00,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			string strRmc2 = "$GPRMC," + dtNow.AddSeconds(1).ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5930.5600,N,01804.5600,E,0.00,90.0," +
				dtNow.AddSeconds(1).ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			using (TcpClient client = new TcpClient("127.0.0.1", 1337))
			{
				byte[] arrData = Encoding.ASCII.GetBytes("356000000076001," + strRmc + "*" + TemplateMapperDevices.Checksum(strRmc) + ",3700mV,AUTO,0301,1.2,8,240,1,12.5,13.5\r\n");
				client.GetStream().Write(arrData, 0, arrData.Length);
				TemplateMapperDevices.WaitForPosition(59.4993, 18.0760);
				arrData = Encoding.ASCII.GetBytes("356000000076001," + strRmc2 + "*" + TemplateMapperDevices.Checksum(strRmc2) + ",LP,PARK,1.2,8,ABCD1234,1\r\n");
				client.GetStream().Write(arrData, 0, arrData.Length);
				TemplateMapperDevices.WaitForPosition(59.5093, 18.0760);
			}
		}
	
		/// <summary>
		/// _PollPosition for a GC-101 goes by SMS as the control message "#username,password,POLL*" (the defaults of
		/// the owner's Sanav settings); the device's SMS reply (the RMC sentence with the POLL event) is stored and
		/// completes the command.
		/// </summary>
		[Fact]
		public void PollPositionBySmsAndReplyBySms()
		{
			SmsRouteProxy.Start();
			WelmeRel.Online.Directory.Device device = TemplateMapperDevices.Register("WelmeRel.Sanav.GC101DeviceDefinition", "356000000076018", "+46700076001");
			TemplateMapperDevices.Queue(new DeviceRoutedCmd(device.ID, "sms", "_PollPosition"));
			Assert.Equal("#username,0000,POLL*", SmsRouteProxy.NextSentTo("+46700076001"));

			DateTime dtNow = DateTime.UtcNow;
			string strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5929.0200,N,01804.6200,E,0.00,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			SmsRouteProxy.FromDevice("+46700076001", strRmc + "*" + TemplateMapperDevices.Checksum(strRmc) + ",POLL");
			TemplateMapperDevices.WaitForPosition(59.4837, 18.0770);
			TemplateMapperDevices.WaitForCommandDelivered(device.ID, "_PollPosition");
		}
	}
}
