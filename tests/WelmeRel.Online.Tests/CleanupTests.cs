using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Scheduling;
using Privitix.Scheduling.Command;
using Privitix.Scheduling.Triggers;
using WelmeRel.Cleanup;
using WelmeRel.Cleanup.Command;
using WelmeRel.Cleanup.Providers;
using WelmeRel.Cleanup.Providers.TrackData;
using WelmeRel.Client;
using WelmeRel.Online.Directory;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Cleanup;
using WelmeRel.Reporting.v3.Provider;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class CleanupTests
	{
		public CleanupTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The cleanup, scheduled as the site's cleanup page schedules it, queues a _Cleanup command for each
		/// cleanup provider of the VehicleTracker application with a period: the track older than the period is
		/// exported by the track archiving rule (036) before it is deleted, the old user action (088) is deleted, the report data
		/// (069) and the site's session providers run.
		/// </summary>
		[Fact]
		public void ScheduledCleanupArchivesAndDeletesOldTracks()
		{
			int iAppID = DeviceUser.Application.ID;
			int iUserID = DeviceUser.User.ID;
			DateTime dtOld = new DateTime(DateTime.UtcNow.Year - 2, 3, 4, 5, 6, 7, DateTimeKind.Utc);
			SendPosition(dtOld);
			string strTrackSql = "SELECT COUNT(*) FROM track_info WHERE owner_id = " + iUserID + " AND min_time_stamp < '" + dtOld.AddDays(1).ToString("yyyy-MM-dd") + "'";
			for (int i = 0; i < 60 && Convert.ToInt64(GatewayFixture.Scalar(strTrackSql)) == 0; i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar(strTrackSql)));
			GatewayFixture.Scalar("INSERT INTO user_action (application_id, user_id, category, message, time_stamp) VALUES (" + iAppID + ", " + iUserID +
				", 'm21', 'old', '" + dtOld.ToString("yyyy-MM-dd HH:mm:ss") + "')");

			// A one-year period for each provider at the site, as the site's cleanup page saves it (CleanupControl.Save); the
			// application's providers take the site's period.
			TypeCollection types = new TypeCollection();
			types.LoadByBaseType(typeof(CleanupProvider));
			int iProviders = 0;
			foreach (LoadableType type in types)
			{
				iProviders++;
				CleanupProvider provider = new CleanupProvider();
				provider.Load(type.ID, 0);
				provider.Period = new PeriodHelper(1, 0, 0);
				provider.Update();
			}
			// The track archiving rule: CSV files into a folder, for all VehicleTracker applications (the SiteAdmin
			// application's special application tag).
			Assert.True(SiteAdminUser.ApplicationID > 0);
			string strArchive = Path.Combine(Path.GetTempPath(), "m21-archive-" + Guid.NewGuid().ToString("N"));
			GatewayFixture.Scalar("INSERT INTO archiving_rule (kind, start_date, target_path, target_format, compressed) VALUES ('TrackData', '2000-01-01', '" +
				strArchive + "', 'Csv', 0)");
			GatewayFixture.Scalar("INSERT INTO archiving_rule_application_tag (archiving_rule_id, tag_id) SELECT MAX(archiving_rule_id), " +
				"(SELECT MIN(tag_id) FROM tag WHERE bo_type = '" + typeof(ApplicationTagWriter).FullName + "' AND role_tag_kind = " +
				(int)ApplicationTagKind.AllVehicleTracker + ") FROM archiving_rule");

			// Scheduled as CleanupSite.m_SaveTask schedules it (a daily trigger, here a few seconds ahead), then the
			// gateway's scheduler reloads it.
			object oLastItem = GatewayFixture.Scalar("SELECT COALESCE(MAX(cmd_queue_item_id), 0) FROM cmd_queue_item");
			DateTime dtRun = DateTime.UtcNow.AddSeconds(5);
			using (IScheduler scheduler = new SchedulerManager().GetDefaultScheduler())
			{
				scheduler.Schedule(new TaskDescription("Cleanup", "Cleanup", typeof(CleanupTask)), new DailyTrigger(dtRun.Hour, dtRun.Minute, dtRun.Second, 0, true));
			}
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			client.CmdToServer(new SchedulerCmdBuilder(SchedulerManager.DEFAULT_SCHEDULER_NAME));
			client.Disconnect();

			// Each provider (035's, 069's report data, 088's user actions) runs as its own command, delivered when done.
			string strDoneSql = "SELECT COUNT(*) FROM cmd_queue_item WHERE gate_command_name = '_Cleanup' AND delivery_status = 2 AND cmd_queue_item_id > " + oLastItem;
			for (int i = 0; i < 120 && Convert.ToInt64(GatewayFixture.Scalar(strDoneSql)) < iProviders; i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal((long)iProviders, Convert.ToInt64(GatewayFixture.Scalar(strDoneSql)));
			Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar(strTrackSql)));
			// Other old tracks of the shared user (reports with fixed dates) are archived too: one file holds this track.
			string[] arrFiles = Array.FindAll(System.IO.Directory.GetFiles(strArchive, "*.csv", SearchOption.AllDirectories),
				strFile => File.ReadAllText(strFile).Contains(dtOld.ToString("yyyy-MM-ddTHH:mm:ss")));
			Assert.Single(arrFiles);
			Assert.Contains("59.3293", File.ReadAllText(arrFiles[0]));
			Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM user_action WHERE category = 'm21'")));
			System.IO.Directory.Delete(strArchive, true);
		}

		/// <summary>
		/// 069: the report data cleanup removes the stored report data of a data provider that ended before the period,
		/// and keeps the recent data.
		/// </summary>
		[Fact]
		public void ReportDataCleanupRemovesOldReportData()
		{
			int iAppID = DeviceUser.Application.ID;
			ReportDataProvider provider = new List<ReportDataProvider>(new ReportDataProviderReader().GetAll())[0];
			string strInsert = "INSERT INTO reportv3_data_store (report_data_provider_id, application_id, data_time_stamp_start, data_time_stamp_end) VALUES (?, ?, ?, ?)";
			DateTime dtOld = DateTime.UtcNow.AddYears(-2);
			GatewayFixture.Scalar(strInsert, provider.ID, iAppID, dtOld, dtOld.AddHours(1));
			GatewayFixture.Scalar(strInsert, provider.ID, iAppID, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(-1).AddHours(1));

			RunCleanup(typeof(ReportDataCleanupProvider), iAppID);
			string strCountSql = "SELECT COUNT(*) FROM reportv3_data_store WHERE report_data_provider_id = ? AND application_id = ? AND data_time_stamp_end ";
			Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar(strCountSql + "< ?", provider.ID, iAppID, DateTime.UtcNow.AddYears(-1))));
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar(strCountSql + "> ?", provider.ID, iAppID, DateTime.UtcNow.AddDays(-2))));
		}

		/// <summary>
		/// 035: the event cleanup removes a finished event of a day before the period and keeps the day's row of the
		/// rule and user that an ongoing event of that day still uses.
		/// </summary>
		[Fact]
		public void EventCleanupKeepsTheDayOfAnOngoingEvent()
		{
			int iAppID = DeviceUser.Application.ID;
			DateTime dtOld = DateTime.UtcNow.Date.AddYears(-2);
			GatewayFixture.Scalar("INSERT INTO gate_event_expression_evaluator (application_id, name, support_ui, disabled) VALUES (?, 'm45', 1, 0)", iAppID);
			object oRule = GatewayFixture.Scalar("SELECT MAX(gate_event_expression_evaluator_id) FROM gate_event_expression_evaluator");
			GatewayFixture.Scalar("INSERT INTO event_date_info (date, expression_evaluator_id, user_id) VALUES (?, ?, ?)", dtOld, oRule, DeviceUser.User.ID);
			foreach (int iOngoing in new[] { 0, 1 })
			{
				GatewayFixture.Scalar("INSERT INTO event (application_id, expression_evaluator_id, user_id, min_time_stamp, max_time_stamp, ongoing, closed, server_time_stamp) " +
					"VALUES (?, ?, ?, ?, ?, ?, 0, ?)", iAppID, oRule, DeviceUser.User.ID, dtOld, dtOld, iOngoing, dtOld);
				GatewayFixture.Scalar("INSERT INTO event_info_map (event_info_id, event_id, info_kind) SELECT MAX(event_date_info_id), (SELECT MAX(event_id) FROM event), 0 FROM event_date_info");
			}

			RunCleanup(typeof(WelmeRel.Cleanup.Providers.Alarm.EventCleanupProvider), iAppID);
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM event WHERE expression_evaluator_id = ?", oRule)));
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM event_date_info WHERE expression_evaluator_id = ?", oRule)));
		}

		/// <summary>
		/// The removal of an application's link records, as the application cleanup asks it, that fails in the
		/// database is reported to its caller at once (not after its two minutes), and the next removal is done.
		/// </summary>
		[Fact]
		public void FailedLinkRecordRemovalIsReportedAtOnce()
		{
			MethodInfo remove = typeof(GateApplication).Assembly.GetType("WelmeRel.Online.Link.QueuedLinkRecordWriter").GetMethod("RemoveRecords",
				new Type[] { typeof(int), typeof(int), typeof(IEnumerable<int>), typeof(IEnumerable<int>), typeof(int), typeof(DateTime), typeof(DateTime), typeof(bool) });
			object[] arrArgs = { DeviceUser.Application.ID, 0, new int[0], new int[0], 0, DateTime.MinValue, DateTime.MaxValue, false };
			GatewayFixture.Scalar("RENAME TABLE link_record TO link_record_away");
			try
			{
				Exception x = Assert.Throws<TargetInvocationException>(() => remove.Invoke(null, arrArgs)).InnerException;
				Assert.IsNotType<TimeoutException>(x);
			}
			finally
			{
				GatewayFixture.Scalar("RENAME TABLE link_record_away TO link_record");
			}
			remove.Invoke(null, arrArgs);
		}

		/// <summary>
		/// 067: the archiving rule's run at the track data cleanup exports the report definitions that its applications'
		/// master roles grant (_CreateReport on the definition) through the report definition archiving factory: a
		/// template document in the rule's ReportDefinitions folder and the definition's export state.
		/// </summary>
		[Fact]
		public void TrackCleanupArchivesReportDefinitionsOfTheRule()
		{
			int iAppID = DeviceUser.Application.ID;
			string strName = "m13 definition " + Guid.NewGuid().ToString("N");
			ReportDefinitionWriter definition = new ReportDefinitionWriter { Name = strName, State = "saved", ScopeID = Guid.NewGuid().ToString() };
			definition.TableDefinition = TableDefinition.CreateEmpty();
			definition.Update();
			// _CreateReport comes with the reporting plug-in's privileges (absent): saved as 068's upgrade saves its own, then
			// granted on the definition in the application's master role, as the role editor grants an object.
			PrivilegeManager privileges = new PrivilegeManager();
			Privilege create = privileges.GetPrivilege("_CreateReport");
			if (create.ID == 0)
			{
				create = privileges.Save(new Privilege("_CreateReport", "Create a report", "Reporting", true, new string[] { "_Administrator" },
					typeof(ReportDefinitionReader), PrivilegeKind.Allow), "WelmeRel.VehicleTracker.VehicleTrackerApplication");
			}
			RoleTag master = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(iAppID)).Find(r => r.Name == "_Master");
			RoleTagWriter writer = new RoleTagWriter();
			writer.LoadByID(master.ID);
			writer.AddPrivilege(create);
			writer.AddAccessRestriction(create, new ReportDefinitionReader().GetById(definition.ID));
			writer.Update();

			// The rule covers all VehicleTracker applications (the SiteAdmin application's special application tag).
			Assert.True(SiteAdminUser.ApplicationID > 0);
			string strArchive = Path.Combine(Path.GetTempPath(), "m13-archive-" + Guid.NewGuid().ToString("N"));
			GatewayFixture.Scalar("INSERT INTO archiving_rule (kind, start_date, target_path, target_format, compressed) VALUES ('TrackData', '2000-01-01', ?, 'Csv', 0)", strArchive);
			object oRule = GatewayFixture.Scalar("SELECT MAX(archiving_rule_id) FROM archiving_rule");
			GatewayFixture.Scalar("INSERT INTO archiving_rule_application_tag (archiving_rule_id, tag_id) SELECT ?, MIN(tag_id) FROM tag WHERE bo_type = ? AND role_tag_kind = ?",
				oRule, typeof(ApplicationTagWriter).FullName, (int)ApplicationTagKind.AllVehicleTracker);

			RunCleanup(typeof(TrackDataCleanupProvider), iAppID);
			string[] arrFiles = System.IO.Directory.GetFiles(Path.Combine(strArchive, "ReportDefinitions"), "ReportDefinition *.xml");
			Assert.Single(arrFiles);
			Assert.Contains(strName, File.ReadAllText(arrFiles[0]));
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM archiving_rule_export_state WHERE archiving_rule_id = ? AND item_id = ?", oRule, definition.ID)));
			System.IO.Directory.Delete(strArchive, true);
		}

		/// <summary>
		/// The provider's _Cleanup command for the application with a one-year period, as CleanupTask sends it (to the
		/// command user's _BACKGROUND device), until it is delivered.
		/// </summary>
		private static void RunCleanup(Type providerType, int iApplicationID)
		{
			TypeCollection types = new TypeCollection();
			types.LoadByBaseType(typeof(CleanupProvider));
			LoadableType type = default(LoadableType);
			foreach (LoadableType t in types)
			{
				type = t.TypeName == providerType.FullName ? t : type;
			}
			GateUser cmdUser = new GateUser();
			cmdUser.LoadByUsername(User.CMD_USERNAME);
			Device background = new Device();
			background.LoadByNameAndOwner("_BACKGROUND", cmdUser);
			object oLastItem = GatewayFixture.Scalar("SELECT COALESCE(MAX(cmd_queue_item_id), 0) FROM cmd_queue_item");
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			client.CmdToServer(new CleanupCmdBuilder(new ROUTE("device", background.ID.ToString(), "tcp"), iApplicationID, type.ID, "m13", new PeriodHelper(1, 0, 0)));
			client.Disconnect();
			string strDoneSql = "SELECT COUNT(*) FROM cmd_queue_item WHERE gate_command_name = '_Cleanup' AND delivery_status = 2 AND cmd_queue_item_id > " + oLastItem;
			for (int i = 0; i < 120 && Convert.ToInt64(GatewayFixture.Scalar(strDoneSql)) == 0; i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar(strDoneSql)));
		}

		/// <summary>The device user's position at dtUtc, sent over the server's protocol.</summary>
		private static void SendPosition(DateTime dtUtc)
		{
			using (TcpClient client = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				Send(stream, new FRLIN(null, DeviceUser.USERNAME, DeviceUser.PASSWORD));
				Parser parser = new Parser();
				byte[] arrBuffer = new byte[1024];
				while (parser.NextSentence() == null)
				{
					parser.Write(arrBuffer, 0, stream.Read(arrBuffer, 0, arrBuffer.Length));
				}
				Send(stream, new FRPOS(new Position(18.0686, 59.3293, 25), new Velocity(10, 90), dtUtc, DeviceUser.USERNAME));
				Thread.Sleep(1000);
			}
		}

		private static void Send(NetworkStream stream, NmeaBase sentence)
		{
			byte[] arrData = sentence.ToByteArray();
			stream.Write(arrData, 0, arrData.Length);
		}
	}
}
