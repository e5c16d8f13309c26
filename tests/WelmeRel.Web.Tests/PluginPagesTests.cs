using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Privitix.Nmea;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The plug-in pages under ~/Resources/ScriptPlugins/com.WelmeRel/ and the services their scripts call, used as
	/// the administrator of a VehicleTracker application logged in through the portal.
	/// </summary>
	[Collection("Site")]
	public class PluginPagesTests
	{
		private const string PLUGINS = "Resources/ScriptPlugins/com.WelmeRel/";
		private readonly SiteFixture m_site;

		public PluginPagesTests(SiteFixture site)
		{
			m_site = site;
		}

		/// <summary>
		/// 040: on the designer page a custom field is defined for the users (units), a template shows it, and its
		/// value is set on the device's user and read back through CustomFields.ashx.
		/// </summary>
		[Fact]
		public void CustomFieldIsDefinedAndSetOnADevice()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = PluginApplication.LogIn(m_site);
			client.Get(PLUGINS + "CustomFields/Controls/CustomFieldsDesignForm.aspx");
			Assert.Contains("<form", client.Html);
			string strApp = "{\"appId\":" + iAppID + ",";
			Assert.Contains("\"result\":true", PluginApplication.Call(client, "CustomFields", "SaveCustomFieldDesignerItemsByAppIDAndNamespace",
				strApp + "\"strNamespace\":\"user\",\"customFieldDesignerItems\":[{\"designerItemID\":0,\"Type\":\"Text\",\"Label\":\"Colour\",\"DefaultValue\":\"\"}]}"));
			string strDesignerItemID = Match(PluginApplication.Call(client, "CustomFields", "GetCustomFieldsDesignerItemsByAppIDAndNamespace",
				strApp + "\"strNamespace\":\"user\"}"), "\"designerItemID\":(\\d+),\"designerID\":\\d+,\"Type\":\"Text\",\"Label\":\"Colour\"");

			client.Get(PLUGINS + "CustomFields/Controls/CustomFieldsTemplateDesigner.aspx");
			string strTemplateID = Match(PluginApplication.Call(client, "CustomFields", "GetCustomFieldsTemplate",
				strApp + "\"iCustomFieldTemplateID\":999999,\"strNamespace\":\"user\"}"), "\"templateID\":(\\d+)");
			PluginApplication.Call(client, "CustomFields", "SaveCustomFieldTemplateItems", strApp + "\"iCustomFieldTemplateID\":" + strTemplateID +
				",\"customFieldTemplateItems\":[{\"templateItemID\":0,\"designerItemID\":" + strDesignerItemID + ",\"templateID\":" + strTemplateID + ",\"visible\":true,\"required\":false,\"DefaultValue\":\"\"}]}");
			string strGet = strApp + "\"iCustomFieldTemplateID\":" + strTemplateID + ",\"iObjectID\":" + SiteUser.User.ID + ",\"strNamespace\":\"user\"}";
			string strTemplateItemID = Match(PluginApplication.Call(client, "CustomFields", "GetCustomFields", strGet), "\"templateItemID\":(\\d+)");

			PluginApplication.Call(client, "CustomFields", "SaveCustomFieldValues", strApp + "\"iObjectID\":" + SiteUser.User.ID +
				",\"customFieldDesignerItems\":[{\"templateItemID\":" + strTemplateItemID + ",\"DefaultValue\":\"Red\"}],\"strNamespace\":\"user\"}");
			Assert.Contains("\"Label\":\"Colour\",\"DefaultValue\":\"Red\"", PluginApplication.Call(client, "CustomFields", "GetCustomFields", strGet));
		}

		/// <summary>
		/// 042: from the dispatch page a job is created for the device's user as its worker (Dispatch.ashx, under
		/// the dispatch plug-in's privileges) and listed among the worker's jobs.
		/// </summary>
		[Fact]
		public void DispatchJobIsCreatedForADevice()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = PluginApplication.LogIn(m_site);
			client.Get(PLUGINS + "Dispatch/Controls/Dispatch.aspx");
			string strJob = PluginApplication.Call(client, "Dispatch", "AddJob", "{\"appId\":" + iAppID + ",\"iWorkerID\":" + SiteUser.User.ID +
				",\"job\":{\"id\":0,\"Name\":\"Ferry parcel\",\"Description\":\"To the harbour\",\"TemplateName\":\"Delivery\",\"Assignments\":[{\"id\":0,\"TemplateName\":\"Delivery\",\"StartTime\":\"" + DateTime.UtcNow.ToString("s") + "Z\"}]}}");
			string strJobID = Match(strJob, "\"result\":\\{\"id\":(\\d+),\"Name\":\"Ferry parcel\"");
			Assert.Contains("\"Worker\":{\"id\":" + SiteUser.User.ID + ",", strJob);

			string strJobs = PluginApplication.Call(client, "Dispatch", "GetJobs", "{\"appId\":" + iAppID + ",\"dtFrom\":\"" +
				DateTime.UtcNow.AddDays(-1).ToString("s") + "Z\",\"dtTo\":\"" + DateTime.UtcNow.AddDays(1).ToString("s") + "Z\",\"arrVehicleIDs\":[" + SiteUser.User.ID + "],\"arrStates\":[]}");
			Assert.Contains("{\"id\":" + strJobID + ",\"Name\":\"Ferry parcel\"", strJobs);
		}

		/// <summary>
		/// 042: Dispatch.ashx's AbortSendJob for the device of a user outside the application is refused, and the
		/// device's unconfirmed job status stays.
		/// </summary>
		[Fact]
		public void AbortingTheSendingToAnotherUsersDeviceIsRefused()
		{
			GateUser owner = new GateUser();
			owner.Name = "Other";
			owner.Surname = "Owner";
			owner.Username = "otherowner";
			owner.Password = "Other2Owner";
			owner.Update();
			Device device = new Device();
			device.DeviceName = "Other van";
			device.DeviceOwner = owner;
			device.Update();
			SiteFixture.Scalar("INSERT INTO job_status (job_id, user_id, device_id, confirmed) VALUES (1, ?, ?, 0)", owner.ID, device.ID);

			SiteClient client = PluginApplication.LogIn(m_site);
			client.Get(PLUGINS + "Dispatch/Controls/Dispatch.aspx");
			PluginApplication.Call(client, "Dispatch", "AbortSendJob", "{\"appId\":" + PluginApplication.ID(m_site) + ",\"iDeviceID\":" + device.ID + "}");
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM job_status WHERE device_id = ?", device.ID)));
		}

		/// <summary>
		/// 051: an icon uploaded on IconImport.aspx into a new category is stored, listed by IconLibrary.ashx and served
		/// by ImageHandler.ashx as uploaded.
		/// </summary>
		[Fact]
		public void IconIsUploadedListedAndServed()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = PluginApplication.LogIn(m_site);
			client.Get(PLUGINS + "IconLibrary/Controls/IconLibraryForm.aspx");
			string strCategoryID = Match(PluginApplication.Call(client, "IconLibrary", "NewCategory",
				"{\"appId\":" + iAppID + ",\"strCategory_name\":\"Boats\",\"strCategory_description\":\"Ferries\"}"), "\"result\":\\{\"id\":(\\d+)");

			byte[] arrIcon = m_Png();
			client.Get(PLUGINS + "IconLibrary/Controls/IconImport.aspx?categoryID=" + strCategoryID);
			client.PostBack(new Dictionary<string, string> { { "IconImport_ImportControl1$btnImport", "Import" } }, "IconImport_ImportControl1$fuFile", "ferry.png", arrIcon);
			string strGuid = client.Text("IconImport_ImportControl1_iconGUIDLabel");
			string strIconUrl = PLUGINS + "IconLibrary/Controls/" + client.Text("IconImport_ImportControl1_iconFileLabel");
			Assert.False(string.IsNullOrEmpty(strGuid), client.Html);

			Assert.Contains("\"IconName\":\"ferry.png\",\"IconGUID\":\"" + strGuid + "\"", PluginApplication.Call(client, "IconLibrary", "GetIcons",
				"{\"appId\":" + iAppID + ",\"iCategoryID\":" + strCategoryID + "}"));
			Assert.Equal(Encoding.UTF8.GetString(arrIcon), client.Get(strIconUrl));
		}

		/// <summary>
		/// 063: from the POI form a point is saved into a new category (PointsOfInterest.ashx, under the plug-in's
		/// privileges) and found by a search for its name.
		/// </summary>
		[Fact]
		public void PointOfInterestIsSavedAndFound()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = PluginApplication.LogIn(m_site);
			client.Get(PLUGINS + "PointsOfInterest/Controls/POIForm.aspx");
			Assert.Contains("\"pointOfInterest\":\"Ferry terminal\"", PluginApplication.Call(client, "PointsOfInterest", "SaveLocation", "{\"appId\":" + iAppID +
				",\"jo\":{\"pointOfInterest\":\"Ferry terminal\",\"description\":\"Stena Line\",\"pos\":{\"lat\":57.7089,\"lng\":11.9746,\"alt\":0}},\"strCategoryName\":\"Harbours\"}"));

			client.Get(PLUGINS + "PointsOfInterest/Controls/POIList.aspx");
			Assert.Contains("\"pos\":{\"lng\":11.9746,\"lat\":57.7089,\"alt\":0},\"pointOfInterest\":\"Ferry terminal\"",
				PluginApplication.Call(client, "PointsOfInterest", "QueryLocations", "{\"appId\":" + iAppID + ",\"strQuery\":\"Ferry\"}"));
		}

		/// <summary>
		/// 091: a registered device reports over HTTP (SaNav.aspx); on the terminal page its session is listed by the
		/// terminal service (Terminal.ashx) with the device's IMEI.
		/// </summary>
		[Fact]
		public void DevicesTerminalSessionIsListed()
		{
			const string IMEI = "352024020765432";
			Device device = new Device();
			device.IMEI = IMEI;
			device.DeviceName = "Terminal";
			device.DeviceOwner = SiteUser.User;
			device.Update();
			string strRmc = "GPRMC,101500.000,A,5920.0000,N,01805.0000,E,3.0,90.0,131226,,,A";
			byte bSum = 0;
			foreach (char c in strRmc)
			{
				bSum ^= (byte)c;
			}
			SiteClient client = PluginApplication.LogIn(m_site);
			Assert.StartsWith("OK", client.Get("SaNav.aspx?imei=" + IMEI + "&rmc=" + Uri.EscapeDataString("$" + strRmc + "*" + bSum.ToString("X2") + ",AUTO")));

			int iAppID = PluginApplication.ID(m_site);
			client.Get(PLUGINS + "TerminalWindow/Web/TerminalContent.aspx");
			Assert.Contains("Terminal1_btnClose", client.Html);
			string strSessions = PluginApplication.Call(client, "Terminal", "GetSessionList", "{\"appId\":" + iAppID + ",\"dtLastUsed\":\"" +
				DateTime.UtcNow.AddHours(-1).ToString("s") + "Z\",\"bIncludeAuthenticated\":true}");
			Assert.Contains("\"IMEI\":\"" + IMEI + "\"", strSessions);
		}

		/// <summary>
		/// 091: after the wizard's Install Plugins step (the TerminalWindow deploy package registering the page plug-ins)
		/// SiteAdmin shows the terminal tools' Tools tab, and each of its contents opens without an error.
		/// </summary>
		[Fact]
		public void ToolsTabContentsOpenWithoutAnError()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			foreach (string strContent in new[] { "Terminal", "Queue Viewer", "Queue Errors", "Activity", "User Actions", "Scheduler", "Profiler" })
			{
				SiteAdminUser.Open(client, "Tools", strContent);
				Assert.True(client.Html.Contains("id=\"DataListSubMenu\"") && !Regex.IsMatch(client.Html, "<title>Error|error occurred|Error\\. \\("), strContent + ": " + client.Html);
			}
		}

		/// <summary>
		/// 056: with the "Mobile" deploy package installed by the wizard's Install Plugins step, a mobile browser's login
		/// (098's LoginControl on the portal) goes to the mobile pages (~/m/); SiteAdmin's Settings/Mobile saves the mobile
		/// app repository's URL (IIS/m-chcp/chcp.json, written by the package's install) and reads it back.
		/// </summary>
		[Fact]
		public void MobileLoginGoesToTheMobilePagesAndTheRepositoryIsSaved()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			SiteClient mobile = new SiteClient { UserAgent = "Mozilla/5.0 (Linux; Android 13; Pixel 7) Mobile Safari/537.36" };
			mobile.Get("Index.aspx?appid=" + PluginApplication.ID(m_site));
			Assert.Contains(SiteFixture.BASE_URL + "/m/", mobile.Visited);

			SiteAdminUser.Open(client, "Settings", "Mobile");
			string strRepository = SiteAdminUser.Field(client, "$TextBoxRepository");
			client.PostBack(new Dictionary<string, string> { { strRepository, "http://127.0.0.2/m-chcp/" }, { SiteAdminUser.Field(client, "$ButtonSave"), "Save" } });
			Assert.True(client.Html.Contains("Settings saved successfully!"), client.Html);
			SiteAdminUser.Open(client, "Settings", "Mobile");
			Assert.Equal("http://127.0.0.2/m-chcp/", client.FormValues()[strRepository]);
		}

		private static string Match(string strJson, string strPattern)
		{
			Match m = Regex.Match(strJson, strPattern);
			Assert.True(m.Success, strJson);
			return m.Groups[1].Value;
		}

		/// <summary>A 4x4 red PNG.</summary>
		private static byte[] m_Png()
		{
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(4, 4))
			using (MemoryStream stream = new MemoryStream())
			{
				for (int x = 0; x < 4; x++)
				{
					for (int y = 0; y < 4; y++)
					{
						bitmap.SetPixel(x, y, System.Drawing.Color.Red);
					}
				}
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}
	}
}
