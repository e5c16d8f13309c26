using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Privitix.Geo;
using Privitix.Nmea.Command;
using Privitix.Time;
using WelmeRel.Client;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.Provider;
using WelmeRel.Reporting.v3.Provider.Event;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3.StyleClasses;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ReportDataProviderTests
	{
		public ReportDataProviderTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The event rule data provider (installed by the gateway's scan) collects a rule's events: a rule (ignition on) fires on
		/// a message sent over TCP 30175; a report over the provider's query, viewed for today, has the
		/// gateway process its data (_ReportDataProviderProcess); its resolution breaks at the event, so one stored row of the
		/// rule and user ends there (a true break) and the next starts there.
		/// </summary>
		[Fact]
		public void EventOfRuleIsCollectedIntoTheDataStore()
		{
			GateUser user = DeviceUser.User;
			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.Name = "Ignition on";
			rule.ApplicationID = DeviceUser.Application.ID;
			DigitalMessageExpression ignition = new DigitalMessageExpression();
			ignition.MessageFieldID = Convert.ToInt32(GatewayClient.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Ignition", "WelmeRel"));
			ignition.RelationalOperator = RelationalOperator.EQUAL;
			ignition.CompareValue = true;
			rule.Expressions.Add(ignition);
			rule.Update();
			GatewayClient.Trusted(new SystemUser(), new DisconnectDeviceCmdBuilder(rule.ApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));

			// The ignition goes on a second after the user's reset point (ignition off).
			DeviceUser.Reset();
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect("TRUST", DeviceUser.USERNAME, null, DeviceUser.Application.ID);
			try
			{
				SendMessage message = new SendMessage(new TrackPoint(new Position(1.5, 1.5, 0), new Velocity(0, 270), new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond + TimeSpan.TicksPerSecond, DateTimeKind.Utc)), "WelmeRel");
				message.AddMessageRecord("Ignition", true);
				client.CmdToServer(message);
			}
			finally
			{
				client.Disconnect();
			}
			Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ? AND user_id = ?", rule.ID, user.ID));
			DateTime dtEvent = Convert.ToDateTime(GatewayClient.Scalar("SELECT min_time_stamp FROM gate_event WHERE gate_event_expression_evaluator_id = ? AND user_id = ?", rule.ID, user.ID));

			ReportDataProvider provider = new List<ReportDataProvider>(new ReportDataProviderReader().GetAll()).Find(p => p is EventRuleReportDataProvider);
			ReportDefinitionWriter definition = new ReportDefinitionWriter { Name = "Rule events", QueryID = provider.QueryID, State = "saved", ScopeID = Guid.NewGuid().ToString() };
			definition.TableDefinition = TableDefinition.CreateFromQuery(definition.Query);
			definition.Update();
			ReportWriter report = new ReportWriter { Name = "Rule events", ReportDefinitionID = definition.ID, ApplicationID = DeviceUser.Application.ID };
			ParameterValues parameters = new ParameterValues();
			parameters.AddParameter("Period", new DailyReportParameter(TimeSpan.Zero, new TimeSpan(0, 23, 59, 59, 999)));
			report.Parameters = parameters;
			report.Update();
			JobHandle job = new ReportReader().GetById(report.ID).View(Report.ClientContext.UI, new JobOptions { DoSend = SendReport.DoNotSend });

			string strSql = "SELECT COUNT(*) FROM reportv3_data_store WHERE report_data_provider_id = ? AND " + provider.Columns.GetColumn("EventRuleID").ReportDataStoreSlot.ColumnName + " = ? AND " +
				provider.Columns.GetColumn("UserID").ReportDataStoreSlot.ColumnName + " = ? AND " + provider.Columns.GetColumn("RuleName").ReportDataStoreSlot.ColumnName + " = ? AND (data_time_stamp_end = ? AND true_break = 1 OR data_time_stamp_start = ?)";
			for (int i = 0; i < 120 && !JobHandle.Get(job.ID).IsDataReady(); i++)
			{
				Thread.Sleep(250);
			}
			Assert.True(JobHandle.Get(job.ID).IsDataReady());
			Assert.Equal(2L, GatewayClient.Count(strSql, provider.ID, rule.ID, user.ID, "Ignition on", dtEvent, dtEvent));
		}

		/// <summary>A rule's Monday period (08:00 to 23:59:59.999) runs on into its Tuesday period starting at midnight: the
		/// event rule provider adds no ghost message to a Monday's loaded messages.</summary>
		[Fact]
		public void WeekdayPeriodRunningOnIntoTheNextDayGetsNoGhost()
		{
			DayOfWeekPeriodEvaluatorPreCondition preCondition = new DayOfWeekPeriodEvaluatorPreCondition();
			preCondition.Periods.Add(new DayOfWeekPeriod(new TimeSpan(8, 0, 0), new TimeSpan(0, 23, 59, 59, 999), PeriodDayOfWeek.Monday, PeriodEvaluationMethod.Inside));
			preCondition.Periods.Add(new DayOfWeekPeriod(TimeSpan.Zero, new TimeSpan(17, 0, 0), PeriodDayOfWeek.Tuesday, PeriodEvaluationMethod.Inside));
			EventRuleReportDataProvider provider = new EventRuleReportDataProvider();
			typeof(EventRuleReportDataProvider).GetField("m_preCondition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, preCondition);
			typeof(EventRuleReportDataProvider).GetField("m_evaluator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, new EventExpressionEvaluatorWriter().ToBag());

			int iApplicationID = DeviceUser.Application.ID;
			DateTime dtMonday = new Privitix.Localization.TimeZoneManager().GetApplicationResource(iApplicationID).ToUniversalTime(new DateTime(2024, 1, 8));
			List<GateMessage> messages = new List<GateMessage> { new GateMessage(new TrackPoint(new Position(1.5, 1.5, 0), new Velocity(0, 0), dtMonday.AddHours(7)), new GateMessageRecord[0], dtMonday.AddHours(7), DeviceUser.User.ID, 0) };
			typeof(EventRuleReportDataProvider).GetMethod("OnMessagesLoaded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(provider,
				new object[] { new ReportDataProviderContext(null, null, iApplicationID), messages, DeviceUser.User.ID, dtMonday, dtMonday.AddDays(1) });
			Assert.Single(messages);
		}

		/// <summary>A column value change resolution restored to a state saved while its column was empty breaks when
		/// the column gets a value again.</summary>
		[Fact]
		public void ChangeResolutionRestoredToAnEmptyValueBreaksOnTheNextValue()
		{
			ChangeResolution change = new ChangeResolution { CustomData = "RuleName" };
			change.Provider = new List<ReportDataProvider>(new ReportDataProviderReader().GetAll()).Find(p => p is EventRuleReportDataProvider);
			Assert.False(change.Break(null, field => null));
			object oState = change.SaveState();
			Assert.True(change.Break(null, field => "Ignition on"));
			change.RestoreState(oState);
			Assert.True(change.Break(null, field => "Ignition on"));
		}

		/// <summary>A period over the spring DST change (Europe/Stockholm, 31 March 2024) that starts in the afternoon of
		/// 30 March: the execution plan's first day is 30 March.</summary>
		[Fact]
		public void ExecutionPlanOverDstChangeKeepsItsFirstDay()
		{
			Privitix.Localization.TimeZone stockholm = new Privitix.Localization.TimeZoneManager().GetResource("Europe/Stockholm");
			ExecutionPlan plan = ExecutionPlan.Create(stockholm, new DateTime(2024, 3, 30, 14, 0, 0, DateTimeKind.Utc), new DateTime(2024, 4, 2, 8, 0, 0, DateTimeKind.Utc));
			Assert.Equal(new DateTime(2024, 3, 29, 23, 0, 0, DateTimeKind.Utc), plan.FirstStart);
		}

		/// <summary>A query's user id parameter holding a long (as a JSON number is read) is written into its SQL.</summary>
		[Fact]
		public void QueryWritesAUserIdGivenAsLong()
		{
			SystemQuery query = new SystemQuery("UserById", new Query.QueryTexts("SELECT user_id FROM users WHERE user_id = [UserID]"));
			ParameterValues parameters = new ParameterValues();
			parameters.AddParameter("UserID", new GenericReportParameter((long)DeviceUser.User.ID), ParameterValues.TypedParameters.Users);
			string strSql = null;
			MessageProviderTests.InSession(() => strSql = query.ParseSql(parameters));
			Assert.EndsWith("user_id = " + DeviceUser.User.ID, strSql.Trim());
		}

		/// <summary>A report rendered as PDF whose markup column has a strong tag in its first cell only: the next cell of
		/// that column is written in a regular font.</summary>
		[Fact]
		public void PdfBoldCellLeavesTheNextCellOfItsColumnRegular()
		{
			SystemQuery query = new SystemQuery("Markup", new Query.QueryTexts("SELECT '<strong>Bold</strong>' AS Name UNION ALL SELECT 'Plain'"));
			TableDefinition table = TableDefinition.CreateFromQuery(query);
			table.Regions[0].Header.Rows[0].Columns[0].Layout = new Layout("font-family:DejaVu Sans;font-weight:bold");
			table.Regions[0].Item.Rows[0].Columns[0].Layout = new Layout("font-family:DejaVu Sans");
			table.Regions[0].Item.Rows[0].Columns[0].EscapeContent = false;
			string strPdf = Path.GetTempFileName();
			MessageProviderTests.InSession(() =>
			{
				using (FileStream pdf = File.Create(strPdf))
				{
					new MigraDocRenderer().Render(new ReportGenerationContext(), pdf, new Report("Markup", null, query, table, 0, null, DeviceUser.Application, null, Guid.Empty));
				}
			});

			Process pdffonts = Process.Start(new ProcessStartInfo("pdffonts", "\"" + strPdf + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
			string strFonts = pdffonts.StandardOutput.ReadToEnd();
			pdffonts.WaitForExit();
			File.Delete(strPdf);
			Assert.Matches(@"\+DejaVu Sans,Bold\s", strFonts);
			Assert.Matches(@"\+DejaVu Sans\s", strFonts);
		}

		/// <summary>A stored report (061) renamed without its parameters being read keeps its stored parameter rows.</summary>
		[Fact]
		public void RenamedStoredReportKeepsItsParameters()
		{
			StoredReport report = new StoredReport();
			report.Name = "Weekly";
			report.Parameters = new Dictionary<string, ReportParameter> { { "Days", new GenericReportParameter(7) } };
			report.Update();
			StoredReport renamed = new StoredReport();
			renamed.LoadByID(report.ID);
			renamed.Name = "Weekly trips";
			renamed.Update();
			Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM report_parameter WHERE report_id = ?", report.ID));
		}
	}
}
