using System;
using System.IO;
using System.Net;
using System.Text;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ClickScriptTests
	{
		public ClickScriptTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// 031's app script service (RPC namespace AppScript on the gateway) saves a script app and runs a
		/// RouteMessage click script from the editor on a vehicle's data (the vehicle and a message field, JavaScript
		/// on Jint); a script with a syntax error is refused with the parser's error.
		/// </summary>
		[Fact]
		public void ClickScriptRunsOnTheVehiclesDataAndASyntaxErrorIsReported()
		{
			int iAppID = DeviceUser.Application.ID;
			Session session = new Privitix.Directory.AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", iAppID);
			// The encrypted session ID is the value sent in the PrivitixSessionID cookie.
			string strCookie = new DAOCrypto().EncryptSessionID(session.ID);
			// A new application's roles lack the script privileges (its upgrades add them): enabled as for all applications.
			PrivilegeManager privileges = new PrivilegeManager();
			privileges.EnablePrivilegeForAllApplications(privileges.GetPrivilege("_EditScriptApp"), DeviceUser.Application.BOType);
			privileges.EnablePrivilegeForAllApplications(privileges.GetPrivilege("_EditClickScript"), DeviceUser.Application.BOType);
			// The _Administrator role of this application is the one role given to the script app.
			int iRoleID = Convert.ToInt32(GatewayClient.Scalar("SELECT tag_id FROM tag WHERE tag_name = ? AND application_id = ?", "_Administrator", iAppID));
			// The Odometer field's ID is the first click argument and 12.5 is its value.
			int iFieldID = Convert.ToInt32(GatewayClient.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Odometer", "WelmeRel"));

			JsonObject app = Call("SaveScriptApp", "{\"appId\":" + iAppID + ",\"scriptAppId\":0,\"strName\":\"Fleet\",\"strDescription\":\"\",\"arrRoles\":[" + iRoleID + "]}", strCookie);
			Assert.True(app["error"] == null, JsonConvert.ExportToString(app["error"]));
			// The new app's ID is read back by its name, Fleet.
			int iScriptAppID = Convert.ToInt32(GatewayClient.Scalar("SELECT script_app_id FROM script_app WHERE name = ?", "Fleet"));

			// The script is put in with Replace because string.Format would fail on this JSON's
			// own braces. It goes in raw inside a JSON string, so the scripts use single quotes
			// and no backslashes.
			string strRun = "{\"appId\":" + iAppID + ",\"groupName\":\"\",\"strScript\":\"{0}\",\"strPublisherKind\":\"RouteMessage\",\"strPublisherName\":\"" + DeviceUser.USERNAME +
				"\",\"strOperation\":\"\",\"arrArgs\":[\"" + iFieldID + "\",\"12.5\"],\"scriptAppId\":" + iScriptAppID + ",\"strState\":\"\"}";
			// fields.get('Odometer', 0) reads the 12.5 argument, so the log line ends in "odometer
			// 25" (12.5 × 2).
			string strOK = JsonConvert.ExportToString(Call("RunClickScriptFromEditor", strRun.Replace("{0}", "log(user.username + ' odometer ' + (fields.get('Odometer', 0) * 2));"), strCookie)["result"]);
			Assert.True(strOK.Contains(DeviceUser.USERNAME + " odometer 25"), strOK);

			// The + has no right operand, so the parser refuses the script: the result reports
			// Success false and carries the parser's "Unexpected token" text.
			string strBad = JsonConvert.ExportToString(Call("RunClickScriptFromEditor", strRun.Replace("{0}", "log(user.username +;"), strCookie)["result"]);
			Assert.Contains("\"Success\":false", strBad);
			Assert.Contains("Unexpected token", strBad);
		}

		private static JsonObject Call(string strMethod, string strParams, string strCookie)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + GatewayFixture.HTTP_PUSH_PORT + "/comWelmeRel/rpc/AppScript");
			request.Method = "POST";
			request.ContentType = "application/json";
			request.Headers.Add("Cookie", "PrivitixSessionID=" + strCookie);
			byte[] arrBody = Encoding.UTF8.GetBytes("{\"id\":1,\"method\":\"" + strMethod + "\",\"params\":" + strParams + "}");
			using (Stream body = request.GetRequestStream())
			{
				body.Write(arrBody, 0, arrBody.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return (JsonObject)JsonConvert.Import(reader.ReadToEnd());
			}
		}
	}
}
