using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Scheduling.Triggers;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Provider;
using WelmeRel.Reporting.v3.Rendering;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// Reporting as the VehicleTracker administrator uses it: positions sent over TCP 30175 reported by the legacy
	/// distance report (072 on 074's StoredReportControl) and by a v3 report (068's data providers, 071's pages).
	/// </summary>
	[Collection("Site")]
	public class ReportingTests
	{
		/// <summary>The trip's day: ten days back, so that no other test's positions fall in it.</summary>
		private static readonly DateTime TripDay = DateTime.UtcNow.Date.AddDays(-10);

		/// <summary>The local SMTP server's port (aiosmtpd, a Maildir spool).</summary>
		internal const int SMTP_PORT = 31026;

		private static readonly object m_oTripSync = new object();
		private static bool m_bTripSent;
		private static bool m_bRouteSaved;
		private static string m_strReport;

		private readonly SiteFixture m_site;

		public ReportingTests(SiteFixture site)
		{
			m_site = site;
			Assert.True(SiteUser.User.ID > 0);
		}

		/// <summary>
		/// The distance report page (weekly, custom period of the trip's day) shows the distance that the trip's
		/// positions make: three points 0.01 degrees of latitude apart, about 2.2 km.
		/// </summary>
		[Fact]
		public void DistanceReportShowsTheTripsDistance()
		{
			SendTrip();
			SiteClient client = VehicleTrackerTests.Login(new SiteClient());
			client.Get("Reports/DistanceReport/DistanceReport.aspx?type=weekly&appid=" + SiteUser.Application.ID);
			int iDay = (int)(TripDay - new DateTime(2000, 1, 1)).TotalDays;
			SelectDay(client, "CalendarFrom", iDay);
			SelectDay(client, "CalendarTo", iDay);
			Match user = Regex.Match(client.Html, "name=\"([^\"]*CheckBoxListUsers\\$\\d+)\" value=\"(\\d+)\" /><label[^>]*>Web<");
			Assert.True(user.Success, client.Html);
			VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "TextBoxName", "Trips" }, { user.Groups[1].Value, user.Groups[2].Value },
				{ "CheckBoxFullDay", "on" }, { "$Period", "RadioButtonCustom" } }, "ButtonRender");

			Match total = Regex.Match(client.Html, "<tr class=\"total\">.*?<td class=\"distance\">([0-9.]+) km<", RegexOptions.Singleline);
			Assert.True(total.Success, client.Html);
			Assert.Equal(2.2, double.Parse(total.Groups[1].Value, CultureInfo.InvariantCulture), 1);
		}

		/// <summary>
		/// The event report page: a rule of the application (speed above 15 m/s, as the rule editor saves it) fires on a live
		/// position that the site user sends over TCP 30175 (history positions pass no live rule); the report of that day
		/// (custom period) shows the rule's name and its event.
		/// </summary>
		[Fact]
		public void EventReportShowsTheRulesEvent()
		{
			DateTime dtAt = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
			WelmeRel.Online.Event.EventExpressionEvaluatorWriter rule = new WelmeRel.Online.Event.EventExpressionEvaluatorWriter { Name = "Fast trip", ApplicationID = SiteUser.Application.ID, SupportUI = true };
			WelmeRel.Online.Event.AnalogMessageExpression speed = new WelmeRel.Online.Event.AnalogMessageExpression { CompareValue = 15, RelationalOperator = WelmeRel.Online.Event.RelationalOperator.GREATER,
				MessageFieldID = Convert.ToInt32(SiteFixture.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Speed", "WelmeRelDevice")) };
			rule.Expressions.Add(speed);
			rule.Update();
			// As the rule editor does after a save: the application's devices reconnect to load the rule.
			WelmeRel.Client.WelmeRelClientCmd system = new WelmeRel.Client.WelmeRelClientCmd("127.0.0.1", 30175);
			system.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			system.CmdToServer(new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder(rule.ApplicationID, Privitix.Nmea.Command.DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));
			system.Disconnect();
			using (TcpClient tcp = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = tcp.GetStream();
				stream.ReadTimeout = 20000;
				VehicleTrackerTests.Send(stream, new FRLIN(null, SiteUser.USERNAME, SiteUser.PASSWORD));
				Assert.StartsWith("$FRSES", new StreamReader(stream).ReadLine());
				VehicleTrackerTests.Send(stream, new FRPOS(new Position(11.90, 57.70, 20), new Velocity(18.5, 0), dtAt, SiteUser.USERNAME));
				for (int i = 0; i < 40 && Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ?", rule.ID)) == 0; i++)
				{
					Thread.Sleep(500);
				}
			}

			SiteClient client = VehicleTrackerTests.Login(new SiteClient());
			client.Get("Reports/EventReport/EventReport.aspx?appid=" + SiteUser.Application.ID);
			int iDay = (int)(dtAt.Date - new DateTime(2000, 1, 1)).TotalDays;
			SelectDay(client, "CalendarFrom", iDay);
			SelectDay(client, "CalendarTo", iDay);
			VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "TextBoxReportName", "Fast trips" }, { "DropDownListEventRules", rule.ID.ToString() },
				{ "CheckBoxFullDay", "on" }, { "$Period", "RadioButtonCustom" } }, "ButtonRender");

			Assert.True(client.Html.Contains("<h1>Fast trip Fast trips</h1>"), client.Html);
			Match start = Regex.Match(client.Html, "<tr class=\"event\">\\s*<td>[^<]*</td>\\s*<td>[^<]*</td>\\s*<td>([^<]+)</td>");
			Assert.True(start.Success, client.Html);
			Assert.Equal(dtAt, DateTime.Parse(start.Groups[1].Value, CultureInfo.InvariantCulture));
		}

		/// <summary>An event report saved on its page opens for editing with its rule and its hours selected.</summary>
		[Fact]
		public void SavedEventReportOpensForEditingWithItsRule()
		{
			WelmeRel.Online.Event.EventExpressionEvaluatorWriter rule = new WelmeRel.Online.Event.EventExpressionEvaluatorWriter { Name = "Edited rule", ApplicationID = SiteUser.Application.ID, SupportUI = true };
			rule.Expressions.Add(new WelmeRel.Online.Event.AnalogMessageExpression { CompareValue = 15, RelationalOperator = WelmeRel.Online.Event.RelationalOperator.GREATER,
				MessageFieldID = Convert.ToInt32(SiteFixture.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Speed", "WelmeRelDevice")) });
			rule.Update();
			SiteClient client = VehicleTrackerTests.Login(new SiteClient());
			client.Get("Reports/EventReport/EventReport.aspx?appid=" + SiteUser.Application.ID);
			VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "TextBoxReportName", "Edited events" }, { "DropDownListEventRules", rule.ID.ToString() },
				{ "DropDownListTimeFilterFrom", "8" }, { "DropDownListTimeFilterTo", "16" }, { "$Period", "RadioButtonDaily" } }, "ButtonSave");
			object oReportID = SiteFixture.Scalar("SELECT MAX(report_id) FROM report WHERE report_name = ?", "Edited events");

			client.Get("Reports/EventReport/EventReport.aspx?reportmode=1&reportid=" + oReportID + "&appid=" + SiteUser.Application.ID);
			Assert.Matches("<option selected=\"selected\" value=\"" + rule.ID + "\">Edited rule</option>", client.Html);
			Assert.Matches("(?s)DropDownListTimeFilterTo\"[^>]*>(?:(?!</select>).)*<option selected=\"selected\" value=\"16\">", client.Html);
		}

		/// <summary>
		/// A report run with a parameter missing shows the page's own message: the distance report previewed without a
		/// period, Render.aspx opened without its report specification.
		/// </summary>
		[Fact]
		public void ReportRunWithAMissingParameterShowsTheCodesMessage()
		{
			SiteClient client = VehicleTrackerTests.Login(new SiteClient());
			client.Get("Reports/DistanceReport/DistanceReport.aspx?type=weekly&appid=" + SiteUser.Application.ID);
			Match user = Regex.Match(client.Html, "name=\"([^\"]*CheckBoxListUsers\\$\\d+)\" value=\"(\\d+)\"");
			VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "TextBoxName", "Trips" }, { user.Groups[1].Value, user.Groups[2].Value } }, "ButtonRender");
			Assert.Equal("Select a period.", client.Text("LabelError"));

			client.Get("Reporting/Render.aspx?rpt=");
			Assert.Equal("Could not find report specification in QueryString", client.Text("LabelErrorMessage"));
		}

		/// <summary>
		/// A v3 report over the position data provider with a distance column: Render.aspx runs it for the trip's day in
		/// HTML (the page shows the table) and as PDF (the PDF's text holds the same figure).
		/// </summary>
		[Fact]
		public void V3ReportShowsTheTripsDistanceInHtmlAndPdf()
		{
			SendTrip();
			SiteClient client = OpenReport();
			Match distance = Regex.Match(RenderV3(client, "HTML").Html, "<th[^>]*>Distance</th></tr><tr class=\"i\">(?:<td>[^<]*</td>)*<td>([0-9.]+)</td></tr>");
			Assert.True(distance.Success, client.Html);
			Assert.Equal(2.2, double.Parse(distance.Groups[1].Value, CultureInfo.InvariantCulture) / 1000, 1);

			client = OpenReport();
			byte[] arrPdf = RenderV3(client, "PDF").Body;
			Assert.StartsWith("%PDF", client.Html);
			string strPdf = Path.Combine(m_site.Root, "Trips.pdf");
			File.WriteAllBytes(strPdf, arrPdf);
			Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + strPdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
			string strText = pdftotext.StandardOutput.ReadToEnd();
			pdftotext.WaitForExit();
			Assert.Contains(distance.Groups[1].Value, strText);
		}

		/// <summary>
		/// The v3 report scheduled for e-mail (as the e-mail scheduling control schedules it: to a user tag, as PDF) a few
		/// seconds ahead: the service's scheduler runs SendReportScheduledTask, the job's data is processed and rendered,
		/// and SendEmailReportCmdExe mails it through the SMTP route that SiteAdmin saves to the local SMTP server.
		/// </summary>
		[Fact]
		public void ScheduledReportArrivesByMail()
		{
			SendTrip();
			using (Process smtp = StartMailServer())
			{
				try
				{
					int iReportID = int.Parse(Regex.Match(DefineReport(), "\\d+").Value);
					DateTime dtAt = DateTime.UtcNow.AddSeconds(10);
					ReportWriter.Schedule(iReportID, new List<ReportRenderer>(new ReportRendererReader().GetAll()).Find(r => r.Name == "PDF").ID,
						new CalendarTrigger(CalendarTrigger.WeekInMonth.Every, CalendarTrigger.DaysInWeek.All, dtAt.Hour, dtAt.Minute, dtAt.Second,
							new Privitix.Localization.TimeZoneManager().GetApplicationResource(SiteUser.Application.ID)), ReportDeliveryTransport.Email);

					string strMail = WaitForMail("webadmin@example.test");
					Assert.NotNull(strMail);
					Assert.Contains("application/pdf", strMail);
				}
				finally
				{
					smtp.Kill();
				}
			}
		}

		/// <summary>
		/// Render.aspx's "Send e-mail" to addresses other than the viewer's, two in a row: the page makes each address's
		/// e-mail device (the external user's), and the service processes and renders the report and mails it to each
		/// through the SMTP route.
		/// </summary>
		[Fact]
		public void ReportIsEmailedToAnotherAddress()
		{
			SendTrip();
			using (Process smtp = StartMailServer())
			{
				try
				{
					foreach (string strTo in new[] { "fleet@example.test", "crew@example.test" })
					{
						SiteClient client = OpenReport();
						VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "DropDownListRenderers", VehicleTrackerTests.Option(client.Html, "DropDownListRenderers", "^PDF$") },
							{ "DropDownListPeriodValues", "-10" }, { "CheckBoxSendEmail", "on" }, { "TextBoxSendEmail", strTo } }, "ButtonRender");
						Assert.Contains(strTo, client.Text("LabelMessage"));

						string strMail = WaitForMail(strTo);
						Assert.NotNull(strMail);
						Assert.Contains("application/pdf", strMail);
					}
				}
				finally
				{
					smtp.Kill();
				}
			}
		}

		/// <summary>
		/// A SiteAdmin administrator defines a report in Reporting/Manage Reports (071's ReportDefinitionControl): the
		/// list's New, the empty template, a query written in the query editor, the definition's name, saved; the list
		/// shows it, stored as saved over that query.
		/// </summary>
		[Fact]
		public void AdministratorDefinesAReportInManageReports()
		{
			SiteClient client = OpenManageReports();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewReportDefinition"), "New" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListTemplates"), "0" }, { SiteAdminUser.Field(client, "$ButtonNext"), "Next" } });
			// Each button of the definition's setup and of the query editor shows its words.
			Assert.DoesNotMatch("type=\"submit\"[^>]*value=\"\"", client.Html);
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$QueryEditorButton"), "Query" } });
			Assert.DoesNotMatch("type=\"submit\"[^>]*value=\"\"", client.Html);
			// The editor lists the stored queries with their columns, the data providers' among them.
			Assert.Matches("LinkButtonQuery[^>]*>GateMessageReportDataProvider<", client.Html);
			Assert.DoesNotContain("SCHEMA failed", client.Html);
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$TextBoxName"), "OneRow" },
				{ SiteAdminUser.Field(client, "$TextBoxMySQL"), "SELECT * FROM Users" }, { SiteAdminUser.Field(client, "$ReportQuery$ButtonSave"), "Save" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$ButtonBack"), "Back" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$SetupReportDefinition$TextBoxName"), "Defined on the page" },
				{ SiteAdminUser.Field(client, "$ButtonSaveReportDefinition"), "Save" } });

			Assert.Contains(">Defined on the page<", client.Html);
			Assert.Equal("saved", SiteFixture.Scalar("SELECT d.state FROM reportv3_report_definition d JOIN reportv3_query q ON q.report_query_id = d.query_id " +
				"WHERE d.name = 'Defined on the page' AND q.name = 'OneRow' ORDER BY d.report_definition_id DESC LIMIT 1"));
		}

		/// <summary>
		/// A report over the position data provider defined on Manage Reports alone: the data provider editor (the view
		/// list's "Data providers") adds a GPS distance column to the provider; the query editor takes the provider's
		/// query with its Period parameter and a Users parameter added through "add parameter" (a definition over the
		/// provider must name its users); the definition is saved over that query.
		/// </summary>
		[Fact]
		public void PositionReportDefinedInManageReports()
		{
			SiteClient client = OpenManageReports();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewReportDefinition"), "New" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListTemplates"), "0" }, { SiteAdminUser.Field(client, "$ButtonNext"), "Next" } });
			string strView = SiteAdminUser.Field(client, "$RadioButtonListView");
			client.PostBack(new Dictionary<string, string> { { strView, "Data providers" }, { "__EVENTTARGET", strView + "$2" } });
			SiteAdminUser.Click(client, "GateMessageReportDataProvider");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListColumnType"), "Distance (GPS)" }, { SiteAdminUser.Field(client, "$ButtonAddColumn"), "Add" } });
			// The GPS distance reads the positions; its field is any number the provider gives.
			SiteAdminUser.Click(client, "LinkButtonUpdateColumn", new Dictionary<string, string> { { SiteAdminUser.Field(client, "$TextBoxColName"), "TripDistance" },
				{ SiteAdminUser.Field(client, "$DropDownListColField"), "Odometer" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonSaveProvider"), "Save" } });

			// Saved, the query editor lists the provider's query with the new column.
			SiteAdminUser.Click(client, "GateMessageReportDataProvider");
			Assert.Contains("GateMessageReportDataProvider.TripDistance", client.Html);
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonAddParameter"), "Add" } });
			string strType = SiteAdminUser.Field(client, "$DropDownListParamType");
			client.PostBack(new Dictionary<string, string> { { strType, "WelmeRel.Reporting.v3.QueryReportSqlParameter" }, { "__EVENTTARGET", strType } });
			string strQueries = SiteAdminUser.Field(client, "$DropDownListQueries");
			client.PostBack(new Dictionary<string, string> { { strQueries, "Users" }, { "__EVENTTARGET", strQueries } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$TextBoxParamName"), "UserID" }, { SiteAdminUser.Field(client, "$CheckBoxMultiValue"), "on" },
				{ SiteAdminUser.Field(client, "$ReportParameterEdit$ButtonAdd"), "Add" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$TextBoxName"), "TripsOnThePage" }, { SiteAdminUser.Field(client, "$ReportQuery$ButtonSave"), "Save" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$ButtonBack"), "Back" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$SetupReportDefinition$TextBoxName"), "Trips on the page" },
				{ SiteAdminUser.Field(client, "$ButtonSaveReportDefinition"), "Save" } });

			Assert.Contains(">Trips on the page<", client.Html);
			Assert.Equal(2L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM reportv3_report_definition d JOIN reportv3_query q ON q.report_query_id = d.query_id " +
				"JOIN reportv3_query_parameter p ON p.report_query_id = q.report_query_id WHERE d.name = 'Trips on the page' AND d.state = 'saved' AND q.query LIKE '%.TripDistance%' " +
				"AND p.param_name IN ('Period', 'UserID')")));
		}

		/// <summary>
		/// A query whose name has markup, over another query: the query editor's list and the other query's Save and
		/// Delete warnings show the name as text.
		/// </summary>
		[Fact]
		public void QueryNameWithMarkupIsShownAsText()
		{
			const string NAME = "'Halts&lt;b&gt;late&lt;/b&gt;'";
			new QueryWriter(new UserQuery(null, "Halts", new Query.QueryTexts("SELECT user_id FROM users", ""))).Update();
			new QueryWriter(new UserQuery(null, "Halts<b>late</b>", new Query.QueryTexts("SELECT * FROM Halts", ""))).Update();
			SiteClient client = SaveQueryInTheEditor("HaltsReread");
			Assert.Contains(">Halts&lt;b&gt;late&lt;/b&gt;<", client.Html);

			SiteAdminUser.Click(client, "Halts");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$ButtonSave"), "Save" } });
			Assert.Contains("Changes to this query may affect following queries to<br />" + NAME, client.Html);
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$ButtonDeleteQuery"), "Delete" } });
			Assert.Contains("Removing this query will break following queries:<br />" + NAME, client.Html);
		}

		/// <summary>A query whose name is longer than the stored name can hold is not written: the editor does not say it saved.</summary>
		[Fact]
		public void QueryThatIsNotStoredIsNotShownAsSaved()
		{
			SiteClient client = OpenManageReports();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewReportDefinition"), "New" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListTemplates"), "0" }, { SiteAdminUser.Field(client, "$ButtonNext"), "Next" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$QueryEditorButton"), "Query" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$TextBoxName"), new string('Q', 300) },
				{ SiteAdminUser.Field(client, "$TextBoxMySQL"), "SELECT * FROM Users" }, { SiteAdminUser.Field(client, "$ReportQuery$ButtonSave"), "Save" } });
			Assert.DoesNotContain("Saved query successfully!", client.Html);
			Assert.Equal(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM reportv3_query WHERE name LIKE 'QQQ%'")));
		}

		/// <summary>Save on a query that another query reads shows the warning and writes nothing: the editor does not say it saved.</summary>
		[Fact]
		public void QueryWithDependentQueriesIsNotShownAsSavedBeforeTheWarningIsAnswered()
		{
			new QueryWriter(new UserQuery(null, "Pauses", new Query.QueryTexts("SELECT * FROM Users", ""))).Update();
			new QueryWriter(new UserQuery(null, "LongPauses", new Query.QueryTexts("SELECT * FROM Pauses", ""))).Update();
			SiteClient client = OpenManageReports();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewReportDefinition"), "New" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListTemplates"), "0" }, { SiteAdminUser.Field(client, "$ButtonNext"), "Next" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$QueryEditorButton"), "Query" } });
			SiteAdminUser.Click(client, "Pauses");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$ButtonSave"), "Save" } });
			Assert.Contains("Changes to this query may affect following queries to<br />'LongPauses'", client.Html);
			Assert.DoesNotContain("Saved query successfully!", client.Html);
		}

		/// <summary>
		/// A GPS distance column added to the position data provider on Manage Reports after the service has rendered a
		/// report (and so read the stored queries once): the provider's Save has the service read them again, and a report
		/// over a query that takes the new column from the provider renders it.
		/// </summary>
		[Fact]
		public void ReportRendersAColumnAddedToTheProviderAfterTheServiceRenderedOne()
		{
			SendTrip();
			RenderV3(OpenReport(), "HTML");
			SiteClient client = OpenManageReports();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewReportDefinition"), "New" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListTemplates"), "0" }, { SiteAdminUser.Field(client, "$ButtonNext"), "Next" } });
			string strView = SiteAdminUser.Field(client, "$RadioButtonListView");
			client.PostBack(new Dictionary<string, string> { { strView, "Data providers" }, { "__EVENTTARGET", strView + "$2" } });
			SiteAdminUser.Click(client, "GateMessageReportDataProvider");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListColumnType"), "Distance (GPS)" }, { SiteAdminUser.Field(client, "$ButtonAddColumn"), "Add" } });
			SiteAdminUser.Click(client, "LinkButtonUpdateColumn", new Dictionary<string, string> { { SiteAdminUser.Field(client, "$TextBoxColName"), "LaterDistance" },
				{ SiteAdminUser.Field(client, "$DropDownListColField"), "Odometer" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonSaveProvider"), "Save" } });

			// Through 068's writer, not the query editor (whose Save tells the service too): only the provider's Save does.
			QueryWriter query = new QueryWriter(new UserQuery(null, "LaterTrips", new Query.QueryTexts("SELECT GateMessageReportDataProvider.LaterDistance FROM GateMessageReportDataProvider", "")));
			query.Update();
			Assert.Contains(">LaterDistance</th>", RenderV3(OpenReport(query.ID), "HTML").Html);
		}

		/// <summary>
		/// A definition with a report removed through the list's Remove: the service's RemoveReportDefinitionCmdExe
		/// removes the report, and 070's ReportWriterHandler logs it as the administrator's user action.
		/// </summary>
		[Fact]
		public void RemovedDefinitionsReportIsLoggedAsAUserAction()
		{
			// Over the position data provider's query (that DefineReport makes): the service reads only the reports of a definition with a query.
			int iQueryID = new ReportDefinitionReader().GetById(int.Parse(Regex.Match(DefineReport(), "DefID\":(\\d+)").Groups[1].Value)).Query.ID;
			ReportDefinitionWriter definition = new ReportDefinitionWriter { Name = "To be removed", QueryID = iQueryID, State = "saved", ScopeID = Guid.NewGuid().ToString(), TableDefinition = TableDefinition.CreateEmpty() };
			definition.Update();
			ReportWriter report = new ReportWriter { Name = "Removed with its definition", ReportDefinitionID = definition.ID, ApplicationID = SiteUser.Application.ID,
				RendererID = new List<ReportRenderer>(new ReportRendererReader().GetAll()).Find(r => r.Name == "PDF").ID };
			report.Update();

			SiteClient client = OpenManageReports();
			Match remove = Regex.Match(client.Html, ">To be removed<.*?__doPostBack\\(&#39;([^&]*LinkButtonRemoveReportDefinition)&#39;", RegexOptions.Singleline);
			Assert.True(remove.Success, client.Html);
			client.PostBack(new Dictionary<string, string> { { "__EVENTTARGET", remove.Groups[1].Value }, { "__EVENTARGUMENT", "" } });
			Assert.DoesNotContain(">To be removed<", client.Html);

			string strSql = "SELECT COUNT(*) FROM user_action a JOIN users u ON u.user_id = a.user_id WHERE u.username = ? AND a.category = 'Reports' AND a.message = ?";
			string strMessage = "Removed report 'Removed with its definition' (" + report.ID + ").";
			for (int i = 0; i < 40 && Convert.ToInt64(SiteFixture.Scalar(strSql, SiteAdminUser.USERNAME, strMessage)) == 0; i++)
			{
				Thread.Sleep(250);
			}
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar(strSql, SiteAdminUser.USERNAME, strMessage)));
			Assert.Equal(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM reportv3_report WHERE report_id = ?", report.ID)));
		}

		/// <summary>A definition whose name has markup is listed on Manage Reports as text.</summary>
		[Fact]
		public void DefinitionNameWithMarkupIsListedAsText()
		{
			QueryWriter query = new QueryWriter(new UserQuery(null, "WeeklyTrips", new Query.QueryTexts("SELECT user_id FROM users", "")));
			query.Update();
			new ReportDefinitionWriter { Name = "Trips<b>weekly</b>", QueryID = query.ID, State = "saved", ScopeID = Guid.NewGuid().ToString(), TableDefinition = TableDefinition.CreateEmpty() }.Update();
			Assert.Contains(">Trips&lt;b&gt;weekly&lt;/b&gt;<", OpenManageReports().Html);
		}

		/// <summary>
		/// A speed query (as Speed Queries saves one) opened by its name from the list of Reporting/Speed Queries in expert
		/// mode, changed and saved with Force save: the changed text is stored.
		/// </summary>
		[Fact]
		public void SpeedQueryIsOpenedFromItsListAndSaved()
		{
			const string SQL = "SELECT COUNT(*) AS Tracks FROM track_info WHERE owner_id = [UserID] AND [ApplicationID] > {0} AND min_time_stamp < [PeriodEnd] AND max_time_stamp >= [PeriodStart]";
			new QueryWriter(new DailySpeedQuery(-1, "DailyTrips", new Query.QueryTexts(string.Format(SQL, 0), ""), null)).Update();
			SiteClient client = SiteAdminUser.LogIn(m_site);
			SiteAdminUser.Open(client, "Reporting", "Speed Queries");
			client.Get(client.Url + "&expert=EXP0001");
			SiteAdminUser.Click(client, "DailyTrips");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$TextBoxMySQL"), string.Format(SQL, -1) }, { SiteAdminUser.Field(client, "$ButtonForceSave"), "Force save" } });
			Assert.Equal(string.Format(SQL, -1), SiteFixture.Scalar("SELECT query FROM reportv3_query WHERE name = ?", "DailyTrips"));
		}

		/// <summary>
		/// A query whose name has markup, over a speed query: the speed query's Save warning shows the name as text.
		/// </summary>
		[Fact]
		public void SpeedQueryWarningShowsADependentQueryNameAsText()
		{
			const string SQL = "SELECT COUNT(*) AS Tracks FROM track_info WHERE owner_id = [UserID] AND [ApplicationID] > 0 AND min_time_stamp < [PeriodEnd] AND max_time_stamp >= [PeriodStart]";
			new QueryWriter(new DailySpeedQuery(-1, "StopsDaily", new Query.QueryTexts(SQL, ""), null)).Update();
			new QueryWriter(new UserQuery(null, "Over<b>stops</b>", new Query.QueryTexts("SELECT * FROM StopsDaily", ""))).Update();
			SiteClient client = SaveQueryInTheEditor("StopsReread");
			SiteAdminUser.Open(client, "Reporting", "Speed Queries");
			client.Get(client.Url + "&expert=EXP0001");
			SiteAdminUser.Click(client, "StopsDaily");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonSave"), "Save" } });
			Assert.Contains("Changes to this query may affect following queries: Over&lt;b&gt;stops&lt;/b&gt;<br/>", client.Html);
		}

		/// <summary>The local SMTP server (aiosmtpd, a Maildir spool), and the SMTP route to it saved in SiteAdmin once.</summary>
		private Process StartMailServer()
		{
			lock (m_oTripSync)
			{
				if (!m_bRouteSaved)
				{
					SiteAdminUser.RunWizard(m_site);
					SiteClient client = SiteAdminTests.OpenSmtpRouteForm(m_site);
					client.PostBack(new Dictionary<string, string>
					{
						{ SiteAdminUser.Field(client, "$TextBoxProviderName"), "Report SMTP" },
						{ SiteAdminUser.Field(client, "$TextBoxSenderAddress"), "reports@example.test" },
						{ SiteAdminUser.Field(client, "$TextBoxSMTPHostname"), "127.0.0.1" },
						{ SiteAdminUser.Field(client, "$TextBoxSMTPPort"), SMTP_PORT.ToString() },
						{ SiteAdminUser.Field(client, "$EmailRoutesControl$ButtonSave"), "Save" },
					});
					Assert.Contains(">Report SMTP<", client.Html);
					m_bRouteSaved = true;
				}
			}
			return Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + SMTP_PORT + " -c aiosmtpd.handlers.Mailbox " + MailSpool) { UseShellExecute = false });
		}

		private string MailSpool
		{
			get { return Path.Combine(m_site.Root, "mail"); }
		}

		/// <summary>The mail that the local SMTP server took for the address (null when none came within 90 s).</summary>
		private string WaitForMail(string strTo)
		{
			for (int i = 0; i < 180; i++)
			{
				Thread.Sleep(500);
				foreach (string strFile in Directory.Exists(Path.Combine(MailSpool, "new")) ? Directory.GetFiles(Path.Combine(MailSpool, "new")) : new string[0])
				{
					string strMail = File.ReadAllText(strFile);
					if (strMail.Contains("To: " + strTo))
					{
						return strMail;
					}
				}
			}
			return null;
		}

		/// <summary>The SiteAdmin administrator on Reporting/Manage Reports, its list of report definitions.</summary>
		private SiteClient OpenManageReports()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			SiteAdminUser.Click(client, "Reporting");
			Assert.Contains("$ButtonNewReportDefinition", client.Html);
			return client;
		}

		/// <summary>A query saved in Manage Reports' query editor of a new definition, so that the site reads the stored
		/// queries again (it does after its own writes only); the editor.</summary>
		private SiteClient SaveQueryInTheEditor(string strName)
		{
			SiteClient client = OpenManageReports();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewReportDefinition"), "New" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$DropDownListTemplates"), "0" }, { SiteAdminUser.Field(client, "$ButtonNext"), "Next" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$QueryEditorButton"), "Query" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ReportQuery$TextBoxName"), strName },
				{ SiteAdminUser.Field(client, "$TextBoxMySQL"), "SELECT user_id FROM users" }, { SiteAdminUser.Field(client, "$ReportQuery$ButtonSave"), "Save" } });
			return client;
		}

		/// <summary>The administrator (with an e-mail address, where the page sends the viewed report) on Render.aspx
		/// with the v3 report defined (over the query, when one is given).</summary>
		private SiteClient OpenReport(int iQueryID = 0)
		{
			SiteAdminUser.RunWizard(m_site);
			string strReport = DefineReport(iQueryID);
			SiteClient client = VehicleTrackerTests.Login(new SiteClient());
			client.Get("Reporting/Render.aspx?rpt=" + Uri.EscapeDataString(strReport));
			return client;
		}

		/// <summary>Runs the report on the open Render.aspx for the trip's day with the renderer (name), as the page's
		/// scripts do: generate, wait for the job's data and result, then complete.</summary>
		private static SiteClient RenderV3(SiteClient client, string strRenderer)
		{
			VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "DropDownListRenderers", VehicleTrackerTests.Option(client.Html, "DropDownListRenderers", "^" + strRenderer + "$") },
				{ "DropDownListPeriodValues", "-10" } }, "ButtonRender");
			bool bPending = client.Html.Contains("processPendingCtrl.init(");
			int iJob = Convert.ToInt32(SiteFixture.Scalar("SELECT MAX(job_log_id) FROM reportv3_job_log"));
			string strFile = null;
			for (int i = 0; i < 120 && strFile == null; i++)
			{
				Thread.Sleep(500);
				strFile = SiteFixture.Scalar("SELECT result_path FROM reportv3_job_log WHERE job_log_id = ?", iJob) as string;
			}
			Assert.NotNull(strFile);
			if (bPending)
			{
				Dictionary<string, string> dForm = VehicleTrackerTests.BrowserFields(client.Html);
				dForm["__EVENTARGUMENT"] = "render_" + iJob;
				client.PostBack(dForm);
			}
			VehicleTrackerTests.Submit(client, new Dictionary<string, string> { { "HiddenTmpFilePath", strFile } }, "ButtonComplete");
			return client;
		}

		/// <summary>
		/// The report as Create.aspx and the layout editor (absent) would define it, through 068's writers: a distance
		/// column in the position data provider, a definition over its query (or over the query given, defined anew each
		/// time), the application's report.
		/// </summary>
		private static string DefineReport(int iQueryID = 0)
		{
			if (m_strReport != null && iQueryID == 0)
			{
				return m_strReport;
			}
			ReportDataProvider provider = new List<ReportDataProvider>(new ReportDataProviderReader().GetAll()).Find(p => p is GateMessageReportDataProvider);
			if (!new List<Column>(provider.Columns).Exists(c => c.Name == "Distance"))
			{
				provider.Columns.Add(new GpsDistanceColumn("Distance", "", new DataField("GateMessage", typeof(GateMessage))));
				provider.ColumnsChanged();
				provider.Update();
			}
			ReportDefinitionWriter definition = new ReportDefinitionWriter { Name = "Trips v3", QueryID = iQueryID > 0 ? iQueryID : provider.QueryID, State = "saved", ScopeID = Guid.NewGuid().ToString() };
			definition.TableDefinition = TableDefinition.CreateFromQuery(definition.Query);
			definition.Update();
			ReportWriter report = new ReportWriter { Name = "Trips v3", ReportDefinitionID = definition.ID, ApplicationID = SiteUser.Application.ID, ShowParameters = true,
				RendererID = new List<ReportRenderer>(new ReportRendererReader().GetAll()).Find(r => r.Name == "PDF").ID };
			ParameterValues parameters = new ParameterValues();
			// Shown on the report's page, as the report editor stores a parameter whose hide box is left unticked.
			parameters.AddParameter("Period", new DailyReportParameter(TimeSpan.Zero, new TimeSpan(0, 23, 59, 59, 999)) { Visible = true });
			report.Parameters = parameters;
			// Its recipients, as the e-mail scheduling control lists them: a user tag of the application.
			UserTagWriter tag = new UserTagWriter { Name = "Report readers", ApplicationID = SiteUser.Application.ID };
			tag.UserIDs.Add(SiteUser.User.ID);
			tag.Update();
			report.Recipients = new[] { tag.ID };
			report.Update();
			string strReport = "{\"ID\":" + report.ID + ",\"DefID\":" + definition.ID + "}";
			return iQueryID > 0 ? strReport : m_strReport = strReport;
		}

		/// <summary>Clicks the day (days since 2000-01-01) in the calendar whose ID ends with strCalendar.</summary>
		private static void SelectDay(SiteClient client, string strCalendar, int iDay)
		{
			Dictionary<string, string> dForm = VehicleTrackerTests.BrowserFields(client.Html);
			dForm["__EVENTTARGET"] = Regex.Match(client.Html, "__doPostBack\\((?:'|&#39;)([^'&]*" + strCalendar + ")").Groups[1].Value;
			dForm["__EVENTARGUMENT"] = iDay.ToString();
			client.PostBack(dForm);
		}

		/// <summary>
		/// The trip of the site user on TripDay at noon: three positions a minute apart, driving north at 67 km/h, sent
		/// over TCP 30175 once for the tests of this class, and stored.
		/// </summary>
		private static void SendTrip()
		{
			lock (m_oTripSync)
			{
				if (m_bTripSent)
				{
					return;
				}
				using (TcpClient tcp = new TcpClient("127.0.0.1", 30175))
				{
					NetworkStream stream = tcp.GetStream();
					stream.ReadTimeout = 20000;
					VehicleTrackerTests.Send(stream, new FRLIN(null, SiteUser.USERNAME, SiteUser.PASSWORD));
					Assert.StartsWith("$FRSES", new System.IO.StreamReader(stream).ReadLine());
					for (int i = 0; i < 3; i++)
					{
						VehicleTrackerTests.Send(stream, new FRPOS(new Position(11.97, 57.70 + 0.01 * i, 20), new Velocity(18.5, 0), TripDay.AddHours(12).AddMinutes(i), SiteUser.USERNAME));
					}
					string strSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = ? AND d.longitude = 119700000 AND d.latitude >= 577000000 AND d.latitude <= 577200000";
					for (int i = 0; i < 60 && Convert.ToInt64(SiteFixture.Scalar(strSql, SiteUser.User.ID)) < 3; i++)
					{
						Thread.Sleep(500);
					}
					Assert.Equal(3L, Convert.ToInt64(SiteFixture.Scalar(strSql, SiteUser.User.ID)));
				}
				m_bTripSent = true;
			}
		}
	}
}
