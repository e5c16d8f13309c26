/*
 * Checks the event report and two helpers of the report base class against the test gateway's
 * database. The first test writes a gate event row straight into the database and reads it back
 * through an EventReportSource built from a rule ID, a daily period and a one-user list. The other
 * two use TripSource, a minimal ReportSource subclass, to call its trip writing and its week
 * grouping without producing a whole report.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Privitix.Geo;
using WelmeRel.Online.Reporting;
using WelmeRel.Reports.Event;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class EventReportTests
	{
		public EventReportTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The event report (073): a gate event of the rule within today's period is written as a Data element of its
		/// user's SubReport.
		/// </summary>
		[Fact]
		public void EventOfRuleInPeriodIsReported()
		{
			const int RULE_ID = 7301;
			GateUser user = DeviceUser.User;
			// Drops the sub-second part (12:00:00.750 becomes 12:00:00), so the stamps agree with
			// the milliseconds columns, which the insert writes as 0.
			DateTime dtUtc = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			using (OdbcCommand cmd = new OdbcCommand("INSERT INTO gate_event (gate_event_expression_evaluator_id, application_id, user_id, stage, scheduled, " +
				"min_time_stamp, min_milliseconds, max_time_stamp, max_milliseconds) VALUES (?, ?, ?, 1, 0, ?, 0, ?, 0)", conn))
			{
				// ODBC binds parameters by position against the ? placeholders, so the names are
				// ignored and this order must match the column list.
				cmd.Parameters.AddWithValue("rule", RULE_ID);
				cmd.Parameters.AddWithValue("app", DeviceUser.Application.ID);
				cmd.Parameters.AddWithValue("user", user.ID);
				// The event spans the minute that ends now, which puts it inside today's period.
				cmd.Parameters.AddWithValue("min", dtUtc.AddMinutes(-1));
				cmd.Parameters.AddWithValue("max", dtUtc);
				conn.Open();
				cmd.ExecuteNonQuery();
			}

			Dictionary<string, ReportParameter> parameters = new Dictionary<string, ReportParameter>();
			parameters["EventRuleID"] = new GenericReportParameter(RULE_ID);
			parameters["Period"] = new DailyReportParameter();
			parameters["Users"] = new ArrayReportParameter(new object[] { user.ID });
			XPathNavigator report = new EventReportSource(DeviceUser.Application.ID, CultureInfo.InvariantCulture, null, parameters).XPathNavigator;

			// The user must appear both as the SubReport's owner and in the Data row beneath it.
			Assert.NotNull(report.SelectSingleNode("/Report/Body/SubReport[User/Username='" + DeviceUser.USERNAME + "']/Data[Username='" + DeviceUser.USERNAME + "']"));
		}

		/// <summary>
		/// A report source made without a locale writes a trip: its distance (1500 m) is written as it is, without a unit name.
		/// </summary>
		[Fact]
		public void TripIsWrittenByASourceWithoutALocale()
		{
			DateTime dtUtc = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
			ReportTrip trip = new ReportTrip(10, 1500, 2, new TrackPoint(new Position(16.0, 58.0), new Velocity(10, 0), dtUtc),
				new TrackPoint(new Position(16.0, 58.01), new Velocity(10, 0), dtUtc.AddMinutes(3)), TimeSpan.Zero);
			StringBuilder xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml))
			{
				new TripSource(DeviceUser.Application.ID).WriteTrip(writer, trip);
			}

			Assert.Contains("<Distance Unit=\"\">1500</Distance>", xml.ToString());
		}

		/// <summary>
		/// Trips on two Mondays a week apart (1 and 8 July 2024), grouped by week: each Monday makes a week of its own.
		/// </summary>
		[Fact]
		public void TripsOnMondaysOfTwoWeeksAreGroupedIntoTwoWeeks()
		{
			List<ReportTrip> trips = new List<ReportTrip>();
			foreach (DateTime dtUtc in new[] { new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc), new DateTime(2024, 7, 8, 12, 0, 0, DateTimeKind.Utc) })
			{
				trips.Add(new ReportTrip(10, 1500, 2, new TrackPoint(new Position(16.0, 58.0), new Velocity(10, 0), dtUtc),
					new TrackPoint(new Position(16.0, 58.01), new Velocity(10, 0), dtUtc.AddMinutes(3)), TimeSpan.Zero));
			}

			// Grouping returns an enumerable; copying it into a list counts the groups, one per
			// week.
			Assert.Equal(2, new List<ReportTrip>(new TripSource(DeviceUser.Application.ID).GroupReportTrips(trips, DateGrouping.Week)).Count);
		}

		/// <summary>
		/// The empty WriteXml only satisfies the abstract base; the constructor passes the
		/// invariant culture and a zero TimeSpan.
		/// </summary>
		private class TripSource : ReportSource
		{
			public TripSource(int iAppId) : base(iAppId, CultureInfo.InvariantCulture, TimeSpan.Zero)
			{
			}

			public override void WriteXml(XmlWriter writer)
			{
			}
		}
	}
}
