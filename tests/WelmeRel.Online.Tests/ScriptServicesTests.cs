using System.IO;
using System.Net;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// The script services of the gateway, app scripts (031) and web-service scripts (100), and the scripted
	/// HTTP endpoints that 100's WebServiceScriptProvider serves on :80/webservicescript/{appId}/{name}.
	/// </summary>
	[Collection("Gateway")]
	public class ScriptServicesTests
	{
		public ScriptServicesTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A web-service script saved through its RPC in a script app answers a request from the directory; a script
		/// with an error answers with the XML error envelope (500), an unknown name with 404.
		/// </summary>
		[Fact]
		public void SavedWebServiceScriptAnswersFromTheDirectory()
		{
			string strScriptAppID = ScriptApp("Service scripts");
			ServiceRpc.Result("WebServiceScript", "SaveServiceScript", "{\"bag\":{\"id\":0,\"Name\":\"whoami\",\"Enabled\":true,\"ScriptAppID\":" + strScriptAppID +
				",\"Script\":\"auth.login('" + DeviceUser.USERNAME + "','" + DeviceUser.PASSWORD + "'); response.body = 'user=' + directory.getUserByID(" + DeviceUser.User.ID + ").username;\"}}");
			ServiceRpc.Result("WebServiceScript", "SaveServiceScript", "{\"bag\":{\"id\":0,\"Name\":\"broken\",\"Enabled\":true,\"ScriptAppID\":" + strScriptAppID +
				",\"Script\":\"response.body = nothing.here;\"}}");

			Assert.Equal("user=" + DeviceUser.USERNAME, Get("whoami", HttpStatusCode.OK));
			Assert.StartsWith("<error><message>An unexpected error occurred: ", Get("broken", HttpStatusCode.InternalServerError));
			Assert.Equal("<error><message>Web Service script not found.</message></error>", Get("nothere", HttpStatusCode.NotFound));
		}

		/// <summary>
		/// A web-service script that has answered is not found any more once its script app is removed.
		/// </summary>
		[Fact]
		public void WebServiceScriptOfARemovedScriptAppIsNotFound()
		{
			string strScriptAppID = ScriptApp("Removed service scripts");
			ServiceRpc.Result("WebServiceScript", "SaveServiceScript", "{\"bag\":{\"id\":0,\"Name\":\"gone\",\"Enabled\":true,\"ScriptAppID\":" + strScriptAppID +
				",\"Script\":\"response.body = 'here';\"}}");
			Assert.Equal("here", Get("gone", HttpStatusCode.OK));

			ServiceRpc.Result("AppScript", "RemoveScriptApp", "{\"scriptAppId\":" + strScriptAppID + "}");

			Assert.Equal("<error><message>Web Service script not found.</message></error>", Get("gone", HttpStatusCode.NotFound));
		}

		/// <summary>
		/// AppScript and AppScriptExporter: a click script run from the editor in a new script app logs its result, and
		/// the app is exported as a template.
		/// </summary>
		[Fact]
		public void ClickScriptRunsFromTheEditorAndItsAppIsExported()
		{
			string strScriptAppID = ScriptApp("Click scripts");
			string strRun = ServiceRpc.Result("AppScript", "RunClickScriptFromEditor", "{\"groupName\":\"\",\"strScript\":\"log('sum ' + (20 + 22));\"," +
				"\"strPublisherKind\":\"UserRightClickMenu\",\"strPublisherName\":\"" + DeviceUser.USERNAME + "\",\"strOperation\":\"\",\"arrArgs\":[],\"scriptAppId\":" + strScriptAppID + ",\"strState\":\"\"}");
			Assert.Contains("\"Success\":true", strRun);
			Assert.Contains("sum 42", strRun);
			Assert.Contains("Click scripts", ServiceRpc.Export("AppScriptExporter", "ExportScriptApp", "{\"iScriptAppID\":" + strScriptAppID + "}"));
		}

		private static string ScriptApp(string strName)
		{
			string strRoleID = RpcServicesTests.Id(ServiceRpc.Result("Role", "GetRoles", "{}"), "_Administrator");
			ServiceRpc.Result("AppScript", "SaveScriptApp", "{\"scriptAppId\":0,\"strName\":\"" + strName + "\",\"strDescription\":\"\",\"arrRoles\":[" + strRoleID + "]}");
			return RpcServicesTests.Id(ServiceRpc.Result("AppScript", "GetScriptApps", "{\"groupName\":\"\"}"), strName);
		}

		private static string Get(string strName, HttpStatusCode status)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:80/webservicescript/" + DeviceUser.Application.ID + "/" + strName);
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException x)
			{
				response = (HttpWebResponse)x.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				Assert.Equal(status, response.StatusCode);
				return reader.ReadToEnd();
			}
		}
	}
}
