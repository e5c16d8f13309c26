using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Message;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Online.Services.Directory;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ServicePluginTests
	{
		public ServicePluginTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// An odometer, set up as the accumulator pages set it up (062's facades: a type of the application, one
		/// accumulator of the vehicle initiated by _InitiateAccumulator from a time before the vehicle's last trip), adds
		/// the stored trip (its track post-processed, with the trip's bounding box) and then the distance driven live (the AccumulatorService plug-in
		/// on the vehicle's connection). The nightly maintenance removes old queued commands. The pairing plug-in gives the
		/// vehicle's phone the IMEI of its tracker, and refuses an unknown phone number. A device logging in with an IMEI that no device has is refused, and the
		/// FailedLoginService plug-in stores the attempt.
		/// </summary>
		[Fact]
		public void OdometerCountsStoredAndLiveDistanceAndAnUnknownDeviceLoginIsStored()
		{
			int iAppID = DeviceUser.Application.ID;
			PrivilegeManager privileges = new PrivilegeManager();
			privileges.EnablePrivilegeForAllApplications(privileges.GetPrivilege("_EditAccumulatorType"), DeviceUser.Application.BOType);
			int iSessionID = new Privitix.Directory.AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", iAppID).ID;
			DateTime dtStart = DateTime.UtcNow;

			// A trip 0.02 degrees of latitude (2224 m) north, stored in the vehicle's track.
			Drive(58.00, 58.02);
			AccumulatorTypeBag type = new AccumulatorTypeBag();
			type.Name = "Trip meter";
			type.Description = "";
			type.TypeName = typeof(Odometer).FullName;
			new AccumulatorTypeFacade(iSessionID).AddOrModifyAccumulatorType(iAppID, type);
			AccumulatorFacade accumulators = new AccumulatorFacade(iSessionID);
			accumulators.CreateAccumulator(iAppID, DeviceUser.User.ID, "Trip meter", 1000, dtStart);
			int iAccumulatorID = accumulators.GetAccumulator(iAppID, DeviceUser.User.ID, "Trip meter").ID;
			Assert.InRange(accumulators.GetLatestAccumulatorValue(iAppID, iAccumulatorID).Value, 3200, 3250);
			// The trip's post-processed bounding box holds its points, not the point (0, 0).
			int iTrackID = Convert.ToInt32(GatewayClient.Scalar("SELECT MAX(track_info_id) FROM track_info WHERE owner_id = ?", DeviceUser.User.ID));
			Assert.Equal(Convert.ToDouble(GatewayClient.Scalar("SELECT MIN(longitude_mod) / 10000000 FROM track_data_v6 WHERE track_info_id = ? AND valid_mod = 1", iTrackID)),
				Convert.ToDouble(GatewayClient.Scalar("SELECT MIN(min_longitude) FROM track_info_mod WHERE track_info_id = ?", iTrackID)), 2);
			// A page of the post-processed points of two tracks (the trip and a copy of its points) is one page, not one of each.
			GatewayClient.Scalar("INSERT INTO track_data_v6 (track_info_id, sequence_num, time_stamp, milliseconds, longitude_mod, latitude_mod, valid_mod, deleted_mod) " +
				"SELECT track_info_id + 1000000, sequence_num, time_stamp, milliseconds, longitude_mod, latitude_mod, valid_mod, 0 FROM track_data_v6 WHERE track_info_id = ?", iTrackID);
			Assert.Single(new PostProcessing.DAO.TrackGateDataCombinedReaderDAOSQL().GetTrackDataByTrackInfoId(new int[] { iTrackID, iTrackID + 1000000 },
				DateTime.MinValue, DateTime.MaxValue, 0, 1, false, 0));
			GatewayClient.Scalar("DELETE FROM track_data_v6 WHERE track_info_id = ?", iTrackID + 1000000);

			// 2224 m more, driven live.
			Drive(58.04);
			double dblValue = 0;
			for (int i = 0; i < 60 && dblValue < 5400; i++)
			{
				Thread.Sleep(250);
				dblValue = accumulators.GetLatestAccumulatorValue(iAppID, iAccumulatorID).Value;
			}
			Assert.InRange(dblValue, 5400, 5500);

			// The nightly maintenance (the task that MaintenanceService schedules) removes commands queued over three
			// months ago.
			GatewayClient.Scalar("INSERT INTO cmd_queue_item (queue_id, delivery_status, outgoing, gate_command_name, guaranteed, timestamp_queued) VALUES (?, ?, 1, ?, 0, ?)",
				1, (int)DeliveryStatus.Delivered, "_Old", DateTime.UtcNow.AddMonths(-4));
			new NightlyMaintenance().Execute(null);
			string strOldSql = "SELECT COUNT(*) FROM cmd_queue_item WHERE gate_command_name = ?";
			for (int i = 0; i < 60 && Convert.ToInt64(GatewayClient.Scalar(strOldSql, "_Old")) > 0; i++)
			{
				Thread.Sleep(250);
			}
			Assert.Equal(0L, Convert.ToInt64(GatewayClient.Scalar(strOldSql, "_Old")));

			// Pairing: a new connection gives the phone number of the vehicle's phone and the IMEI of the tracker in it
			// ($FRPAIR); the phone's device takes the IMEI ($FRPRS). A number that no device has is refused ($FRERR), and so
			// is another tracker on a phone whose device holds an IMEI already.
			DeviceUser.User.ConfigureEntities(new GateUser.UserConfiguration(null, MSISDN.Parse("+46701234567"), "g3device@example.org", null, iAppID));
			Assert.StartsWith("$FRPRS,356938035643810", Pair("+46 70 123 45 67", "356938035643810"));
			Assert.Equal("+46701234567", GatewayClient.Scalar("SELECT phone_number FROM device WHERE imei = ?", "356938035643810"));
			Assert.StartsWith("$FRERR", Pair("+46 70 999 99 99", "356938035643811"));
			Assert.StartsWith("$FRERR", Pair("+46 70 123 45 67", "356938035643812"));

			using (TcpClient unknown = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = unknown.GetStream();
				stream.ReadTimeout = 20000;
				GatewayClient.Send(stream, new FRLIN("IMEI", "356938035643809", null).ToSentence());
				// No session: the server closes the connection.
				Assert.DoesNotContain("$FRSES", new StreamReader(stream).ReadToEnd());
			}
			Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM failed_login WHERE username = ? AND domain = ?", "356938035643809", "IMEI"));
		}

		private static string Pair(string strPhoneNumber, string strIMEI)
		{
			using (TcpClient client = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				SentenceBuilder pair = new SentenceBuilder();
				pair.SetCommand("$FRPAIR");
				pair.SetField(1, strPhoneNumber);
				pair.SetField(2, strIMEI);
				GatewayClient.Send(stream, pair.ToSentence());
				return GatewayClient.Receive(stream).ToString();
			}
		}

		private static void Drive(params double[] arrLatitudes)
		{
			NetworkStream stream;
			using (GatewayClient.Login(DeviceUser.USERNAME, DeviceUser.PASSWORD, out stream))
			{
				foreach (double dblLatitude in arrLatitudes)
				{
					GatewayClient.Send(stream, new FRPOS(new Position(16.00, dblLatitude), new Velocity(10, 0), DateTime.UtcNow, DeviceUser.USERNAME).ToSentence());
					Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM gate_user WHERE ROUND(latitude, 2) = ? AND user_id = ?", dblLatitude, DeviceUser.User.ID));
				}
			}
		}
	}
}
