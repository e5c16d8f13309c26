using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class SierraDriverTests
	{
		public SierraDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 081: an MP700 sends MTP status reports (MT_SUM_REG_IND) over UDP 8002 with its serial number, an I/O status
		/// (all off, then alarm loop 1, low battery and ignition on) and an RMC; the device whose IMEI holds the serial logs in, the
		/// position is stored with the SOS, Low Battery and Ignition its definition maps, and the server resets the alarm
		/// latch (MT_ALM_RST_IND). An unknown $DEVID report is refused and recorded.
		/// </summary>
		[Fact]
		public void MtpReportIsStoredAndAlarmLatchReset()
		{
			DirectoryDevices.Register("WelmeRel.Sierra.MP700DeviceDefinition", "356000070012345");
			DateTime dtUtc = DateTime.UtcNow;
			using (UdpClient client = new UdpClient())
			{
				client.Client.ReceiveTimeout = 10000;
				client.Connect("127.0.0.1", 8002);
				// First all off (inputs high, no alarm, ignition off), then alarm loop 1, low battery and ignition on.
				byte[] arrReport = Packet(70012345, 0x00,
					Field(0, new byte[] { 2 }),
					Field(5, new byte[] { 0x0F, 0x00, 0x00, 0x01 }),
					Field(3, Encoding.ASCII.GetBytes(Rmc(dtUtc.AddSeconds(-1), "5742.0000"))));
				client.Send(arrReport, arrReport.Length);
				DirectoryDevices.WaitForDevicePosition("356000070012345", 57.7, 11.9746);
				arrReport = Packet(70012345, 0x00,
					Field(0, new byte[] { 2 }),
					Field(5, new byte[] { 0x0E, 0x10, 0x01, 0x00 }),
					Field(3, Encoding.ASCII.GetBytes(Rmc(dtUtc, "5742.9000"))));
				client.Send(arrReport, arrReport.Length);

				// The reply as MtpBuilder lays it out: length, reserved 0, version 1, device ID, sequence 0, message ID,
				// length of the fields; engine ID and the latch (alarm loop 0x10 | 0x10 >> 4).
				IPEndPoint ep = null;
				byte[] arrExpected = { 0x00, 0x15, 0x00, 0x01, 0x04, 0x2C, 0x4D, 0xB9, 0, 0, 0, 0, 0x82, 0x00, 0x08, 0x00, 0x00, 0x01, 0x02, 0x01, 0x00, 0x01, 0x11 };
				Assert.Equal(arrExpected, client.Receive(ref ep));

				string strPoint = DirectoryDevices.WaitForPosition(57.715, 11.9746);
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "SOS"));
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "Low Battery"));
				Assert.Equal("1", DirectoryDevices.Field(strPoint, "WelmeRel", "Ignition"));
			}

			using (UdpClient client = new UdpClient())
			{
				byte[] arrReport = Encoding.ASCII.GetBytes(DirectoryDevices.Nmea("$DEVID,356000079999999") + Rmc(dtUtc, "5742.5340"));
				client.Send(arrReport, arrReport.Length, "127.0.0.1", 8002);
				DirectoryDevices.WaitForFailedLogin("Sierra", "udp", "356000079999999");
			}
		}

		private static string Rmc(DateTime dtUtc, string strLatitude)
		{
			return DirectoryDevices.Nmea("$GPRMC," + dtUtc.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A," + strLatitude + ",N,01158.4760,E,12.5,90.0," +
				dtUtc.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A");
		}

		/// <summary>
		/// An MTP packet as MtpParser reads it: length of what follows, destination 0, version 1, device ID, sequence,
		/// message ID, field count, fields.
		/// </summary>
		private static byte[] Packet(int iDeviceID, byte bMessageID, params byte[][] arrFields)
		{
			List<byte> lst = new List<byte> { 0, 1, (byte)(iDeviceID >> 24), (byte)(iDeviceID >> 16), (byte)(iDeviceID >> 8), (byte)iDeviceID, 0, 0, 0, 7,
				bMessageID, 0, (byte)arrFields.Length };
			foreach (byte[] arrField in arrFields)
			{
				lst.AddRange(arrField);
			}
			lst.InsertRange(0, new byte[] { (byte)(lst.Count >> 8), (byte)lst.Count });
			return lst.ToArray();
		}

		private static byte[] Field(byte bID, byte[] arrData)
		{
			List<byte> lst = new List<byte> { bID, (byte)(arrData.Length >> 8), (byte)arrData.Length };
			lst.AddRange(arrData);
			return lst.ToArray();
		}
	}
}
