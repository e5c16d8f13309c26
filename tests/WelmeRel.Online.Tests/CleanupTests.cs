using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Scheduling;
using Privitix.Scheduling.Command;
using Privitix.Scheduling.Triggers;
using WelmeRel.Cleanup;
using WelmeRel.Cleanup.Providers;
using WelmeRel.Client;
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
		/// O3: the cleanup, scheduled as the site's cleanup page schedules it, queues a _Cleanup command for each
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
			string strDoneSql = "SELECT COUNT(*) FROM cmd_queue_item WHERE gate_command_name = '_Cleanup' AND delivery_status = 2";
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
