using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Nmea;
using Privitix.Time;
using WelmeRel.BuddyTracker;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.VehicleTracker;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// 099's JSON-RPC services (Services/*.ashx), its file handlers and its SOAP services (Services/*.asmx) as a
	/// page's script or a SOAP client calls them, after a login through Directory's JSON-RPC Login (or SOAP Login).
	/// </summary>
	[Collection("Site")]
	public class ServicesTests
	{
		private const string KML = "<?xml version=\"1.0\"?><kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><name>Depots</name>" +
			"<Placemark><name>North depot</name><Polygon><outerBoundaryIs><LinearRing><coordinates>11.0,57.0 11.1,57.0 11.1,57.1 11.0,57.1 11.0,57.0" +
			"</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></Document></kml>";

		private static readonly object m_oSync = new object();
		private static int m_iAppID;

		public ServicesTests(SiteFixture site)
		{
			Assert.True(SiteUser.User.ID > 0);
		}

		/// <summary>
		/// A VehicleTracker application of the site user with every feature that the application type gives
		/// administrators enabled by the site administrator.
		/// </summary>
		internal static int AppID
		{
			get
			{
				lock (m_oSync)
				{
					if (m_iAppID == 0)
					{
						VehicleTrackerApplication app = new VehicleTrackerApplication();
						app.Name = "Services";
						using (AutoTransaction trans = new AutoTransaction())
						{
							app.AddAdministrator(SiteUser.User);
							app.Update();
							trans.Commit();
						}
						// The site administrator enables the application's features on its master role (SiteAdmin's
						// application privileges page); the master hands each on to the roles that the privilege names.
						RoleManager roles = new RoleManager(app.ID, app.BOType);
						FeatureCollection features = new FeatureCollection();
						foreach (Privilege privilege in roles.GetPrivileges().Where(p => p.Tags != null && p.Tags.Contains("_Administrator")))
						{
							features.Add(privilege, true);
						}
						roles.Save(features);
						// The site administrator gives the application the geocoder that names geofences (SiteAdmin's
						// localization tab; a new application gets the default, Google, which the test machine can't reach).
						GeocoderWriter google = new GeocoderWriter();
						google.LoadByName("Google");
						google.ApplicationIds.Remove(app.ID);
						google.Update();
						GeocoderWriter geofences = new GeocoderWriter();
						geofences.LoadByName("Geofence");
						geofences.ApplicationIds.Add(app.ID);
						geofences.Update();
						m_iAppID = app.ID;
					}
					return m_iAppID;
				}
			}
		}

		/// <summary>Logs in through Directory's JSON-RPC Login, which sets the session cookie.</summary>
		private static SiteClient Login()
		{
			SiteClient client = new SiteClient();
			Dictionary<string, object> login = (Dictionary<string, object>)Rpc(client, "Directory", "Login",
				new { appId = AppID, strUserName = SiteUser.USERNAME, strPassword = SiteUser.PASSWORD, bStaySignedIn = false }, "result");
			Assert.Equal(SiteUser.USERNAME, ((Dictionary<string, object>)login["Session"])["UserName"]);
			return client;
		}

		private static object Rpc(SiteClient client, string strService, string strMethod, object oParams, string strResult = null)
		{
			return VehicleTrackerTests.Rpc(client, strService, strMethod, oParams, strResult);
		}

		private static string Json(object o)
		{
			return new JavaScriptSerializer().Serialize(o);
		}

		/// <summary>The raw reply of a call (a file handler's file, or a JSON-RPC error).</summary>
		private static string Call(SiteClient client, string strService, string strMethod, object oParams)
		{
			return client.Post("Services/" + strService + ".ashx", "application/json", Json(new { id = 1, method = strMethod, @params = oParams }));
		}

		[Fact]
		public void AdministrationServicesAnswerAfterTheDirectoryLogin()
		{
			SiteClient client = Login();
			int iAppID = AppID;
			Assert.Contains("\"Name\":\"Services\"", Json(Rpc(client, "Directory", "GetCurrentApplications", new { appId = iAppID })));
			Assert.Equal(SiteUser.USERNAME, ((Dictionary<string, object>)((Dictionary<string, object>)Rpc(client, "User", "LoadUser", new { appId = iAppID, id = SiteUser.User.ID }, "result"))["Details"])["Username"]);

			Rpc(client, "Settings", "SetUserSetting", new { appId = iAppID, valueName = "ServicesTest", value = "on" });
			Assert.Equal("on", Rpc(client, "Settings", "GetUserSetting", new { appId = iAppID, valueName = "ServicesTest" }));

			Assert.Contains("\"Name\":\"_Administrator\"", Json(Rpc(client, "Role", "GetRoles", new { appId = iAppID })));
			Rpc(client, "Tag", "SaveTag", new { appId = iAppID, tagBag = new { id = 0, Name = "Trucks", UserIDs = new[] { SiteUser.User.ID } } });
			Assert.Contains("\"name\":\"Trucks\"", Json(Rpc(client, "Tag", "GetTags", new { appId = iAppID })));
			// A bag whose required name is empty is refused by its validation rules before the facade saves it.
			Assert.Contains("Privitix.Validation.ValidationException", Call(client, "Tag", "SaveTag", new { appId = iAppID, tagBag = new { id = 0, Name = "", UserIDs = new int[0] } }));

			Rpc(client, "View", "SaveView", new { appId = iAppID, viewBag = new { id = 0, Name = "Yard", TagIDs = new int[0] } });
			Assert.Contains("Yard", Json(Rpc(client, "View", "GetViews", new { appId = iAppID })));
			Assert.Contains(SiteUser.USERNAME, Json(Rpc(client, "Session", "GetSessions", new { appId = iAppID })));
			Assert.Contains("ActiveTimeAccumulator", Json(Rpc(client, "AccumulatorType", "GetAccumulatorClasses", new { appId = iAppID })));
			Assert.Equal("English", ((Dictionary<string, object>)Rpc(client, "Localization", "GetUserLanguage", new { appId = iAppID }))["DisplayName"]);
		}

		/// <summary>
		/// A KML file uploaded to GeofenceImport.ashx (first without a file: its own message) gives a geofence that the
		/// Geofence service lists, the Geocoder names at a point inside it and GeofenceExporter exports with its tag.
		/// </summary>
		[Fact]
		public void GeofenceImportedFromKmlIsListedGeocodedAndExported()
		{
			SiteClient client = Login();
			int iAppID = AppID;
			Assert.Contains("ERROR: No file found.", client.Get("Services/GeofenceImport.ashx?appId=" + iAppID + "&sessionId=" + client.Cookie("PrivitixSessionID")));
			Assert.Contains("1 of 1 polygons imported", client.PostBack(new Dictionary<string, string> { { "tagName", "Depots" }, { "useInGeocoding", "true" } }, "file", "depots.kml", Encoding.UTF8.GetBytes(KML)));

			Assert.Contains("North depot", Json(Rpc(client, "Geofence", "GetAllGeofences", new { appId = iAppID })));
			Assert.Contains("North depot", Json(Rpc(client, "Geocoder", "ReverseGeocode", new { appId = iAppID, arrPositions = new[] { new { lat = 57.05, lng = 11.05 } } })));
			object oTagID = ((IEnumerable<object>)((Dictionary<string, object>)Rpc(client, "Geofence", "GetAllTags", new { appId = iAppID }))["tags"])
				.Cast<Dictionary<string, object>>().First(t => (string)t["name"] == "Depots")["id"];
			string strExport = Call(client, "GeofenceExporter", "ExportGeofenceTag", new { appId = iAppID, tagId = oTagID });
			Assert.True(strExport.Contains("Depots"), strExport);

			// A tag of the user's other application is not exported through this one.
			GeofenceTagWriter other = new GeofenceTagWriter();
			other.Name = "Other depots";
			other.ApplicationID = SiteUser.Application.ID;
			other.Update();
			Assert.Contains("AuthorizationException", Call(client, "GeofenceExporter", "ExportGeofenceTag", new { appId = iAppID, tagId = other.ID }));
		}

		/// <summary>
		/// LocalizationExporter exports a language made through the Localization service; DirectoryExporter exports a
		/// link script saved through Directory.
		/// </summary>
		[Fact]
		public void ExportersReturnTheLanguageAndTheLinkScript()
		{
			SiteClient client = Login();
			int iAppID = AppID;
			string strEnglish = (string)((Dictionary<string, object>)Rpc(client, "Localization", "GetSiteLanguage", new { }))["Name"];
			object oGuid = Rpc(client, "Localization", "CreateNewLanguage", new { appId = iAppID, entry = new { name = "Fleet English", basedOn = strEnglish } });
			Rpc(client, "Localization", "UpdateKeyTranslationPair", new { appId = iAppID, strGuid = oGuid, strKey = "Trucks", strTranslation = "Lorries", strModule = "VehicleTracker", bClient = true, bServer = true });
			Assert.Contains("Lorries", Call(client, "LocalizationExporter", "ExportLanguage", new { appId = iAppID, strGuid = oGuid }));
			// deps.ashx lists the plug-in services at the URLs that serve them.
			Assert.Contains("goog.addDependency('Services/Localization.ashx?proxy&namespace=Localization", client.Get("Services/deps.ashx"));

			Rpc(client, "Directory", "SaveLinkScript", new { appId = iAppID, groupName = "", iScriptID = 0, strName = "Shift", strScript = "var shift = 1;", strEditorContext = "", bDisabled = false, arrTagIDs = new int[0] });
			object oScriptID = ((IEnumerable<object>)((Dictionary<string, object>)Rpc(client, "Directory", "GetLinkScripts", new { appId = iAppID, groupName = "" }))["linkScripts"])
				.Cast<Dictionary<string, object>>().First(l => (string)l["Name"] == "Shift")["id"];
			Assert.Contains("var shift = 1;", Call(client, "DirectoryExporter", "ExportLinkScript", new { appId = iAppID, iScriptID = oScriptID }));
		}

		/// <summary>
		/// A user type saved through the User service, then a CSV file posted to UserImport.ashx with it (first without a
		/// user type: its own message) gives a user that the User service finds.
		/// </summary>
		[Fact]
		public void UserImportImportsACsvFileOfTheUserType()
		{
			SiteClient client = Login();
			int iAppID = AppID;
			byte[] arrCsv = Encoding.UTF8.GetBytes("Username,Name,Surname\r\ndriver1,Dana,Driver\r\n");
			// A user type with a username field and no default roles, and the application's empty custom field template that the
			// user type editor starts from.
			object oFields = ((IEnumerable<object>)Rpc(client, "User", "GetUserTemplates", new { appId = iAppID }, "result")).Cast<Dictionary<string, object>>().Last()["CustomFieldTemplate"];
			var type = new { id = 0, userTemplateName = "Drivers", Items = new Dictionary<string, object> { { "username", new { Visible = true, Required = true, DefaultValue = "" } }, { "roles", new { Visible = true, Required = false, DefaultValue = new int[0] } } }, CustomFieldTemplate = oFields };
			Rpc(client, "User", "SaveUserTemplate", new { appId = iAppID, userTemplate = type });
			object oTypeID = ((IEnumerable<object>)Rpc(client, "User", "GetUserTemplates", new { appId = iAppID }, "result")).Cast<Dictionary<string, object>>().First(t => (string)t["userTemplateName"] == "Drivers")["id"];
			client.Get("Services/UserImport.ashx?appId=" + iAppID);
			Assert.Contains("User Type cannot be null", client.PostBack(new Dictionary<string, string>(), "file", "drivers.csv", arrCsv));
			string strReply = client.PostBack(new Dictionary<string, string> { { "userType", Convert.ToString(oTypeID) } }, "file", "drivers.csv", arrCsv);
			Assert.True(Json(Rpc(client, "User", "QueryUsers", new { appId = iAppID, query = "driver1" })).Contains("driver1"), strReply);
		}

		/// <summary>
		/// A device given to the user (User service) reports a position over TCP 30175 (its track listed by Tracks, the
		/// event that it sets off of the application's rule listed by Event, the rule by EventRule and Event, a command
		/// queued for it by Command);
		/// after a SOAP login the SOAP Directory lists the device, the Command services its commands, SOAP Tracks the track;
		/// the SOAP Geocoder answers, and WSBuddyManager's search (AuthExtension, session headers) finds the user in a
		/// BuddyTracker application, but refuses a call without a session header.
		/// </summary>
		[Fact]
		public void SoapDirectoryLoginListsTheDevicesOfTheUser()
		{
			const string IMEI = "356000000000022";
			SiteClient client = Login();
			int iAppID = AppID;
			object oDefinitionID = ((IEnumerable<object>)Rpc(client, "User", "GetDeviceDefinitions", new { appId = iAppID }, "result")).Cast<Dictionary<string, object>>().First(d => (string)d["ProtocolID"] == "WelmeRel")["id"];
			Dictionary<string, object> user = (Dictionary<string, object>)Rpc(client, "User", "LoadUser", new { appId = iAppID, id = SiteUser.User.ID }, "result");
			Dictionary<string, object> device = new[] { "Device1", "Device2", "Device3" }.Select(s => (Dictionary<string, object>)user[s]).First(d => Convert.ToInt32(d["deviceID"]) == 0);
			device["deviceDefinitionID"] = oDefinitionID;
			device["deviceName"] = "Crane";
			device["deviceIMEI"] = IMEI;
			Rpc(client, "User", "SaveUser", new { appId = iAppID, user = user });
			user = (Dictionary<string, object>)Rpc(client, "User", "LoadUser", new { appId = iAppID, id = SiteUser.User.ID }, "result");
			string strDeviceID = Convert.ToString(new[] { "Device1", "Device2", "Device3" }.Select(s => (Dictionary<string, object>)user[s]).First(d => (string)d["deviceIMEI"] == IMEI)["deviceID"]);

			// An event rule of the application (as the rule editor saves it) that the moving device sets off.
			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.Name = "Moving";
			rule.ApplicationID = iAppID;
			AnalogMessageExpression speed = new AnalogMessageExpression();
			speed.MessageFieldID = Convert.ToInt32(SiteFixture.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Speed", "WelmeRelDevice"));
			speed.RelationalOperator = RelationalOperator.GREATER;
			speed.CompareValue = 5;
			rule.Expressions.Add(speed);
			DayOfWeekPeriodEvaluatorPreCondition always = new DayOfWeekPeriodEvaluatorPreCondition();
			always.Periods.Add(DayOfWeekPeriod.Always);
			rule.PreConditions.Add(always);
			rule.SupportUI = true;
			rule.Update();
			Assert.Contains("Moving", Json(Rpc(client, "EventRule", "GetRules", new { appId = iAppID })));
			Assert.Contains("Moving", Json(Rpc(client, "Event", "GetRules", new { appId = iAppID, iCount = 10 })));

			// The device's connection ends its user's sessions when it closes: the SOAP login comes after it.
			using (TcpClient tcp = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = tcp.GetStream();
				stream.ReadTimeout = 20000;
				Send(stream, new FRLIN("imei", IMEI, null));
				Assert.StartsWith("$FRSES", new System.IO.StreamReader(stream).ReadLine());
				Send(stream, new FRPOS(new Position(12.5, 56.2, 25), new Velocity(10, 90), DateTime.UtcNow, SiteUser.USERNAME));
				string strTracks = null;
				for (int i = 0; i < 40 && (strTracks == null || !strTracks.Contains("\"id\"")); i++)
				{
					System.Threading.Thread.Sleep(500);
					strTracks = Json(Rpc(client, "Tracks", "GetTracksByUsers", new { appId = iAppID, arrUserIDs = new[] { SiteUser.User.ID }, dtStart = DateTime.UtcNow.AddDays(-1).ToString("s") + "Z", dtEnd = DateTime.UtcNow.AddDays(1).ToString("s") + "Z", bIsTripMode = false }, "tracks"));
				}
				Assert.Contains("\"id\"", strTracks);
				string strEvents = Json(Rpc(client, "Event", "GetOpenEvents", new { appId = iAppID, users = new int[0], since = DateTime.UtcNow.AddDays(-1).ToString("s") + "Z", iIndex = 0, iCount = 10 }, null));
				Assert.True(strEvents.Contains("\"RuleName\":\"Moving\""), strEvents);

				// A command queued for the device is listed in the application's queue.
				Assert.Equal("OK", Rpc(client, "Command", "SendWithArgs", new { appId = iAppID, deviceId = strDeviceID, strCmd = "_SendNotification(Url=about:blank, Message=Shift starts)" }, null));
				Assert.Contains("_SendNotification", Json(Rpc(client, "Command", "GetQueueList", new { appId = iAppID, from = DateTime.UtcNow.AddDays(-1).ToString("s") + "Z", to = DateTime.UtcNow.AddDays(1).ToString("s") + "Z", filterSystemCommands = false, statuses = new string[0] })));
				// Reset: the command waits for the device to connect, and the other tests' logins of this user take no commands.
				Rpc(client, "Command", "ResetCommandQueue", new { appId = iAppID, deviceId = strDeviceID, isOutgoing = true }, null);
			}
			string strSession = Regex.Match(Soap(client, "Directory", "<Login xmlns=\"http://welmerel.com/services/\"><strUsername>" + SiteUser.USERNAME + "</strUsername><strPassword>" + SiteUser.PASSWORD +
				"</strPassword><iApplicationID>" + iAppID + "</iApplicationID></Login>"), "<sessionId[^>]*>([^<]+)<").Groups[1].Value;
			string strArgs = "<strSessionID>" + strSession + "</strSessionID><iApplicationID>" + iAppID + "</iApplicationID>";
			string strDevices = Soap(client, "Directory", "<GetDevicesByUser xmlns=\"http://welmerel.com/services/\">" + strArgs + "<iUserID>" + SiteUser.User.ID + "</iUserID></GetDevicesByUser>");
			Assert.Contains(IMEI, strDevices);
			Assert.Contains("<", Soap(client, "Command", "<GetCommandsByDevice xmlns=\"http://welmerel.com/services/\">" + strArgs + "<iDeviceID>" + strDeviceID + "</iDeviceID></GetCommandsByDevice>"));

			string strSoapTracks = Soap(client, "Tracks", "<GetTracksByUsers xmlns=\"http://welmerel.com/services/\">" + strArgs + "<arrUserIDs><int>" + SiteUser.User.ID + "</int></arrUserIDs><dtStart>" +
				DateTime.UtcNow.AddDays(-1).ToString("s") + "Z</dtStart><dtEnd>" + DateTime.UtcNow.AddDays(1).ToString("s") + "Z</dtEnd></GetTracksByUsers>");
			Assert.True(strSoapTracks.Contains("<track"), strSoapTracks);
			string strGeocode = Soap(client, "Geocoder", "<Geocode xmlns=\"http://tracker.example/services/\">" + strArgs + "<addresses><string>North</string></addresses></Geocode>");
			Assert.True(strGeocode.Contains("geocode"), strGeocode);

			BuddyTrackerApplication buddies = new BuddyTrackerApplication();
			buddies.Name = "SOAP buddies";
			buddies.AddAdministrator(SiteUser.User);
			buddies.Update();
			string strHeaders = "<soap:Header><SessionIDHeader xmlns=\"http://welmerel.com/\"><SessionID>" + strSession + "</SessionID></SessionIDHeader>" +
				"<ApplicationIDHeader xmlns=\"http://welmerel.com/\"><ApplicationID>" + buddies.ID + "</ApplicationID></ApplicationIDHeader></soap:Header>";
			Assert.Contains(SiteUser.USERNAME, Soap(client, "WSBuddyManager", "<SearchUsersByUsername xmlns=\"http://welmerel.com/\"><strSearchString>webadm</strSearchString></SearchUsersByUsername>", strHeaders));
			Assert.Contains("No session id was provided in the SOAP request", Soap(client, "WSBuddyManager", "<FetchGroups xmlns=\"http://welmerel.com/\" />"));
		}

		/// <summary>
		/// An event of the user's other application and a command queued for a user outside this one are not given out
		/// through this application: Event's GetArguments leaves out the event, Directory's GetCommandByID refuses the command.
		/// </summary>
		[Fact]
		public void EventArgumentsAndCommandsOfOtherUsersOrApplicationsAreNotGivenOut()
		{
			SiteClient client = Login();
			int iAppID = AppID;
			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.Name = "Parked";
			rule.ApplicationID = SiteUser.Application.ID;
			rule.Update();
			// An event of the rule for the user, with a value of one of its arguments.
			SiteFixture.Scalar("INSERT INTO event (application_id, expression_evaluator_id, user_id, ongoing, server_time_stamp) VALUES (?, ?, ?, 0, ?)", SiteUser.Application.ID, rule.ID, SiteUser.User.ID, DateTime.UtcNow);
			object oEventID = SiteFixture.Scalar("SELECT MAX(event_id) FROM event WHERE expression_evaluator_id = ?", rule.ID);
			SiteFixture.Scalar("INSERT INTO event_argument_notifier (notifier_id, name) VALUES (?, ?)", 990001, "Driver");
			SiteFixture.Scalar("INSERT INTO event_argument_value (event_id, event_argument_notifier_id, value, si_value) VALUES (?, ?, ?, ?)", oEventID, 990001, "Dana", "Dana");
			Assert.DoesNotContain("Dana", Json(Rpc(client, "Event", "GetArguments", new { appId = iAppID, events = new[] { oEventID } })));

			// A delivered command of the server's command user, who is in no application of the site user.
			SiteFixture.Scalar("INSERT INTO cmd_queue_item (queue_id, client_user_id, delivery_status, outgoing, gate_command_name, guaranteed, timestamp_queued) " +
				"SELECT 1, user_id, 2, 1, ?, 0, ? FROM users WHERE username = ?", "_Elsewhere", DateTime.UtcNow, "_CMDUSER");
			object oItemID = SiteFixture.Scalar("SELECT MAX(cmd_queue_item_id) FROM cmd_queue_item WHERE gate_command_name = ?", "_Elsewhere");
			Assert.Contains("AuthorizationException", Call(client, "Directory", "GetCommandByID", new { appId = iAppID, iQueueItemID = oItemID }));
		}

		/// <summary>Calls without a session get the services' own errors: the JSON-RPC and the SOAP session checks.</summary>
		[Fact]
		public void CallsWithoutASessionGetTheServicesOwnErrors()
		{
			SiteClient client = new SiteClient();
			Assert.Contains("Session was not found", Call(client, "Settings", "GetUserSetting", new { appId = AppID, valueName = "ServicesTest" }));
			Assert.Contains("Empty username  or password", Call(client, "Directory", "Login", new { appId = AppID, strUserName = "", strPassword = "", bStaySignedIn = false }));
			Assert.Contains("<error", Soap(client, "Directory", "<GetDevicesByUser xmlns=\"http://welmerel.com/services/\"><strSessionID>0</strSessionID><iApplicationID>" + AppID + "</iApplicationID><iUserID>1</iUserID></GetDevicesByUser>"));
		}

		private static string Soap(SiteClient client, string strService, string strBody, string strHeader = "")
		{
			return client.Post("Services/" + strService + ".asmx", "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" + strHeader + "<soap:Body>" + strBody + "</soap:Body></soap:Envelope>");
		}

		private static void Send(NetworkStream stream, NmeaBase sentence)
		{
			byte[] arrData = sentence.ToByteArray();
			stream.Write(arrData, 0, arrData.Length);
		}
	}
}
