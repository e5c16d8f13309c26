using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Privitix.Nmea;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The plug-in parts' JSON-RPC services (Services/*.ashx) and SOAP services (Services/*.asmx) as their clients
	/// call them over HTTP, each after a login through Directory.ashx's Login: one real call on the local database,
	/// and the code's own error for a call without a session or with an empty required argument.
	/// </summary>
	[Collection("Site")]
	public class PluginServicesTests
	{
		private const string NO_SESSION = "SessionDoesNotExistException";
		private readonly SiteFixture m_site;

		public PluginServicesTests(SiteFixture site)
		{
			m_site = site;
		}

		/// <summary>
		/// 005/001: a position reported inside a rectangle is found by an area search: StartSearch stores the query and
		/// sends _AreaSearchStartSearch to the gateway, whose executors search the tracks; PollSearchResults then
		/// returns the device's user. Without a session StartSearch is refused.
		/// </summary>
		[Fact]
		public void AreaSearchFindsTheUserWhoWasInTheArea()
		{
			int iAppID = PluginApplication.ID(m_site);
			string strQuery = "{\"appId\":" + iAppID + ",\"query\":{\"ViewId\":0,\"EventRuleId\":-1,\"StartTime\":\"" + Utc(-60) + "\",\"EndTime\":\"" +
				Utc(60) + "\",\"South\":63.82,\"North\":63.83,\"West\":20.25,\"East\":20.27}}";
			Assert.Contains(NO_SESSION, Call(new SiteClient(), "AreaSearch", "StartSearch", strQuery));

			SiteClient device = new SiteClient();
			foreach (string strPosition in new[] { "lat=63.8251&lon=20.2630&speed=10&course=90", "lat=63.8255&lon=20.2640&speed=20&course=45" })
			{
				Assert.StartsWith("OK", device.Get("AspxListener.aspx?username=" + SiteUser.USERNAME + "&pw=" +
					Uri.EscapeDataString(FRLIN.InvertString(SiteUser.PASSWORD)) + "&" + strPosition));
				Thread.Sleep(1100);
			}
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			string strQueryID = Match(PluginApplication.Call(client, "AreaSearch", "StartSearch", strQuery), "\"result\":(\\d+)");
			string strResults = "";
			for (int i = 0; i < 60 && !strResults.Contains("\"EndOfData\":true"); i++)
			{
				Thread.Sleep(500);
				strResults = PluginApplication.Call(client, "AreaSearch", "PollSearchResults", "{\"appId\":" + iAppID + ",\"iQueryId\":" + strQueryID + ",\"iLatestResultId\":0}");
			}
			Assert.Contains("\"UserId\":" + SiteUser.User.ID + ",", strResults);
		}

		/// <summary>007: Auth.ashx's login answers false for a wrong password and true for the user's own.</summary>
		[Fact]
		public void AuthLogsInWithTheUsersPassword()
		{
			SiteClient client = new SiteClient();
			Assert.Contains("\"result\":false", Call(client, "Auth", "login", "{\"strUsername\":\"" + SiteUser.USERNAME + "\",\"strPassword\":\"wrong\"}"));
			Assert.Contains("\"result\":true", Call(client, "Auth", "login", "{\"strUsername\":\"" + SiteUser.USERNAME + "\",\"strPassword\":\"" + SiteUser.PASSWORD + "\"}"));
		}

		/// <summary>007: Geo.ashx measures the distance between Stockholm and Gothenburg.</summary>
		[Fact]
		public void GeoMeasuresADistance()
		{
			string strReply = Call(new SiteClient(), "Geo", "getDistance", "{\"lat1\":59.3293,\"lng1\":18.0686,\"lat2\":57.7089,\"lng2\":11.9746}");
			double dblMeters = double.Parse(Match(strReply, "\"result\":([0-9.E+]+)"), System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(dblMeters, 390000, 400000);
		}

		/// <summary>011/089: TerminalProfiler.ashx gets the gateway's profiling counters by hour; without a session it refuses.</summary>
		[Fact]
		public void TerminalProfilerGetsTheGatewaysCounters()
		{
			int iAppID = PluginApplication.ID(m_site);
			string strParams = "{\"appId\":" + iAppID + "}";
			Assert.Contains(NO_SESSION, Call(new SiteClient(), "TerminalProfiler", "GetProfilingItemsGroupedByHour", strParams));
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			Assert.Contains("\"groupedChannels\"", Call(client, "TerminalProfiler", "GetProfilingItemsGroupedByHour", strParams));
		}

		/// <summary>027: Locale.ashx sets the application's time zone and reads it back; an unknown zone is refused.</summary>
		[Fact]
		public void LocaleSetsTheApplicationsTimeZone()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			Assert.Contains("TimeZone not found", Call(client, "Locale", "SetApplicationTimeZone", "{\"appId\":" + iAppID + ",\"strFullName\":\"\"}"));
			Call(client, "Locale", "SetApplicationTimeZone", "{\"appId\":" + iAppID + ",\"strFullName\":\"Europe/Stockholm\"}");
			Assert.Contains("Europe/Stockholm", Call(client, "Locale", "GetApplicationTimeZone", "{\"appId\":" + iAppID + "}"));
		}

		/// <summary>027: Map.ashx creates a map library for the site administrator and lists it; a VehicleTracker administrator is refused.</summary>
		[Fact]
		public void MapCreatesAMapLibrary()
		{
			int iAppID = PluginApplication.ID(m_site);
			Assert.Contains("_SiteAdminUILogin required", Call(LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD), "Map", "CreateMapLib",
				"{\"appId\":" + iAppID + ",\"strMapLibName\":\"Ferries\"}"));
			int iSiteAdminAppID = SiteAdminAppID();
			SiteClient client = LogIn(iSiteAdminAppID, SiteAdminUser.USERNAME, SiteAdminUser.PASSWORD);
			Match(Call(client, "Map", "CreateMapLib", "{\"appId\":" + iSiteAdminAppID + ",\"strMapLibName\":\"Ferries\"}"), "\"result\":(\\d+)");
			Assert.Contains("Ferries", Call(client, "Map", "GetAllMaps", "{\"appId\":" + iSiteAdminAppID + "}"));
		}

		/// <summary>057: Net.ashx lists the gateway's listeners (the server's own TCP 30175); an empty username is refused.</summary>
		[Fact]
		public void NetListsTheGatewaysListeners()
		{
			int iAppID = SiteAdminAppID();
			SiteClient client = LogIn(iAppID, SiteAdminUser.USERNAME, SiteAdminUser.PASSWORD);
			Assert.Contains("30175", Call(client, "Net", "GetListeners", "{\"appId\":" + iAppID + "}"));
			Assert.Contains("strUsername can not be null or empty", Call(client, "Net", "AssignDeviceToNewDeviceUserInApplication", "{\"appId\":" + iAppID +
				",\"iTargetApplicationId\":" + iAppID + ",\"iDeviceDefinitionId\":1,\"iFailedLoginID\":1,\"strUsername\":\"\",\"strName\":\"Unit\"}"));
		}

		/// <summary>059/058: Notes.ashx saves a note on the user and lists it among the user's notes; a note without its text is refused.</summary>
		[Fact]
		public void NoteIsSavedAndRead()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			string strNote = "{\"appId\":" + iAppID + ",\"note\":{\"id\":0,\"ObjectID\":" + SiteUser.User.ID + ",\"NoteType\":\"User\",\"Subject\":\"Ferry leaves 9:15\"," +
				"\"NoteUsers\":[{\"UserID\":" + SiteUser.User.ID + ",\"Owner\":true,\"Open\":true}],\"NoteCategories\":[],\"NoteTexts\":";
			Assert.Contains("A note needs to have a NoteText", Call(client, "Notes", "CreateNote", strNote + "[]}}"));
			Call(client, "Notes", "CreateNote", strNote + "[{\"Text\":\"Gate 4\"}]}}");
			Assert.Matches("\"Subject\":\"Ferry leaves 9:15\".*\"Text\":\"Gate 4\"", Call(client, "Notes", "GetNotesForUser",
				"{\"appId\":" + iAppID + ",\"bIncludeClosed\":true,\"iStartIndex\":0,\"iCount\":10}"));
		}

		/// <summary>101/100: WebServiceScript.ashx saves a web-service script and lists it; without a session it refuses.</summary>
		[Fact]
		public void WebServiceScriptIsSavedAndListed()
		{
			int iAppID = PluginApplication.ID(m_site);
			string strList = "{\"appId\":" + iAppID + ",\"iScriptAppID\":0}";
			Assert.Contains(NO_SESSION, Call(new SiteClient(), "WebServiceScript", "GetServiceScripts", strList));
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			Call(client, "WebServiceScript", "SaveServiceScript", "{\"appId\":" + iAppID +
				",\"bag\":{\"id\":0,\"Name\":\"ferries\",\"Script\":\"response.write('ok');\",\"Enabled\":true,\"ScriptAppID\":0}}");
			Assert.Contains("\"ferries\"", Call(client, "WebServiceScript", "GetServiceScripts", strList));
		}

		/// <summary>
		/// 105/104: Deploy.ashx saves a repository URL for the site administrator and lists it; an empty repository URL
		/// is refused; the support licence leaves no support days.
		/// </summary>
		[Fact]
		public void DeployRepositoryUrlIsSavedAndListed()
		{
			int iAppID = SiteAdminAppID();
			SiteClient client = LogIn(iAppID, SiteAdminUser.USERNAME, SiteAdminUser.PASSWORD);
			Call(client, "Deploy", "SaveDeployRepositoryUrl", "{\"appId\":" + iAppID + ",\"strRepositoryUrl\":\"127.0.0.2/deploy\"}");
			Assert.Contains("http://127.0.0.2/deploy/", Call(client, "Deploy", "GetDeployRepositoryUrls", "{\"appId\":" + iAppID + "}"));
			Assert.Contains("Deploy repository url can not be null.", Call(client, "Deploy", "GetCurrentServerVersionDeployPackagesUrl",
				"{\"appId\":" + iAppID + ",\"strDeployRepositoryUrl\":\"\"}"));
			Assert.Contains("\"result\":{\"result\":0}", Call(client, "Deploy", "GetSupportDaysLeft", "{\"appId\":" + iAppID + "}"));
		}

		/// <summary>040: CustomFields.asmx reads a user's custom field value, set through CustomFields.ashx; without a session it refuses.</summary>
		[Fact]
		public void CustomFieldsSoapReadsAUsersValue()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			string strApp = "{\"appId\":" + iAppID + ",";
			Call(client, "CustomFields", "SaveCustomFieldDesignerItemsByAppIDAndNamespace",
				strApp + "\"strNamespace\":\"user\",\"customFieldDesignerItems\":[{\"designerItemID\":0,\"Type\":\"Text\",\"Label\":\"Hull\",\"DefaultValue\":\"\"}]}");
			string strDesignerItemID = Match(Call(client, "CustomFields", "GetCustomFieldsDesignerItemsByAppIDAndNamespace", strApp + "\"strNamespace\":\"user\"}"),
				"\"designerItemID\":(\\d+),\"designerID\":\\d+,\"Type\":\"Text\",\"Label\":\"Hull\"");
			string strTemplateID = Match(Call(client, "CustomFields", "GetCustomFieldsTemplate", strApp + "\"iCustomFieldTemplateID\":999998,\"strNamespace\":\"user\"}"),
				"\"templateID\":(\\d+)");
			Call(client, "CustomFields", "SaveCustomFieldTemplateItems", strApp + "\"iCustomFieldTemplateID\":" + strTemplateID + ",\"customFieldTemplateItems\":[{\"templateItemID\":0,\"designerItemID\":" +
				strDesignerItemID + ",\"templateID\":" + strTemplateID + ",\"visible\":true,\"required\":false,\"DefaultValue\":\"\"}]}");
			string strTemplateItemID = Match(Call(client, "CustomFields", "GetCustomFields", strApp + "\"iCustomFieldTemplateID\":" + strTemplateID + ",\"iObjectID\":" +
				SiteUser.User.ID + ",\"strNamespace\":\"user\"}"), "\"templateItemID\":(\\d+),\"designerItemID\":" + strDesignerItemID);
			Call(client, "CustomFields", "SaveCustomFieldValues", strApp + "\"iObjectID\":" + SiteUser.User.ID + ",\"customFieldDesignerItems\":[{\"templateItemID\":" +
				strTemplateItemID + ",\"DefaultValue\":\"Steel\"}],\"strNamespace\":\"user\"}");

			string strObject = "<iApplicationID>" + iAppID + "</iApplicationID><iObjectID>" + SiteUser.User.ID + "</iObjectID>";
			Assert.Contains(NO_SESSION, Soap(new SiteClient(), "CustomFields", "http://customfields.example/services/", "GetUserCustomFieldValues", strObject));
			string strValues = Soap(client, "CustomFields", "http://customfields.example/services/", "GetUserCustomFieldValues", strObject);
			Assert.Matches("Hull.*Steel", strValues);
		}

		/// <summary>063: PointsOfInterest.asmx saves a category and a point in it and lists the point; without a session it refuses.</summary>
		[Fact]
		public void PointsOfInterestSoapSavesAndListsAPoint()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = LogIn(iAppID, SiteUser.USERNAME, SiteUser.PASSWORD);
			const string NS = "http://poi-services.example/services/";
			string strApp = "<iApplicationID>" + iAppID + "</iApplicationID>";
			string strCategory = Soap(client, "PointsOfInterest", NS, "SaveCategory", strApp + "<iCategoryID>0</iCategoryID><strCategoryName>Lighthouses</strCategoryName>");
			string strCategoryID = Match(strCategory, "(\\d+)");
			Soap(client, "PointsOfInterest", NS, "SaveLocation", strApp + "<iLocationID>0</iLocationID><dblLatitude>57.6942</dblLatitude><dblLongitude>11.7067</dblLongitude>" +
				"<strName>Vinga</strName><strDescription>Light</strDescription><iCategoryID>" + strCategoryID + "</iCategoryID>");
			string strCategoryArgument = strApp + "<iCategoryID>" + strCategoryID + "</iCategoryID>";
			Assert.Contains("Vinga", Soap(client, "PointsOfInterest", NS, "GetLocations", strCategoryArgument));
			Assert.Contains(NO_SESSION, Soap(new SiteClient(), "PointsOfInterest", NS, "GetLocations", strCategoryArgument));
		}

		/// <summary>A browser logged in through Directory.ashx's Login (the session cookie set), on the given application.</summary>
		private static SiteClient LogIn(int iAppID, string strUsername, string strPassword)
		{
			SiteClient client = new SiteClient();
			Assert.Contains("\"result\":", Call(client, "Directory", "Login", "{\"appId\":" + iAppID + ",\"strUserName\":\"" + strUsername +
				"\",\"strPassword\":\"" + strPassword + "\",\"bStaySignedIn\":false}"));
			return client;
		}

		private static string Call(SiteClient client, string strService, string strMethod, string strParams)
		{
			return PluginApplication.Call(client, strService, strMethod, strParams);
		}

		/// <summary>A SOAP 1.2 call of a web method whose first argument is the encrypted session ID (the session cookie's value).</summary>
		private static string Soap(SiteClient client, string strService, string strNamespace, string strMethod, string strArguments)
		{
			string strEnvelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body>" +
				"<" + strMethod + " xmlns=\"" + strNamespace + "\"><strSessionID>" + WebUtility.HtmlEncode(client.Cookie("PrivitixSessionID")) + "</strSessionID>" +
				strArguments + "</" + strMethod + "></soap12:Body></soap12:Envelope>";
			return client.Post("Services/" + strService + ".asmx", "application/soap+xml; charset=utf-8; action=\"" + strNamespace + strMethod + "\"", strEnvelope);
		}

		/// <summary>SiteAdmin's application, its administrator made by the first-run wizard.</summary>
		private int SiteAdminAppID()
		{
			SiteAdminUser.RunWizard(m_site);
			return Convert.ToInt32(SiteFixture.Scalar("SELECT MIN(application_id) FROM applications WHERE bo_type = ?", "WelmeRel.SiteAdminApplication.SiteAdminApplication"));
		}

		private static string Utc(int iMinutes)
		{
			return DateTime.UtcNow.AddMinutes(iMinutes).ToString("s") + "Z";
		}

		private static string Match(string strText, string strPattern)
		{
			Match m = Regex.Match(strText, strPattern);
			Assert.True(m.Success, strText);
			return m.Groups[1].Value;
		}
	}
}
