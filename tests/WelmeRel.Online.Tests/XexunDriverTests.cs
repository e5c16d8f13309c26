using System;
using System.Globalization;
using System.Net.Sockets;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class XexunDriverTests
	{
		public XexunDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 103: a TK103 on TCP 5110 speaks the "imei:" form: its greeting "##,imei:...,A;" is answered "LOAD", its "help me"
		/// report ("imei:IMEI,keyword,local time,,F,GPS time,A,lat,N,lon,E,speed,heading;") is answered "ON" and stored
		/// with the SOS its definition maps. An unknown IMEI is recorded as a failed login.
		/// </summary>
		[Fact]
		public void HashReportIsAnsweredAndStored()
		{
			DirectoryDevices.Register("WelmeRel.Xexun.TK103DeviceDefinition", "359586015829802");
			DateTime dtUtc = DateTime.UtcNow;
			using (TcpClient client = new TcpClient("127.0.0.1", 5110))
			{
				NetworkStream stream = client.GetStream();
				DirectoryDevices.Send(stream, "##,imei:359586015829802,A;");
				Assert.Equal("LOAD", DirectoryDevices.ReadUntil(stream, "LOAD"));
				DirectoryDevices.Send(stream, "imei:359586015829802,help me," + dtUtc.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + ",,F," +
					dtUtc.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A,5741.0076,N,01159.2879,E,1.89,45.5;");
				Assert.Equal("ON", DirectoryDevices.ReadUntil(stream, "ON"));

				string strPoint = DirectoryDevices.WaitForPosition(57.6835, 11.9881);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "SOS"));
				Assert.Equal("46", DirectoryDevices.PointValue(strPoint, "ROUND(heading)"));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 5110))
			{
				DirectoryDevices.Send(client.GetStream(), "##,imei:359586015999999,A;");
				DirectoryDevices.WaitForFailedLogin("Xexun", "tcp", "359586015999999");
			}
		}

		/// <summary>
		/// A TK106 gets the Xexun fields too: its "help me" report is stored with the SOS its definition maps.
		/// </summary>
		[Fact]
		public void TK106HelpMeIsStoredWithSos()
		{
			DirectoryDevices.Register("WelmeRel.Xexun.TK106DeviceDefinition", "359586015829806");
			DateTime dtUtc = DateTime.UtcNow;
			using (TcpClient client = new TcpClient("127.0.0.1", 5110))
			{
				NetworkStream stream = client.GetStream();
				DirectoryDevices.Send(stream, "imei:359586015829806,help me," + dtUtc.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + ",,F," +
					dtUtc.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A,5741.4000,N,01159.2879,E,1.89,45.5;");
				string strPoint = DirectoryDevices.WaitForPosition(57.69, 11.9881);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "SOS"));
			}
		}
	}
}
