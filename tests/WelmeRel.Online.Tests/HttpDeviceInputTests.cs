/*
 * Sends a device's login and position sentences to the gateway's HTTP listener and polls the
 * database to check that a right password stores the position and a wrong one stores nothing.
 * Report builds and sends the request; Wait polls a condition until it holds or times out.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Privitix.Geo;
using Privitix.Nmea;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class HttpDeviceInputTests
	{
		public HttpDeviceInputTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A device reports over HTTP to the WelmeRel HTTP listener (:8008/WelmeRel/?cmd=...): its login and
		/// position sentences in one request are answered with the session sentence and the position is stored; a
		/// report with a wrong password stores nothing.
		/// </summary>
		[Fact]
		public void HttpReportIsStoredAndAWrongPasswordIsNot()
		{
			GateUser user = DeviceUser.User;
			DeviceUser.Reset();
			DateTime dtUtc = DateTime.UtcNow;
			string strAnswer = Report(DeviceUser.PASSWORD, new Position(11.9746, 57.7089, 12), dtUtc);
			Assert.Contains("$FRSES", strAnswer);
			// Latitude is kept in ten-millionths of a degree, so 577089000 / 10000000 rounds to
			// 57.7089.
			string strSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = " +
				user.ID + " AND ROUND(d.latitude / 10000000, 4) = {0}";
			Assert.True(Wait(() => Convert.ToInt64(GatewayFixture.Scalar(string.Format(strSql, "57.7089"))) == 1));

			// A different position and a later time keep this report from matching the first one.
			Assert.DoesNotContain("$FRSES", Report("wrong", new Position(12.5, 55.5, 3), dtUtc.AddSeconds(1)));
			// A missing row cannot be polled for, so a fixed pause gives the gateway time to store
			// anything it might.
			Thread.Sleep(1000);
			Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar(string.Format(strSql, "55.5"))));
		}

		internal static string Report(string strPassword, Position position, DateTime dtUtc, double dHeading = 180)
		{
			// Both sentences go in one cmd value, login first, so one request carries them both.
			string strCmd = Encoding.ASCII.GetString(new FRLIN(null, DeviceUser.User.Username, strPassword).ToByteArray()) +
				Encoding.ASCII.GetString(new FRPOS(position, new Velocity(5, dHeading), dtUtc, DeviceUser.USERNAME).ToByteArray());
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:8008/WelmeRel/?cmd=" + Uri.EscapeDataString(strCmd));
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		internal static bool Wait(Func<bool> condition)
		{
			// Up to 60 tries, 500 ms apart (about 30 seconds); the final check lets a late success
			// still count.
			for (int i = 0; i < 60 && !condition(); i++)
			{
				Thread.Sleep(500);
			}
			return condition();
		}
	}
}
