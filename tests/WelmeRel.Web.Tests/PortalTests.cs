using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.DAO;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Xunit;

namespace WelmeRel.Web.Tests
{
	[Collection("Site")]
	public class PortalTests
	{
		private readonly SiteFixture m_site;

		public PortalTests(SiteFixture site)
		{
			m_site = site;
		}

		/// <summary>
		/// The portal's Index.aspx logs a user in through 098's LoginControl: a wrong password stays on the page
		/// with the control's error, the right one goes on to AppGateway.aspx with the session cookie.
		/// </summary>
		[Fact]
		public void PortalLoginRefusesAWrongPasswordAndReachesTheAppGateway()
		{
			string strUsername = SiteUser.User.Username;
			SiteClient client = new SiteClient();
			client.Get("Index.aspx");
			client.PostBack(Login(strUsername, "wrong"));
			Assert.EndsWith("/Index.aspx", client.Url);
			Assert.False(string.IsNullOrEmpty(client.Text("LoginControl_LabelError")));

			client.PostBack(Login(strUsername, SiteUser.PASSWORD));
			Assert.True(string.Join(" ", client.Visited).Contains("/AppGateway.aspx"), client.Text("LoginControl_LabelError") + " " + client.Url);
		}

		/// <summary>
		/// The default language (020's English.lang) gives the portal's login control its words in the module the page
		/// looks them up in: the username box and the button show them, and a wrong password answers with the
		/// authentication exception's message, not its key.
		/// </summary>
		[Fact]
		public void PortalLoginShowsTheDefaultLanguagesWords()
		{
			SiteClient client = new SiteClient();
			client.Get("Index.aspx");
			Assert.Equal("Username", client.FormValues()["LoginControl$TextBoxUsername"]);
			Assert.Contains("name=\"LoginControl$btnLogin\" value=\"Login\"", client.Html);

			client.PostBack(Login(SiteUser.USERNAME, "wrong"));
			Assert.Equal("Wrong username or password.", client.Text("LoginControl_LabelError"));
		}

		/// <summary>
		/// A device reports over HTTP to AspxListener.aspx (061's WelmeRelAspxConnection): the page logs in to the
		/// gateway with the device user's credentials and the position is stored in the user's track.
		/// </summary>
		[Fact]
		public void AspxListenerStoresADevicesReport()
		{
			int iUserID = SiteUser.User.ID;
			SiteClient client = new SiteClient();
			client.Get("AspxListener.aspx?username=" + SiteUser.USERNAME + "&pw=" + Uri.EscapeDataString(FRLIN.InvertString(SiteUser.PASSWORD)) +
				"&lat=57.7089&lon=11.9746&speed=5&course=180");
			Assert.StartsWith("OK", client.Html);

			string strTrackSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = ? " +
				"AND ROUND(d.latitude / 10000000, 4) = 57.7089 AND ROUND(d.longitude / 10000000, 4) = 11.9746";
			for (int i = 0; i < 60 && Convert.ToInt64(SiteFixture.Scalar(strTrackSql, iUserID)) == 0; i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar(strTrackSql, iUserID)));
		}

