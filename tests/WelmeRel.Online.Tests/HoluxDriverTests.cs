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
			SmsRouteProxy.Start();
			TemplateMapperDevices.Register("WelmeRel.Holux.Tracker005DeviceDefinition", "356000000048001", "+46700048001");
			string strTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
			string strReport = "$356000000048001,EM," + strTime + ",59.4801,18.0480,36,90,A,7,80,60,Tracker005";
			using (TcpClient client = new TcpClient("127.0.0.1", 50005))
			{
				NetworkStream stream = client.GetStream();
				byte[] arrData = Encoding.ASCII.GetBytes(strReport + "*" + TemplateMapperDevices.Checksum(strReport) + "\r\n");
				stream.Write(arrData, 0, arrData.Length);
				TemplateMapperDevices.ReadUntil(stream, "OK");
				Assert.Equal("#12345,SOS,0*", SmsRouteProxy.NextSentTo("+46700048001"));
			}
			string strPoint = TemplateMapperDevices.WaitForPosition(59.4801, 18.0480);
			Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "SOS"));
		}
	
		/// <summary>
		/// A Holux Tracker007 sends binary packets (0xA5 0x5A, BCD IMEI, record count, 20-byte records, XOR checksum) to
		/// the Holux UDP listener: a packet with a wrong checksum is dropped, the next one is stored with the low battery
		/// event its definition maps.
		/// </summary>
		[Fact]
		public void BinaryPacketsOverUdpBadChecksumDropped()
		{
			TemplateMapperDevices.Register("WelmeRel.Holux.Track007DeviceDefinition", "356000000048002");
			using (UdpClient client = new UdpClient())
			{
				byte[] arrBad = BinaryPacket(59481200);
				arrBad[arrBad.Length - 1] ^= 0xFF;
				client.Send(arrBad, arrBad.Length, "127.0.0.1", 50005);
				byte[] arrGood = BinaryPacket(59481100);
				client.Send(arrGood, arrGood.Length, "127.0.0.1", 50005);
				string strPoint = TemplateMapperDevices.WaitForPosition(59.4811, 18.0481);
				Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "Low Battery"));
				Assert.Null(TemplateMapperDevices.Scalar("SELECT device_id FROM device WHERE ROUND(latitude, 4) = ?", 59.4812));
			}
		}

		/// <summary>
		/// A Holux Tracker007 reports over HTTP: the Holux HTTP listener (8008, path /Holux/) reads the report from the
		/// query parameter DATA; the position is stored with the low battery event its definition maps.
		/// </summary>
		[Fact]
		public void EventReportOverHttpIsStored()
		{
			TemplateMapperDevices.Register("WelmeRel.Holux.Track007DeviceDefinition", "356000000048003");
			string strTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
			string strReport = "$356000000048003,LB," + strTime + ",59.4831,18.0483,0,0,A,6,10,60,Tracker007";
			using (System.Net.WebClient client = new System.Net.WebClient())
			{
				client.DownloadString("http://127.0.0.1:8008/Holux/?DATA=" + Uri.EscapeDataString(strReport + "*" + TemplateMapperDevices.Checksum(strReport)));
			}
			string strPoint = TemplateMapperDevices.WaitForPosition(59.4831, 18.0483);
			Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "Low Battery"));
		}

		/// <summary>
		/// One low battery record (event 1, valid fix with 7 satellites, now, latitude in millionths of a degree,
		/// longitude 18.0481, 36 km/h, heading 90, battery 80, GSM 60) of device 356000000048002.
		/// </summary>
		private static byte[] BinaryPacket(int iLatitude)
		{
			uint iSeconds = (uint)(DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			byte[] arrPacket = {
				0xA5, 0x5A, 0x03, 0x56, 0x00, 0x00, 0x00, 0x04, 0x80, 0x02, 0x01,
				0x01, 0x87, (byte)(iSeconds >> 24), (byte)(iSeconds >> 16), (byte)(iSeconds >> 8), (byte)iSeconds,
				(byte)(iLatitude >> 24), (byte)(iLatitude >> 16), (byte)(iLatitude >> 8), (byte)iLatitude,
				0x01, 0x13, 0x64, 0x64, 0x00, 0x24, 0x00, 0x5A, 80, 60, 0x00 };
			for (int i = 2; i < arrPacket.Length - 1; i++)
			{
				arrPacket[arrPacket.Length - 1] ^= arrPacket[i];
			}
			return arrPacket;
		}
	}
}
