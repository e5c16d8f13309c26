using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ZalmeNexDriverTests
	{
		public ZalmeNexDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A ZalmeNex G828 sends a GS report (*GS,id,GPS:time;fix;lat;lon;speed;course;date,STT:status;status2,...#) to the
		/// ZalmeNex TCP listener (2020): it is logged in by its ID and the position is stored with the SOS and low battery
		/// flags of its status word, mapped as its definition maps them. A report that arrives in two reads is stored too.
		/// </summary>
		[Fact]
		public void GsReportOverTcpIsStored()
		{
			TemplateMapperDevices.Register("WelmeRel.ZalmeNex.ZalmeNexDeviceDefinitionG828", "4600000046");
			DateTime dtNow = DateTime.UtcNow;
			string strReport = "*GS06,4600000046,GPS:" + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ";A;N59.4602;E18.0461;40;90;" +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",STT:141;0,MGR:1200,ADC:0;3.9;2;12.5#";
			using (TcpClient client = new TcpClient("127.0.0.1", 2020))
			{
				byte[] arrData = Encoding.ASCII.GetBytes(strReport);
				client.GetStream().Write(arrData, 0, arrData.Length);
				string strPoint = TemplateMapperDevices.WaitForPosition(59.4602, 18.0461);
				Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "SOS"));
				Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "Low Battery"));

				// The next report, its flags off, arrives in two reads.
				arrData = Encoding.ASCII.GetBytes(strReport.Replace("N59.4602;E18.0461", "N59.4612;E18.0471").Replace("STT:141", "STT:0"));
				client.GetStream().Write(arrData, 0, 20);
				Thread.Sleep(500);
				client.GetStream().Write(arrData, 20, arrData.Length - 20);
				strPoint = TemplateMapperDevices.WaitForPosition(59.4612, 18.0471);
				Assert.Equal("0", TemplateMapperDevices.Field(strPoint, "WelmeRel", "SOS"));
			}
		}

		/// <summary>
		/// A ZalmeNex G797 sends its binary report (0xF8 frame, IMEI, a record with GPS and status sections, an escaped
		/// 0xF8 byte inside) to the ZalmeNex UDP listener (2020): the position is stored with the SOS bit of the status.
		/// </summary>
		[Fact]
		public void G797BinaryReportOverUdpIsStored()
		{
			TemplateMapperDevices.Register("WelmeRel.ZalmeNex.ZalmeNexDeviceDefinitionG797", "356000000046797");
			// A time whose bytes are neither the frame marker 0xF8 nor the escape 0x1B; latitude 59.4702 = 0x038B7178,
			// longitude 18.048 = 0x01136400; the speed 0x00F8 km/h is sent escaped (0x1B 0xE3).
			uint iSeconds = (uint)(DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			while (Array.Exists(BitConverter.GetBytes(iSeconds), b => b == 0xF8 || b == 0x1B))
			{
				iSeconds--;
			}
			byte[] arrFrame = {
				0xF8, 0x01, 0x02, 0x03, 0x56, 0x00, 0x00, 0x00, 0x04, 0x67, 0x97,
				(byte)(iSeconds >> 24), (byte)(iSeconds >> 16), (byte)(iSeconds >> 8), (byte)iSeconds, 0x21,
				15, 0x80, 0x03, 0x8B, 0x71, 0x78, 0x01, 0x13, 0x64, 0x00, 0x00, 0x1B, 0xE3, 0x00, 0x5A, 0x00, 0x10,
				3, 0x01, 0x00, 0x00,
				0x00, 0x00, 0xF8 };
			using (UdpClient client = new UdpClient())
			{
				client.Send(arrFrame, arrFrame.Length, "127.0.0.1", 2020);
				string strPoint = TemplateMapperDevices.WaitForPosition(59.4702, 18.0480);
				Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "SOS"));
			}
		}
	}
}