		/// <summary>
		/// A SaNav tracker registered by its IMEI reports over HTTP to SaNav.aspx (076's SanavAspxConnection): its
		/// RMC with the report type after it is stored in the track of the device's owner; an unknown IMEI is refused.
		/// A GC-101 (its definition's message mapper made for the application) reports the battery millivolts, the event
		/// and the I/O mask after its RMC: the mask's battery bit is set, so the point is stored with Low Battery off.
		/// </summary>
		[Fact]
		public void SaNavPageStoresARegisteredDevicesReportAndRefusesAnUnknownOne()
		{
			const string IMEI = "352024020123456";
			Device device = new Device();
			device.IMEI = IMEI;
			device.DeviceName = "SaNav";
			device.DeviceOwner = SiteUser.User;
			int iDefID = Convert.ToInt32(SiteFixture.Scalar("SELECT dev_def_id FROM device_def WHERE bo_type = ?", "WelmeRel.Sanav.GC101DeviceDefinition"));
			DeviceDefinition devDef = (DeviceDefinition)BOItem.CreateBoItem("device_def", "dev_def_id", iDefID);
			device.ProtocolID = devDef.ProtocolIDWrapper;
			device.DeviceDefinitionID = iDefID;
			using (AutoTransaction trans = new AutoTransaction())
			{
				device.DeviceMessageMapperID = devDef.DeviceMessageMapperTemplate.Create(SiteUser.Application.AdminGroup).ID;
				device.Update();
				trans.Commit();
			}

			string strRmc = "GPRMC,101500.000,A,5532.0040,N,01256.9560,E,12.0,90.0,131226,,,A";
			byte bSum = 0;
			foreach (char c in strRmc)
			{
				bSum ^= (byte)c;
			}
			string strQuery = "rmc=" + Uri.EscapeDataString("$" + strRmc + "*" + bSum.ToString("X2") + ",3700mV,AUTO,0201,1.2,8,240,1,12.5,13.5\r\n");
			SiteClient client = new SiteClient();
			Assert.StartsWith("ERROR", client.Get("SaNav.aspx?imei=352024020999999&" + strQuery));
			Assert.StartsWith("OK", client.Get("SaNav.aspx?imei=" + IMEI + "&" + strQuery));

			string strTrackSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = ? " +
				"AND ROUND(d.latitude / 10000000, 4) = 55.5334 AND ROUND(d.longitude / 10000000, 4) = 12.9493";
			for (int i = 0; i < 60 && Convert.ToInt64(SiteFixture.Scalar(strTrackSql, SiteUser.User.ID)) == 0; i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar(strTrackSql, SiteUser.User.ID)));
			Assert.Equal("0", SiteFixture.Scalar("SELECT CAST(r.data_bool AS CHAR) FROM gate_message_record_v6 r JOIN track_data_v6 d ON " +
				"d.track_info_id = r.track_info_id AND d.sequence_num = r.sequence_num JOIN track_info i ON i.track_info_id = d.track_info_id " +
				"JOIN msg_field f ON f.msg_field_id = r.msg_field_id JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE i.owner_id = ? AND " +
				"ROUND(d.latitude / 10000000, 4) = 55.5334 AND n.name = 'WelmeRel' AND f.name = 'Low Battery'", SiteUser.User.ID));
		}

		/// <summary>
		/// The service and the site side by side on one port, as under IIS: the service's mirrored changes reach the
		/// site's Services/System.ashx (no failed propagation in its start log), the front hands /comWelmeRel/ to the
		/// service's RPC listener (a call without a session gets its JSON-RPC error), and 099's plain handlers answer:
		/// the script dependencies, the core script, the RPC proxies under the site's own address, ScriptExposer's own
		/// error without an application.
		/// </summary>
		[Fact]
		public void ServiceAndSiteReachEachOtherAndThePlainHandlersAnswer()
		{
			Assert.DoesNotContain("Failed to propagate", m_site.ServiceLog);
			SiteClient client = new SiteClient();
			Assert.Contains("Session was not found", client.Post("comWelmeRel/rpc/ApplicationConsole", "application/json",
				"{\"id\":1,\"method\":\"GetApplicationConsoleSettings\",\"params\":{\"appId\":1}}"));
			Assert.Contains("goog.addDependency('Services/Directory.ashx", client.Get("Services/deps.ashx"));
			Assert.Contains("PortTcp: 30175", client.Get("Services/core.ashx"));
			Assert.Contains("RPC BASE URL: " + SiteFixture.BASE_URL + ":80/comWelmeRel/rpc", client.Get("Services/proxy.ashx?type=rpc"));
			Assert.Contains("Missing or invalid appid", client.Get("Services/ScriptExposer.ashx"));
		}

		private static Dictionary<string, string> Login(string strUsername, string strPassword)
		{
			return new Dictionary<string, string>
			{
				{ "LoginControl$TextBoxUsername", strUsername },
				{ "LoginControl$TextBoxPassword", strPassword },
				{ "LoginControl$btnLogin", "Login" },
			};
		}
	}
}
