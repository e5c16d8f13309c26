using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jayrock.Json;
using Privitix.Geo;
using WelmeRel.Online.Net.Http.Rpc;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// The gateway RPC namespaces of the online services (062), called as the web client calls them, each doing
	/// its job on data the test made.
	/// </summary>
	[Collection("Gateway")]
	public class RpcServicesTests
	{
		public RpcServicesTests(GatewayFixture gateway)
		{
		}

		/// <summary>Tag, View, Directory, User, Session and Role: a tag of the user, a view of the tag that lists him.</summary>
		[Fact]
		public void DirectoryNamespacesKeepWhatTheAdministratorSaves()
		{
			int iUserID = DeviceUser.User.ID;
			ServiceRpc.Result("Tag", "SaveTag", "{\"tagBag\":{\"id\":0,\"Name\":\"Fleet A\",\"Description\":\"\",\"userIds\":[" + iUserID + "]}}");
			string strTagID = Id(ServiceRpc.Result("Tag", "GetTags", "{}"), "Fleet A");
			ServiceRpc.Result("View", "SaveView", "{\"viewBag\":{\"id\":0,\"Name\":\"Fleet view\",\"Description\":\"\",\"MatchAllTags\":false,\"TagIDs\":[" + strTagID + "]}}");
			string strViewID = Id(ServiceRpc.Result("View", "GetViews", "{}"), "Fleet view");
			ServiceRpc.Result("View", "SaveView", "{\"viewBag\":{\"id\":0,\"Name\":\"Untagged view\",\"Description\":\"\",\"MatchAllTags\":false}}");
			Id(ServiceRpc.Result("View", "GetViews", "{}"), "Untagged view");

			Assert.Contains(DeviceUser.USERNAME, ServiceRpc.Result("Directory", "GetLatestUserDataByView", "{\"iViewID\":" + strViewID + "}"));
			// A view that no longer exists lists nobody, as its view changes and pushes do.
			Assert.Equal("{\"result\":[]}", ServiceRpc.Result("Directory", "GetLatestUserDataByView", "{\"iViewID\":999999}"));
			Assert.Contains("\"Tags\":[\"" + strTagID + "\"]", ServiceRpc.Result("User", "LoadUser", "{\"id\":" + iUserID + "}"));
			Assert.Contains(DeviceUser.USERNAME, ServiceRpc.Result("Session", "GetSessions", "{}"));
			Assert.Contains("_Administrator", ServiceRpc.Result("Role", "GetRoles", "{}"));
		}

		/// <summary>Settings, Localization and Workspace: what the user sets is read back.</summary>
		[Fact]
		public void SettingsLocalizationAndWorkspacesAreKeptForTheUser()
		{
			ServiceRpc.Result("Settings", "SetUserSetting", "{\"valueName\":\"mapColor\",\"value\":\"teal\"}");
			Assert.Equal("\"teal\"", ServiceRpc.Result("Settings", "GetUserSetting", "{\"valueName\":\"mapColor\"}"));
			ServiceRpc.Result("Localization", "SetApplicationTimeZone", "{\"strFullName\":\"Europe/Stockholm\"}");
			Assert.Contains("Europe/Stockholm", ServiceRpc.Result("Localization", "GetApplicationTimeZone", "{}"));
			ServiceRpc.Result("Workspace", "SaveWorkspace", "{\"iUserID\":" + DeviceUser.User.ID + ",\"iWorkspaceid\":0,\"strName\":\"Night shift\",\"strState\":\"{}\",\"bShared\":false}");
			Assert.Contains("Night shift", ServiceRpc.Result("Workspace", "GetWorkspaces", "{\"iUserID\":" + DeviceUser.User.ID + "}"));
		}

		/// <summary>AccumulatorType and Accumulator: an accumulator of a new type keeps the value it is given.</summary>
		[Fact]
		public void AccumulatorOfANewTypeKeepsItsValue()
		{
			ServiceRpc.Result("AccumulatorType", "AddOrModifyAccumulatorType", "{\"accType\":{\"id\":0,\"Name\":\"Engine\",\"Description\":\"\",\"TypeName\":\"WelmeRel.Online.Accumulator.ActiveTimeAccumulator\"}}");
			ServiceRpc.Result("Accumulator", "CreateAccumulator", "{\"iUserID\":" + DeviceUser.User.ID + ",\"strName\":\"Engine\",\"dblInitialValue\":12.5,\"dtTime\":\"2024-01-01T00:00:00Z\"}");
			Assert.Contains("12.5", ServiceRpc.Result("Accumulator", "GetAccumulatorValueByName", "{\"iUserID\":" + DeviceUser.User.ID + ",\"strAccName\":\"Engine\",\"dtTime\":\"2024-06-01T00:00:00Z\"}"));
		}

		/// <summary>Accumulator: a scheduled reset of an accumulator already reset since its last reading is done too.</summary>
		[Fact]
		public void SecondScheduledResetWithoutANewReadingIsDone()
		{
			ServiceRpc.Result("AccumulatorType", "AddOrModifyAccumulatorType", "{\"accType\":{\"id\":0,\"Name\":\"Idle hours\",\"Description\":\"\",\"TypeName\":\"WelmeRel.Online.Accumulator.ActiveTimeAccumulator\"}}");
			ServiceRpc.Result("Accumulator", "CreateAccumulator", "{\"iUserID\":" + DeviceUser.User.ID + ",\"strName\":\"Idle hours\",\"dblInitialValue\":7,\"dtTime\":\"2024-03-01T00:00:00Z\"}");
			DateTime dtReset = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
			Accumulator.AccumulatorDataReader reader = new Accumulator.AccumulatorDataReader();
			Accumulator.Accumulator acc = new Accumulator.AccumulatorReader().GetID(reader.GetValue(DeviceUser.User.ID, "Idle hours", dtReset).AccumulatorID);
			acc.Correct(0, dtReset, Accumulator.CorrectionKind.ScheduledReset);
			acc.Correct(0, dtReset.AddHours(6), Accumulator.CorrectionKind.ScheduledReset);
			Assert.Equal(0, reader.GetValue(acc.ID, dtReset.AddHours(6)).Value);
		}

		/// <summary>Accumulator: a removal of an accumulator that is no longer there is done, alone as in a batch.</summary>
		[Fact]
		public void RemovalOfAnAccumulatorThatIsGoneIsDone()
		{
			Directory.SystemUser system = new Directory.SystemUser();
			Assert.NotNull(GatewayClient.Trusted(system, new Accumulator.Command.RemoveAccumulatorCmdBuilder(987654)));
			Assert.NotNull(GatewayClient.Trusted(system, new Accumulator.Command.RemoveAccumulatorCmdBuilder("987654,987655")));
		}

		/// <summary>Tracks and TrackExporter: the track of a reported position is listed and exported as CSV and KML.</summary>
		[Fact]
		public void TrackOfAReportedPositionIsListedAndExportedAsCsvAndKml()
		{
			DeviceUser.Reset();
			DateTime dtUtc = DateTime.UtcNow;
			// A new heading: the track recorder keeps a point where the direction changes.
			HttpDeviceInputTests.Report(DeviceUser.PASSWORD, new Position(20.2630, 63.8258, 8), dtUtc, 45);
			string strRange = "\"dtStart\":\"" + dtUtc.AddHours(-1).ToString("s") + "Z\",\"dtEnd\":\"" + dtUtc.AddHours(1).ToString("s") + "Z\"";
			string strTracks = null;
			Assert.True(HttpDeviceInputTests.Wait(() => (strTracks = ServiceRpc.Result("Tracks", "GetTracksByUsers", "{\"arrUserIDs\":[" + DeviceUser.User.ID + "]," + strRange + ",\"bIsTripMode\":false}")).Contains("\"id\"")), strTracks);
			// The user's tracks of the hour (other tests report positions too); the one with this position is among them.
			string strTrackIDs = string.Join(",", Regex.Matches(strTracks, "\"id\":(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
			string strArgs = "{\"trackInfoId\":[" + strTrackIDs + "]," + strRange.Replace("dtStart", "from").Replace("dtEnd", "to") + ",\"cutTrack\":false,\"signalFields\":[]}";

			// The track's points are written in batches: the export has the new one once it is stored.
			Assert.True(HttpDeviceInputTests.Wait(() => ServiceRpc.Export("TrackExporter", "ExportTrackToCsv", strArgs).Contains("63.825800")));
			// The line of the KML runs through the reported point (longitude, latitude, altitude).
			Assert.Contains("20.263000,63.825800,8.000000", ServiceRpc.Export("TrackExporter", "ExportTrackToKml", strArgs));
		}

		/// <summary>GeofenceImport, Geofence, GeofenceExporter and Geocoder: a KML polygon uploaded as geofences is
		/// listed and its tag exported as a template; a position inside it is reverse geocoded.</summary>
		[Fact]
		public void KmlGeofenceIsImportedListedAndExported()
		{
			string strKml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><name>Ports</name>" +
				"<Placemark><name>Harbour</name><description>quay</description><Polygon><outerBoundaryIs><LinearRing><coordinates>" +
				"14.0,56.0,0 14.2,56.0,0 14.2,56.2,0 14.0,56.2,0 14.0,56.0,0</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></Document></kml>";
			string strImport = ServiceRpc.Upload("GeofenceImport", "tagName=Ports&createGlobalDocumentNameTag=true&createTagPerPolygon=false&useInGeocoding=true", "ports.kml", strKml);
			Assert.DoesNotContain("\"error\"", strImport);

			Assert.Contains("Harbour", ServiceRpc.Result("Geofence", "GetAllGeofences", "{}"));
			string strTagID = Id(ServiceRpc.Result("Geofence", "GetAllTags", "{}"), "Ports");
			string strTemplate = ServiceRpc.Export("GeofenceExporter", "ExportGeofenceTag", "{\"tagId\":" + strTagID + "}");
			Assert.Contains("<Name>Ports</Name>", strTemplate);
			Assert.Contains("<GeofenceIDRef>", strTemplate);
			Assert.Contains("\"numRequested\":1,\"status\":\"OK\"", ServiceRpc.Result("Geocoder", "ReverseGeocode", "{\"arrPositions\":[{\"lat\":56.1,\"lng\":14.1}]}"));
		}

		/// <summary>Monitor and DirectoryFileExporter: the push statistics count an open longpoll connection; rows are exported as CSV.</summary>
		[Fact]
		public void MonitorCountsPushConnectionsAndRowsAreExportedAsCsv()
		{
			string strConnID = PushChannelTests.ConnectionID(PushChannelTests.Get("longpoll/open?aid=" + DeviceUser.Application.ID + "&sid=" + Uri.EscapeDataString(ServiceRpc.Cookie)));
			string strStats = ServiceRpc.Result("Monitor", "GetPushStats", "{}");
			Assert.Matches("\"lpCount\":[1-9]", strStats);
			Assert.Contains("\"id\":\"" + strConnID + "\"", Regex.Match(strStats, "\"lpConn\":\\[.*?\\]").Value);
			Assert.Contains("Alpha,1", ServiceRpc.Export("DirectoryFileExporter", "ExportApplicationConsole", "{\"csvArr\":[[\"Name\",\"No\"],[\"Alpha\",\"1\"]]}"));
		}

		/// <summary>The JavaScript proxies of the RPC namespaces (JsRpcProxyGenerator) list every namespace registered.</summary>
		[Fact]
		public void JsProxiesListEveryNamespace()
		{
			string strProxies;
			using (MemoryStream stream = new MemoryStream())
			{
				JsRpcProxyGenerator.GenerateProxy(stream, new Uri(ServiceRpc.Url("rpc/")));
				strProxies = System.Text.Encoding.UTF8.GetString(stream.ToArray());
			}
			foreach (string strNamespace in new string[] { "User", "Tag", "View", "Directory", "Session", "Role", "Workspace", "Settings", "Localization",
				"LocalizationExporter", "AccumulatorType", "Accumulator", "Geofence", "GeofenceImport", "GeofenceExporter", "Geocoder", "Tracks",
				"TrackExporter", "Event", "News", "Monitor", "DirectoryFileExporter", "UserImport", "BatchUpdateUsers", "AppScript",
				"AppScriptExporter", "WebServiceScript", "Terminal" })
			{
				Assert.Contains("WelmeRel.Server.Rpc." + strNamespace + " = ", strProxies);
			}
			Assert.Contains("WelmeRel.Server.callFileExport(self.url, 'ExportTrackToCsv'", strProxies);
		}

		/// <summary>Refusals: a call without a session, to an unknown method, or on another application's data.</summary>
		[Fact]
		public void CallsWithoutSessionOrWithBadArgumentsAreRefused()
		{
			foreach (string strNamespace in new string[] { "Tag", "Tracks", "Event", "Monitor", "Geocoder" })
			{
				JsonObject error = (JsonObject)ServiceRpc.Call(strNamespace, "GetNothing", "{}", null)["error"];
				Assert.NotNull(error);
			}
			Assert.Contains("Session", Error(ServiceRpc.Call("Tag", "GetTags", "{}", null)));
			Assert.Contains("MissingMethod", Error(ServiceRpc.Call("Tag", "GetNothing", "{}")));
			Assert.Contains("Authorization", Error(ServiceRpc.Call("Tracks", "GetTracksByUsers", "{\"arrUserIDs\":[1],\"dtStart\":\"2020-01-01T00:00:00Z\",\"dtEnd\":\"2030-01-01T00:00:00Z\",\"bIsTripMode\":false}")));
			// The server's command user, whose device it is, is in no application of the caller.
			GateUser cmdUser = new GateUser();
			cmdUser.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
			Directory.Device background = new Directory.Device();
			background.LoadByNameAndOwner("_BACKGROUND", cmdUser);
			Assert.Contains("Authorization", Error(ServiceRpc.Call("User", "SendConfigurationRequests", "{\"deviceId\":" + background.ID + "}")));
		}

		private static string Error(JsonObject response)
		{
			return Jayrock.Json.Conversion.JsonConvert.ExportToString(response["error"]);
		}

		/// <summary>The id of the first object whose name follows it in a JSON list.</summary>
		internal static string Id(string strJson, string strName)
		{
			Match match = Regex.Match(strJson, "\"id\":(\\d+)[^{}]*\"[Nn]ame\":\"" + Regex.Escape(strName) + "\"");
			Assert.True(match.Success, strName + " not in " + strJson);
			return match.Groups[1].Value;
		}
	}
}
