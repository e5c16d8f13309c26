using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class EnforaDriverTests
	{
		private static readonly Guid ENFORA_GENERIC = new Guid("{25ADD00B-2D65-457F-8308-DE7773453AD5}");

		public EnforaDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 043: an Enfora device sends a binary GPS status (API 5, status) with its modem ID to UDP 1721; it is
		/// logged in by the modem ID, acknowledged (00 0A 01 00), and the position is stored with the ignition its
		/// definition maps (the first GPIO bit: a new installation sets FlipGPIO). An unknown modem ID is refused and recorded.
		/// </summary>
		[Fact]
		public void BinaryStatusIsAcknowledgedAndStored()
		{
			AdminPageDevices.Register("ENF012345678", ENFORA_GENERIC);
			using (UdpClient client = new UdpClient("127.0.0.1", 1721))
			{
				client.Client.ReceiveTimeout = 20000;
				byte[] arrStatus = BinaryStatus("ENF012345678");
				client.Send(arrStatus, arrStatus.Length);
				IPEndPoint ep = null;
				Assert.Equal(new byte[] { 0x00, 0x0A, 0x01, 0x00 }, client.Receive(ref ep));

				// 59°20.000' N, 18°03.500' E, 20.0 knots, course 180.5, 2024-06-15 14:30:45.
				string strPoint = AdminPageDevices.WaitForTrackPoint(59 + 20.0 / 60, 18 + 3.5 / 60);
				Assert.NotNull(strPoint);
				Assert.Equal("10.3 180.5 2024-06-15 14:30:45", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed, 1), ' ', ROUND(heading, 1), ' ', time_stamp)"));
				Assert.Equal(1, Convert.ToInt32(AdminPageDevices.Field(strPoint, "WelmeRel", "Ignition")));

				arrStatus = BinaryStatus("ENF099999999");
				client.Send(arrStatus, arrStatus.Length);
				AdminPageDevices.AssertFailedLogin("Enfora", "ENF099999999");
			}
		}

		/// <summary>
		/// A binary status as EnforaStatusBinary reads it: API number, command type, spare, user number, modem ID
		/// (22 characters), GPIO direction and state, AD1, AD2, input event, date (ddmmyy), GPS validity, latitude
		/// (degrees * 100000 + minutes * 1000, 24 bit), longitude (32 bit), speed and course (tenths), time (hhmmss),
		/// satellites.
		/// </summary>
		private static byte[] BinaryStatus(string strModemID)
		{
			List<byte> lst = new List<byte> { 0x00, 0x05, 0x02, 0x00, 0, 0, 0, 7 };
			lst.AddRange(Encoding.ASCII.GetBytes(strModemID.PadRight(22)));
			lst.AddRange(new byte[] { 0xFF, 0x01, 0x0C, 0x80, 0x00, 0x00, 1 });
			AddInt(lst, 150624, 3);
			lst.Add(1);
			AddInt(lst, 5920000, 3);
			AddInt(lst, 1803500, 4);
			AddInt(lst, 200, 2);
			AddInt(lst, 1805, 2);
			AddInt(lst, 143045, 3);
			lst.Add(8);
			return lst.ToArray();
		}

		private static void AddInt(List<byte> lst, int iValue, int iBytes)
		{
			for (int i = iBytes - 1; i >= 0; i--)
			{
				lst.Add((byte)(iValue >> (8 * i)));
			}
		}
	}
}
