using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class JalterexDriverTests
	{
		public JalterexDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 086: an FM1100 (a WelmeRel.NmeaPipe definition) logs in on the Jalterex TCP listener (port 12050, from App.config
		/// JalterexTcpPort) with its IMEI (2-byte length, digits) and is accepted with 0x01 (and a record count of 0); its codec 8 packet of two
		/// records (digital input 1 off, then on) is acknowledged with the record count and the last position is stored
		/// with the Ignition that input 1 maps to. An unknown IMEI is refused with 0x00 and recorded.
		/// </summary>
		[Fact]
		public void Codec8PacketIsAcknowledgedAndStored()
		{
			DirectoryDevices.Register("WelmeRel.NmeaPipe.FM1100DeviceDefinition", "352094080110033");
			long lNow = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
			using (TcpClient client = new TcpClient("127.0.0.1", 12050))
			{
				NetworkStream stream = client.GetStream();
				Send(stream, Login("352094080110033"));
				Assert.Equal(new byte[] { 0x01, 0, 0, 0, 0 }, DirectoryDevices.Read(stream, 5));

				List<byte> lstData = new List<byte> { 0x08, 2 };
				lstData.AddRange(Record(lNow - 1000, 54.68, 0));
				lstData.AddRange(Record(lNow, 54.6895, 1));
				lstData.Add(2);
				Send(stream, Packet(lstData.ToArray()));
				Assert.Equal(new byte[] { 0, 0, 0, 2 }, DirectoryDevices.Read(stream, 4));

				string strPoint = DirectoryDevices.WaitForPosition(54.6895, 25.2797);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "Ignition"));
				Assert.Equal("50 270 7", DirectoryDevices.PointValue(strPoint, "CONCAT(ROUND(ground_speed * 3.6), ' ', ROUND(heading), ' ', ROUND(altitude))"));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 12050))
			{
				NetworkStream stream = client.GetStream();
				Send(stream, Login("352094080199999"));
				Assert.Equal(new byte[] { 0x00 }, DirectoryDevices.Read(stream, 1));
				DirectoryDevices.WaitForFailedLogin("Jalterex", "tcp", "352094080199999");
			}
		}

		private static byte[] Login(string strIMEI)
		{
			List<byte> lst = new List<byte> { 0, (byte)strIMEI.Length };
			lst.AddRange(Encoding.ASCII.GetBytes(strIMEI));
			return lst.ToArray();
		}

		/// <summary>
		/// A codec 8 AVL record: time (ms since 1970), priority, longitude and latitude (1e-7 degrees), altitude, angle,
		/// satellites, speed (km/h); the I/O element: event ID, total count, one 1-byte value (ID 1, digital input 1),
		/// no 2-, 4- or 8-byte values.
		/// </summary>
		private static byte[] Record(long lTime, double dLatitude, byte bInput1)
		{
			List<byte> lst = new List<byte>();
			Add(lst, lTime, 8);
			lst.Add(0);
			Add(lst, (long)Math.Round(25.2797 * 10000000), 4);
			Add(lst, (long)Math.Round(dLatitude * 10000000), 4);
			Add(lst, 7, 2);
			Add(lst, 270, 2);
			lst.Add(9);
			Add(lst, 50, 2);
			lst.AddRange(new byte[] { 1, 1, 1, 1, bInput1, 0, 0, 0 });
			return lst.ToArray();
		}

		/// <summary>
		/// The TCP frame of TelTcpParser: 4 zero bytes, data length (4 bytes), data, CRC-16 (polynomial 0xA001, start 0) of
		/// the data in 4 bytes.
		/// </summary>
		private static byte[] Packet(byte[] arrData)
		{
			List<byte> lst = new List<byte> { 0, 0, 0, 0 };
			Add(lst, arrData.Length, 4);
			lst.AddRange(arrData);
			int iCrc = 0;
			foreach (byte b in arrData)
			{
				iCrc ^= b;
				for (int i = 0; i < 8; i++)
				{
					iCrc = (iCrc & 1) != 0 ? (iCrc >> 1) ^ 0xA001 : iCrc >> 1;
				}
			}
			Add(lst, iCrc, 4);
			return lst.ToArray();
		}

		private static void Add(List<byte> lst, long lValue, int iBytes)
		{
			for (int i = iBytes - 1; i >= 0; i--)
			{
				lst.Add((byte)(lValue >> (8 * i)));
			}
		}

		private static void Send(NetworkStream stream, byte[] arrData)
		{
			stream.Write(arrData, 0, arrData.Length);
		}
	}
}
