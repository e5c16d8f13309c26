using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class RenmelioDriverTests
	{
		private static readonly Guid RENMELIO_GENERIC = new Guid("{7D2D3FB1-15CE-485A-BAF5-BF343723F4EE}");

		public RenmelioDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 034 + 060: a CalAmp LMU sends an event report (message type 2, acknowledge requested) to UDP 20501; the
		/// 034 base logs it in by its mobile ID, answers with the acknowledge of that sequence number and type, and
		/// stores the position with the ignition the definition maps. An unknown mobile ID is refused and recorded.
		/// </summary>
		[Fact]
		public void EventReportIsAcknowledgedAndStored()
		{
			AdminPageDevices.Register("4401234567", RENMELIO_GENERIC);
			using (UdpClient client = new UdpClient("127.0.0.1", 20501))
			{
				client.Client.ReceiveTimeout = 20000;
				byte[] arrReport = Report(new byte[] { 0x44, 0x01, 0x23, 0x45, 0x67 }, 0x1234);
				client.Send(arrReport, arrReport.Length);
				IPEndPoint ep = null;
				Assert.Equal(new byte[] { 0x02, 0x01, 0x12, 0x34, 0x02, 0, 0, 0, 0, 0 }, client.Receive(ref ep));

				string strPoint = AdminPageDevices.WaitForTrackPoint(-33.8688197, 151.2092955);
				Assert.NotNull(strPoint);
				Assert.Equal("12.5 45 1", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed, 1), ' ', ROUND(heading), ' ', valid)"));
				Assert.Equal(1, Convert.ToInt32(AdminPageDevices.Field(strPoint, "WelmeRel", "Ignition")));

				arrReport = Report(new byte[] { 0x44, 0x09, 0x99, 0x99, 0x99 }, 1);
				client.Send(arrReport, arrReport.Length);
				AdminPageDevices.AssertFailedLogin("Renmelio", "4409999999");
			}
		}

		/// <summary>
		/// An LMU event report as CalAmpLMU reads it: options (mobile ID and its type), service type 1, message type 2,
		/// sequence, update and fix time, latitude and longitude (1e-7 degrees), altitude, speed (cm/s), heading,
		/// satellites, fix status, carrier, RSSI, comm state, HDOP, inputs, unit status, event index and code, no
		/// accumulators.
		/// </summary>
		private static byte[] Report(byte[] arrMobileID, int iSeq)
		{
			List<byte> lst = new List<byte> { 0x83, (byte)arrMobileID.Length };
			lst.AddRange(arrMobileID);
			lst.AddRange(new byte[] { 0x01, 0x01, 0x01, 0x02, (byte)(iSeq >> 8), (byte)iSeq });
			uint uiTime = (uint)(new DateTime(2024, 8, 3, 4, 5, 6, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			AddInt32(lst, (int)uiTime);
			AddInt32(lst, (int)uiTime - 2);
			AddInt32(lst, -338688197);
			AddInt32(lst, 1512092955);
			AddInt32(lst, 5800);
			AddInt32(lst, 1250);
			lst.AddRange(new byte[] { 0, 45, 9, 0x02, 0x01, 0x02, 0xFF, 0xB5, 0x01, 8, 0x01, 0x00, 3, 20, 0, 0 });
			return lst.ToArray();
		}

		private static void AddInt32(List<byte> lst, int iValue)
		{
			lst.AddRange(new byte[] { (byte)(iValue >> 24), (byte)(iValue >> 16), (byte)(iValue >> 8), (byte)iValue });
		}
	}
}
