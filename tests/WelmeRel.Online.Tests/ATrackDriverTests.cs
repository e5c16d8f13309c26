using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ATrackDriverTests
	{
		private static readonly Guid ATRACK_GENERIC = new Guid("{0B9D2115-8547-4ffb-92F0-3F62576F5AB2}");
		private const string UNIT_ID = "352964050784041";

		public ATrackDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 032: an ATrack unit on TCP 6000 sends a text report (@P, CRC-16, length, sequence, unit ID, fields); it is
		/// logged in by its unit ID, acknowledged with FE 02, unit ID and sequence, and the position is stored with the
		/// ignition its definition maps; a report with a wrong CRC is dropped. An unknown unit ID is refused and
		/// recorded.
		/// </summary>
		[Fact]
		public void TextReportIsAcknowledgedAndStored()
		{
			AdminPageDevices.Register(UNIT_ID, ATRACK_GENERIC);
			using (TcpClient client = new TcpClient("127.0.0.1", 6000))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				// 2024-07-02 11:22:33, 121.512345 E 25.045678 N, heading 90, report 2, odometer, HDOP 0.9, inputs 1
				// (ignition), 54 km/h, outputs 0, analog 2500, no driver ID, temperatures 2000 (none), a text.
				byte[] arrReport = Report(7, UNIT_ID, "20240702112233,20240702112233,20240702112234,121512345,25045678,90,2,1234,9,1,54,0,2500,,2000,2000,\"hello\"");
				stream.Write(arrReport, 0, arrReport.Length);
				Assert.Equal(Ack(UNIT_ID, 7), AdminPageDevices.Receive(stream, 12));

				string strPoint = AdminPageDevices.WaitForTrackPoint(25.045678, 121.512345);
				Assert.NotNull(strPoint);
				Assert.Equal("15 90", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed), ' ', ROUND(heading))"));
				Assert.Equal(1, Convert.ToInt32(AdminPageDevices.Field(strPoint, "WelmeRel", "Ignition")));

				// A report whose CRC does not match is dropped unanswered and ends the connection.
				arrReport = Report(8, UNIT_ID, "20240702113000,20240702113000,20240702113001,121512345,25145678,90,2,1234,9,1,54,0,2500,,2000,2000,\"\"");
				arrReport[3] ^= 0x01;
				stream.Write(arrReport, 0, arrReport.Length);
				Assert.Equal(0, stream.Read(new byte[12], 0, 12));
				Assert.Null(GatewayFixture.Scalar("SELECT 1 FROM track_data_v6 WHERE ROUND(latitude / 10000000, 4) = 25.1457"));
			}

			using (TcpClient client = new TcpClient("127.0.0.1", 6000))
			{
				byte[] arrReport = Report(1, "352964050799999", "20240702112233,20240702112233,20240702112234,121512345,25045678,90,2,1234,9,1,54,0,2500,,2000,2000,\"\"");
				client.GetStream().Write(arrReport, 0, arrReport.Length);
				AdminPageDevices.AssertFailedLogin("ATrack", "352964050799999");
			}
		}

		/// <summary>
		/// The binary report of 032 (@P, CRC, length, sequence, unit ID, then the fields in binary) is acknowledged
		/// and stored.
		/// </summary>
		[Fact]
		public void BinaryReportIsAcknowledgedAndStored()
		{
			const string strUnitID = "352964050784066";
			AdminPageDevices.Register(strUnitID, ATRACK_GENERIC);
			using (TcpClient client = new TcpClient("127.0.0.1", 6000))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				// GPS, report and send time (seconds since 1970), 2.294481 E 48.858370 N, heading 270, report 1,
				// odometer, HDOP, inputs 1, 36 km/h, outputs, analog, no driver ID, two temperatures, no text.
				byte[] arrBody = new byte[] { 0x66, 0x84, 0x0A, 0x00, 0x66, 0x84, 0x0A, 0x00, 0x66, 0x84, 0x0A, 0x01,
					0x00, 0x23, 0x02, 0xD1, 0x02, 0xE9, 0x85, 0x02, 0x01, 0x0E, 1, 0, 0, 0, 10, 0, 9, 1, 0, 36, 0, 0x09, 0xC4,
					0, 0x07, 0xD0, 0x07, 0xD0, 0 };
				byte[] arrReport = new byte[16 + arrBody.Length];
				arrReport[0] = (byte)'@';
				arrReport[1] = (byte)'P';
				arrReport[5] = (byte)(arrReport.Length - 6);
				arrReport[7] = 5;
				Buffer.BlockCopy(Ack(strUnitID, 0), 2, arrReport, 8, 8);
				Buffer.BlockCopy(arrBody, 0, arrReport, 16, arrBody.Length);
				stream.Write(arrReport, 0, arrReport.Length);
				Assert.Equal(Ack(strUnitID, 5), AdminPageDevices.Receive(stream, 12));
				string strPoint = AdminPageDevices.WaitForTrackPoint(48.858370, 2.294481);
				Assert.NotNull(strPoint);
				Assert.Equal("10 270", AdminPageDevices.TrackPointValue(strPoint, "CONCAT(ROUND(ground_speed), ' ', ROUND(heading))"));
			}
		}

		/// <summary>
		/// 032 with its camera and crash plug-ins: a unit logs in with a keep-alive (echoed); the picture request
		/// (_TakePicture) arrives as AT$GCAM and is answered by a report, the picture's two packages (@R) are
		/// acknowledged and stored by WelmeRel.Camera; the crash data request (_GetCrashData) arrives as AT$GDAT, the
		/// eight crash packets (report 14) are acknowledged and stored as one complete record by WelmeRel.Crash.
		/// </summary>
		[Fact]
		public void PictureAndCrashDataRequestsAreSentAndTheirDataStored()
		{
			const string strUnitID = "352964050784058";
			WelmeRel.Online.Directory.Device dev = AdminPageDevices.Register(strUnitID, ATRACK_GENERIC);
			using (TcpClient client = new TcpClient("127.0.0.1", 6000))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				byte[] arrKeepAlive = Ack(strUnitID, 1);
				stream.Write(arrKeepAlive, 0, arrKeepAlive.Length);
				Assert.Equal(arrKeepAlive, AdminPageDevices.Receive(stream, 12));

				AdminPageDevices.SendCommand(dev, "_TakePicture");
				Assert.Equal("AT$GCAM=3\r\n", Encoding.ASCII.GetString(AdminPageDevices.Receive(stream, 11)));
				byte[] arrReport = Report(2, strUnitID, "20240702120000,20240702120000,20240702120001,121512345,25245678,90,26,0,9,0,0,0,0,,2000,2000,\"\"");
				stream.Write(arrReport, 0, arrReport.Length);
				Assert.Equal(Ack(strUnitID, 2), AdminPageDevices.Receive(stream, 12));

				// @R, CRC, length (what follows the first 6 bytes), sequence, unit ID, RTC (seconds since 1970), package
				// index and count, data length, data.
				for (int i = 1; i <= 2; i++)
				{
					byte[] arrPicture = new byte[24 + 3];
					arrPicture[0] = (byte)'@';
					arrPicture[1] = (byte)'R';
					arrPicture[5] = 18 + 3;
					arrPicture[7] = (byte)(10 + i);
					Buffer.BlockCopy(Ack(strUnitID, 0), 2, arrPicture, 8, 8);
					Buffer.BlockCopy(new byte[] { 0x66, 0x84, 0x0A, 0x00, (byte)i, 2, 0, 3, (byte)i, 0xD8, 0xFF }, 0, arrPicture, 16, 11);
					stream.Write(arrPicture, 0, arrPicture.Length);
					Assert.Equal(Ack(strUnitID, 10 + i), AdminPageDevices.Receive(stream, 12));
				}
				Assert.Equal("2 2", Convert.ToString(AdminPageDevices.WaitFor("SELECT CONCAT(p.received_packages, ' ', COUNT(d.camera_picture_data_id)) FROM camera_picture p " +
					"JOIN camera_picture_data d ON d.camera_picture_id = p.camera_picture_id WHERE p.device_id = " + dev.ID + " AND p.received_packages = 2 GROUP BY p.camera_picture_id")));

				AdminPageDevices.SendCommand(dev, "_GetCrashData");
				Assert.Equal("AT$GDAT\r\n", Encoding.ASCII.GetString(AdminPageDevices.Receive(stream, 9)));
				// Eight packets of report 14: field 22 the packet number, field 23 fifty samples of x, y, z (signed
				// 16-bit hex, thousandths of g).
				for (int i = 0; i < 8; i++)
				{
					byte[] arrCrash = Encoding.ASCII.GetBytes("@P,0000,700," + (20 + i) + "," + strUnitID + ",20240702120500,20240702120500,20240702120501,121512345,25245678,90,14,0,9,0,0,0,0,,2000,2000,\"\"," + i + "," +
						new StringBuilder().Insert(0, "03E8FC180000", 50) + "\r\n");
					stream.Write(arrCrash, 0, arrCrash.Length);
					Assert.Equal(Ack(strUnitID, 20 + i), AdminPageDevices.Receive(stream, 12));
				}
				Assert.Equal("1 400 1 -1", Convert.ToString(AdminPageDevices.WaitFor("SELECT CONCAT(c.status, ' ', COUNT(*), ' ', MAX(i.x), ' ', MIN(i.y)) FROM crash c " +
					"JOIN crash_data_item i ON i.crash_id = c.crash_id WHERE c.user_id = " + DeviceUser.User.ID + " AND c.crash_time_stamp = '2024-07-02 12:05:00' GROUP BY c.crash_id")));
			}
		}

		/// <summary>
		/// A crash data request (_GetCrashData) sent to a registered unit that is not connected waits for it: once the
		/// unit logs in with a keep-alive, the request arrives as AT$GDAT and the command is delivered.
		/// </summary>
		[Fact]
		public void CrashDataRequestWaitsForTheUnitToConnect()
		{
			const string strUnitID = "352964050784074";
			WelmeRel.Online.Directory.Device dev = AdminPageDevices.Register(strUnitID, ATRACK_GENERIC);
			AdminPageDevices.SendCommand(dev, "_GetCrashData");
			using (TcpClient client = new TcpClient("127.0.0.1", 6000))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				byte[] arrKeepAlive = Ack(strUnitID, 1);
				stream.Write(arrKeepAlive, 0, arrKeepAlive.Length);
				Assert.Equal(arrKeepAlive, AdminPageDevices.Receive(stream, 12));
				Assert.Equal("AT$GDAT\r\n", Encoding.ASCII.GetString(AdminPageDevices.Receive(stream, 9)));
				TemplateMapperDevices.WaitForCommandDelivered(dev.ID, "_GetCrashData");
			}
		}

		/// <summary>
		/// The installed AX5 definition offers each of its fields once (the field mapping page lists one row for each).
		/// </summary>
		[Fact]
		public void Ax5DefinitionOffersEachFieldOnce()
		{
			WelmeRel.Online.Directory.DeviceDefinition devDef = new WelmeRel.Online.Directory.DeviceDefinitionReader().GetByGuid(new Guid("{D5699EA5-7B3D-4B55-A1FF-98C0E9DBA4DF}"));
			List<string> lstNames = devDef.GetAvailableMsgFieldDictEntries().Select(p => p.MessageField.Name).ToList();
			Assert.Equal(lstNames.Distinct().Count(), lstNames.Count);
			Assert.Contains("EngineOn", lstNames);
		}

		/// <summary>
		/// A text report as ATrackParser checks it: the length counts from the comma before the sequence number to the
		/// end, the CRC-16 (polynomial 0xA001, start 0) from the comma before the length to the end.
		/// </summary>
		private static byte[] Report(int iSeq, string strUnitID, string strFields)
		{
			string strData = "," + iSeq + "," + strUnitID + "," + strFields + "\r\n";
			string strTail = "," + strData.Length + strData;
			int iCrc = 0;
			foreach (byte b in Encoding.ASCII.GetBytes(strTail))
			{
				iCrc ^= b;
				for (int j = 0; j < 8; j++)
				{
					iCrc = (iCrc & 1) != 0 ? (iCrc >> 1) ^ 0xA001 : iCrc >> 1;
				}
			}
			return Encoding.ASCII.GetBytes("@P," + iCrc.ToString("X4", CultureInfo.InvariantCulture) + strTail);
		}

		private static byte[] Ack(string strUnitID, int iSeq)
		{
			byte[] arrAck = new byte[12];
			arrAck[0] = 0xFE;
			arrAck[1] = 0x02;
			byte[] arrID = BitConverter.GetBytes(ulong.Parse(strUnitID));
			for (int i = 0; i < 8; i++)
			{
				arrAck[2 + i] = arrID[7 - i];
			}
			arrAck[10] = (byte)(iSeq >> 8);
			arrAck[11] = (byte)iSeq;
			return arrAck;
		}
	}
}
