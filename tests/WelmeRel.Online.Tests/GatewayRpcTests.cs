using System;
using System.IO;
using System.Net;
using System.Text;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.DAO;
using Privitix.Directory;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class GatewayRpcTests
	{
		public GatewayRpcTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A JSON-RPC call to the gateway's own RPC listener (/comWelmeRel/rpc/&lt;namespace&gt;) runs the method in
		/// the session named by the PrivitixSessionID cookie, with its arguments by name as the generated JavaScript
		/// proxies send them; without a session the call is refused.
		/// </summary>
		[Fact]
		public void RpcCallRunsInTheCookiesSessionAndIsRefusedWithoutOne()
		{
			int iAppID = DeviceUser.Application.ID;
			Session session = new Privitix.Directory.AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", iAppID);
			string strCookie = new DAOCrypto().EncryptSessionID(session.ID);

			JsonObject set = Call("SetApplicationConsoleSettings", "{\"appId\":" + iAppID + ", \"strLogOnlyContaining\":\" alarm \", \"iMaxMessages\":25}", strCookie);
			Assert.Null(set["error"]);
			JsonObject get = Call("GetApplicationConsoleSettings", "{\"appId\":" + iAppID + "}", strCookie);
			string strResult = JsonConvert.ExportToString(get["result"]);
			Assert.Contains("\"alarm\"", strResult);
			Assert.Contains("25", strResult);

			Assert.NotNull(Call("GetApplicationConsoleSettings", "{\"appId\":" + iAppID + "}", null)["error"]);
		}

		/// <summary>
		/// A call may give its one argument bare, without an array or object round it, and a method without parameters
		/// may be called without a params member.
		/// </summary>
		[Fact]
		public void RpcCallTakesABareArgumentOrNoParams()
		{
			Assert.Null(Call("GetApplicationConsoleSettings", DeviceUser.Application.ID.ToString(), ServiceRpc.Cookie)["error"]);
			JsonObject response = (JsonObject)JsonConvert.Import(ServiceRpc.Post("Localization", "application/json", "{\"id\":1,\"method\":\"GetTimeZoneDescriptions\"}", ServiceRpc.Cookie));
			Assert.Null(response["error"]);
		}

		/// <summary>
		/// A call may give its params before its method; an unknown method after params is refused as a missing method.
		/// </summary>
		[Fact]
		public void RpcCallTakesParamsBeforeTheMethod()
		{
			string strParams = "{\"id\":1,\"params\":{\"appId\":" + DeviceUser.Application.ID + "},\"method\":";
			JsonObject response = (JsonObject)JsonConvert.Import(ServiceRpc.Post("ApplicationConsole", "application/json", strParams + "\"GetApplicationConsoleSettings\"}", ServiceRpc.Cookie));
			Assert.Null(response["error"]);
			response = (JsonObject)JsonConvert.Import(ServiceRpc.Post("ApplicationConsole", "application/json", strParams + "\"NoSuchMethod\"}", ServiceRpc.Cookie));
			Assert.Contains("MissingMethodException", JsonConvert.ExportToString(response["error"]));
		}

		private static JsonObject Call(string strMethod, string strParams, string strCookie)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + GatewayFixture.HTTP_PUSH_PORT + "/comWelmeRel/rpc/ApplicationConsole");
			request.Method = "POST";
			request.ContentType = "application/json";
			if (strCookie != null)
			{
				request.Headers.Add("Cookie", "PrivitixSessionID=" + strCookie);
			}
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
