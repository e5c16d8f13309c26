using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class VelvoTroDriverTests
	{
		public VelvoTroDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 102: a VelvoTro unit sends alert application messages (type 10) on TCP 3001, with its unit ID (tag 247), an RMC
		/// (tag 4) and, in the second, alert indication 2 (tag 7); it logs in by the unit ID and the position is stored with
		/// the SOS its definition maps. An unknown unit ID is recorded as a failed login.
		/// </summary>
		[Fact]
		public void AlertMessageIsStored()
		{
			DirectoryDevices.Register("WelmeRel.VelvoTro.VelvoTroDeviceDefinition", "356895037533301");
			DateTime dtUtc = DateTime.UtcNow;
			using (TcpClient client = new TcpClient("127.0.0.1", 3001))
			{
				NetworkStream stream = client.GetStream();
				Send(stream, Alert("356895037533301", dtUtc.AddSeconds(-1), "5548.0000", null));
				DirectoryDevices.WaitForDevicePosition("356895037533301", 55.8, 14.8223);
				Send(stream, Alert("356895037533301", dtUtc, "5548.9934", "2"));
				string strPoint = DirectoryDevices.WaitForPosition(55.8166, 14.8223);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "SOS"));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 3001))
			{
				Send(client.GetStream(), Alert("356895037599999", dtUtc, "5548.9934", null));
				DirectoryDevices.WaitForFailedLogin("VelvoTro", "tcp", "356895037599999");
			}
		}

		/// <summary>
		/// A unit that presents itself first (type 50, its 12-character unit ID as the data) logs in by that ID, and its
		/// alert message without a unit ID is stored.
		/// </summary>
		[Fact]
		public void PresentationLogsIn()
		{
			DirectoryDevices.Register("WelmeRel.VelvoTro.VelvoTroDeviceDefinition", "356895037512");
			using (TcpClient client = new TcpClient("127.0.0.1", 3001))
			{
				NetworkStream stream = client.GetStream();
				Send(stream, Encoding.ASCII.GetBytes("356895037512"), 50);
				Send(stream, Alert(null, DateTime.UtcNow, "5549.5000", "2"));
				string strPoint = DirectoryDevices.WaitForPosition(55.825, 14.8223);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "SOS"));
			}
		}

		/// <summary>
		/// An alert message whose position is the binary field (tag 4): its fix time keeps the seconds, which the unit
		/// sends halved (25 for 50).
		/// </summary>
		[Fact]
		public void BinaryPositionKeepsItsFixSeconds()
		{
			DirectoryDevices.Register("WelmeRel.VelvoTro.VelvoTroDeviceDefinition", "356895037533302");
			using (TcpClient client = new TcpClient("127.0.0.1", 3001))
			{
				List<byte> lst = new List<byte> { 10, 0 };
				AddText(lst, 247, "356895037533302");
				AddText(lst, 7, "2");
				// 56.12 N, 15.34 E in 1/600000 degrees, 12.0 knots, 2015-06-15 12:34 (minute 754) and 25 halved seconds, heading 90.0.
				uint uFix = (15u << 27) | (754u << 16) | (15u << 12) | (6u << 8) | 25u;
				AddBinary(lst, 4, new byte[] { 0x02, 0x01, 0xCB, 0x40, 0x00, 0x8C, 0x71, 0x20, 0x00, 120,
					(byte)(uFix >> 24), (byte)(uFix >> 16), (byte)(uFix >> 8), (byte)uFix, 0x03, 0x84 });
				Send(client.GetStream(), lst.ToArray());
				string strPoint = DirectoryDevices.WaitForPosition(56.12, 15.34);
				Assert.Equal("2015-06-15 12:34:50", DirectoryDevices.PointValue(strPoint, "CONCAT(time_stamp)"));
			}
		}

		/// <summary>
		/// The data of an alert message: type 10, then tag fields (tag, a byte, text ended by 0).
		/// </summary>
		private static byte[] Alert(string strUnitID, DateTime dtUtc, string strLatitude, string strAlert)
		{
			List<byte> lst = new List<byte> { 10, 0 };
			if (strUnitID != null)
			{
				AddText(lst, 247, strUnitID);
			}
			AddText(lst, 4, DirectoryDevices.Nmea("$GPRMC," + dtUtc.ToString("HHmmss", CultureInfo.InvariantCulture) + ",A," + strLatitude + ",N,01449.3364,E,012.0,101.3," +
				dtUtc.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",000.0,E").TrimEnd());
			if (strAlert != null)
			{
				AddText(lst, 7, strAlert);
			}
			return lst.ToArray();
		}

		private static void AddText(List<byte> lst, byte bTag, string strText)
		{
			lst.Add(bTag);
			lst.Add(0);
			lst.AddRange(Encoding.ASCII.GetBytes(strText));
			lst.Add(0);
		}

		/// <summary>
		/// A binary field: tag, a byte, 0xFF, the data length (2 bytes), the data and a byte, as the parser steps over it.
		/// </summary>
		private static void AddBinary(List<byte> lst, byte bTag, byte[] arrData)
		{
			lst.Add(bTag);
			lst.Add(0);
			lst.Add(0xFF);
			lst.Add((byte)(arrData.Length >> 8));
			lst.Add((byte)arrData.Length);
			lst.AddRange(arrData);
			lst.Add(0);
		}

		/// <summary>
		/// Frames the data as VelvoTroProtocol.WrapData does: 0x02, the type (49), then escaped sequence number, data length and
		/// checksum (16 bit ones' complement sum) and the data, then 0x03.
		/// </summary>
		private static void Send(NetworkStream stream, byte[] arrData, byte bType = 49)
		{
			uint uSum = 0;
			for (int i = 0; i < arrData.Length; i += 2)
			{
				uSum += (uint)((arrData[i] << 8) + (i + 1 < arrData.Length ? arrData[i + 1] : 0));
			}
			while (uSum > 0xFFFF)
			{
				uSum = (uSum & 0xFFFF) + (uSum >> 16);
			}
			List<byte> lstMsg = new List<byte> { 0, 1, (byte)(arrData.Length >> 8), (byte)arrData.Length, (byte)(uSum >> 8), (byte)uSum };
			lstMsg.AddRange(arrData);
			List<byte> lst = new List<byte> { 0x02, bType };
			foreach (byte b in lstMsg)
			{
				if (b == 0xDB || b == 0x02 || b == 0x03)
				{
					lst.Add(0xDB);
					lst.Add(b == 0xDB ? (byte)0xDD : b == 0x02 ? (byte)0xD2 : (byte)0xD3);
				}
				else
				{
					lst.Add(b);
				}
			}
			lst.Add(0x03);
			stream.Write(lst.ToArray(), 0, lst.Count);
		}
	}
}
