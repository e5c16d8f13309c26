using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class FendavoDriverTests
	{
		private static readonly Guid GENERIC_FENDAVO = new Guid("{E60C80D7-1086-42F7-A406-E725EDA89AB3}");

		public FendavoDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 028: a Fendavo device logs in on TCP 4025 (0xB1, answered by the 0x21 confirmation) and uploads a position
		/// (0x80); the position and its status bits are stored, also when a byte inside the packet is 0x0D. An unknown serial
		/// number is refused and recorded.
		/// </summary>
		[Fact]
		public void LoginAndPositionUploadAreStored()
		{
			AdminPageDevices.Register("12345678", GENERIC_FENDAVO);
			using (TcpClient client = new TcpClient("127.0.0.1", 4025))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				byte[] arrLogin = Packet(0xB1, 12, 34, 56, 78, new byte[0]);
				stream.Write(arrLogin, 0, arrLogin.Length);
				byte[] arrAck = AdminPageDevices.Receive(stream, 10);
				Assert.Equal(new byte[] { 0x29, 0x29, 0x21, 0x00, 0x05, arrLogin[arrLogin.Length - 2], 0xB1, 0x06 }, new List<byte>(arrAck).GetRange(0, 8).ToArray());

				// 2024-05-17 10:20:30, 22°30.500' S, 114°07.250' E, 60 km/h, heading 270; ACC on (bit clear), SOS on.
				byte[] arrPosition = Packet(0x80, 12, 34, 56, 78, new byte[] {
					0x24, 0x05, 0x17, 0x10, 0x20, 0x30,
					0x82, 0x23, 0x05, 0x00,
					0x11, 0x40, 0x72, 0x50,
					0x00, 0x60, 0x02, 0x70,
					0x00, 0x00, 0x01, 0x00,
					0xFE, 0xFE, 0xFF });
				stream.Write(arrPosition, 0, arrPosition.Length);

				string strPoint = AdminPageDevices.WaitForTrackPoint(-(22 + 30.5 / 60), 114 + 7.25 / 60);
				Assert.NotNull(strPoint);
				// 60 km/h as m/s, heading 270; the generic definition maps none of the status bits to a stored field.
				Assert.Equal("16.67 270", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed, 2), ' ', ROUND(heading))"));

				// Ten seconds on at 22°31.500' S, 114°08.250' E, with a mileage byte of 0x0D (the end byte's value).
				arrPosition = Packet(0x80, 12, 34, 56, 78, new byte[] {
					0x24, 0x05, 0x17, 0x10, 0x20, 0x40,
					0x82, 0x23, 0x15, 0x00,
					0x11, 0x40, 0x82, 0x50,
					0x00, 0x60, 0x02, 0x70,
					0x00, 0x00, 0x0D, 0x00,
					0xFE, 0xFE, 0xFF });
				stream.Write(arrPosition, 0, arrPosition.Length);
				Assert.NotNull(AdminPageDevices.WaitForTrackPoint(-(22 + 31.5 / 60), 114 + 8.25 / 60));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 4025))
			{
				byte[] arrLogin = Packet(0xB1, 87, 65, 43, 21, new byte[0]);
				client.GetStream().Write(arrLogin, 0, arrLogin.Length);
				AdminPageDevices.AssertFailedLogin("Fendavo", "87654321");
			}
		}

		/// <summary>
		/// A packet as FendavoReport reads it: 0x29 0x29, command, big-endian length of what follows it, the serial
		/// number (two decimal digits a byte, the middle two with the top bit set), data, XOR checksum, 0x0D.
		/// </summary>
		private static byte[] Packet(byte bCommand, byte b1, byte b2, byte b3, byte b4, byte[] arrData)
		{
			List<byte> lst = new List<byte> { 0x29, 0x29, bCommand, 0, (byte)(4 + arrData.Length + 2), b1, (byte)(b2 | 0x80), (byte)(b3 | 0x80), b4 };
			lst.AddRange(arrData);
			byte bChecksum = 0;
			foreach (byte b in lst)
			{
				bChecksum ^= b;
			}
			lst.Add(bChecksum);
			lst.Add(0x0D);
			return lst.ToArray();
		}
	}
}
