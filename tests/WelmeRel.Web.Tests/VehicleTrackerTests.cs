using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.VehicleTracker;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The VehicleTracker application (096 pages, 098 controls, 066 presenters, 099 services, 097 mobile pages) as
	/// its administrator uses it in a browser: forms are posted back with every field the browser would send.
	/// </summary>
	[Collection("Site")]
	public class VehicleTrackerTests
	{
		private const string IMEI = "356000000000011";

		private readonly SiteFixture m_site;

		public VehicleTrackerTests(SiteFixture site)
		{
			m_site = site;
			// Made before this process calls System.Web (Mono's web configuration then hides the test's App.config).
			Assert.True(SiteUser.User.ID > 0);
		}

		/// <summary>The login page shows the login control's message for a wrong password, then opens the main page.</summary>
		[Fact]
		public void LoginShowsTheWrongPasswordMessageThenOpensTheMainPage()
		{
			SiteClient client = new SiteClient();
			client.Get("VehicleTracker/Index.aspx?appid=" + SiteUser.Application.ID);
			Submit(client, new Dictionary<string, string> { { "TextBoxUsername", SiteUser.USERNAME }, { "TextBoxPassword", "wrong" } }, "btnLogin");
			Assert.EndsWith("/Index.aspx?appid=" + SiteUser.Application.ID, client.Url);
			Assert.False(string.IsNullOrEmpty(client.Text("LoginControl_LabelError")));

			Login(client);
			Assert.Contains("/VehicleTracker/VehicleTracker.aspx", client.Url);
			Assert.Equal(SiteUser.USERNAME, client.Text("LabelLogedinUser"));
		}

		/// <summary>
		/// Admin.aspx's add-user wizard shows its message for an empty username, and at its end the licence, which
		/// allows the administrator alone, refuses a second device user (role _Unit) with the page's own error.
		/// </summary>
		[Fact]
		public void AddUserWizardShowsTheUsernameMessageAndTheLicenceRefusesASecondDeviceUser()
		{
			SiteClient client = Login(new SiteClient());
			client.Get("VehicleTracker/Admin.aspx?viewId=1");
			Dictionary<string, string> dStep1 = new Dictionary<string, string> { { "TextBoxWizUsername", "" }, { "TextBoxWizName", "Unit" }, { "TextBoxWizPassword", "Unit2Track" } };
			Submit(client, dStep1, "StartNextButton");
			Assert.Matches("id=\"[^\"]*RegularExpressionWizUsername\" style=\"color:Red;\">[^<]+<", client.Html);

			AddUser(client, "unit1", "_Unit");
			Assert.Contains("Maximum number of licenses reached", client.Text("ctl00_ContentPlaceHolderMain_LabelWizAddUserError"));
			Assert.Equal(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = ?", "unit1")));
		}

		/// <summary>
		/// A user without device login (role _Driver) added through Admin.aspx's wizard is stored, and the page answers
		/// with the users list that shows him, the wizard closed, his e-mail address not taken for another user's.
		/// </summary>
		[Fact]
		public void UserAddedThroughTheWizardIsStoredAndListed()
		{
			SiteClient client = Login(new SiteClient());
			client.Get("VehicleTracker/Admin.aspx?viewId=1");
			AddUser(client, "wizdriver", "_Driver");
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = ?", "wizdriver")));
			Assert.Matches("id=\"ctl00_ContentPlaceHolderMain_GridViewManageUsers\".*>wizdriver<", client.Html.Replace("\n", " "));
			Assert.DoesNotContain("TextBoxWizUsername", client.Html);
			Assert.DoesNotMatch(">wizdriver<((?!</tr>).)*Another user has this e-mail address", client.Html.Replace("\n", " "));
		}

		/// <summary>Goes through Admin.aspx's add-user wizard with the user's details, his one role, and Finish.</summary>
		private static void AddUser(SiteClient client, string strUsername, string strRole)
		{
			Submit(client, new Dictionary<string, string> { { "TextBoxWizUsername", strUsername }, { "TextBoxWizName", "Unit" }, { "TextBoxWizPassword", "Unit2Track" },
				{ "TextBoxWizEmail", strUsername + "@example.test" } }, "StartNextButton");
			Match role = Regex.Match(client.Html, "name=\"([^\"]*CheckBoxListRoleTags\\$\\d+)\" value=\"(\\d+)\" /><label[^>]*>" + strRole + "<");
			Dictionary<string, string> dForm = BrowserFields(client.Html);
			foreach (string strName in dForm.Keys.Where(k => k.Contains("CheckBoxListRoleTags")).ToList())
			{
				dForm[strName] = null;
			}
			dForm[role.Groups[1].Value] = role.Groups[2].Value;
			dForm[Field(client.Html, "StepNextButton")] = "Next";
			client.PostBack(dForm);
			Submit(client, null, "StepNextButton");
			Submit(client, null, "FinishButton");
		}

		/// <summary>
		/// EventRuleForm.aspx (EventRuleWindowControl with 066's presenter) shows its message for an empty rule name, then
		/// saves a rule with an analog speed expression and an e-mail notifier through its steps.
		/// </summary>
		[Fact]
		public void EventRuleWithAnExpressionAndAnEmailNotifierIsSavedThroughItsWindow()
		{
			SiteClient client = Login(new SiteClient());
			client.Get("VehicleTracker/Admin/Controls/EventRuleForm.aspx?appid=" + SiteUser.Application.ID);
			Submit(client, new Dictionary<string, string> { { "TextBoxRuleName", "" } }, "ButtonStep1Next");
			Assert.Contains("The rule needs a name of at most 64 characters.", client.Html);

			Submit(client, new Dictionary<string, string> { { "TextBoxRuleName", "Speeding" } }, "ButtonStep1Next");
			Submit(client, null, "ButtonStep2Next");
			Submit(client, null, "Button2");
			Submit(client, new Dictionary<string, string> { { "DropDownListExpressionTypes", Option(client.Html, "DropDownListExpressionTypes", "Analog") } }, null, "DropDownListExpressionTypes");
			Submit(client, new Dictionary<string, string> { { "DropDownListMessageFields", Option(client.Html, "DropDownListMessageFields", "Speed") },
				{ "DropDownListRelOp", "GREATER" }, { "TextBoxCompareValue", "50" } }, "ButtonStep3Next");
			Submit(client, new Dictionary<string, string> { { "DropDownListNotifierTypes", Option(client.Html, "DropDownListNotifierTypes", "^(?!.*self).*email") } }, null, "DropDownListNotifierTypes");
			Submit(client, new Dictionary<string, string> { { "TextBoxSubject", "Speeding [USER_NAME]" } }, "ButtonStep4Next");
			Submit(client, null, "ButtonStep6Next");
			Submit(client, null, "ButtonSave");
			Submit(client, null, "ButtonSaveIgnoreWarnings");

			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM gate_event_expression_evaluator r " +
				"JOIN gate_event_expression x ON x.gate_event_expression_evaluator_id = r.gate_event_expression_evaluator_id AND x.relational_operator = 'GREATER' AND x.value_double = 50 " +
				"JOIN gate_event_expression_evaluator_notifier rn ON rn.gate_event_expression_evaluator_id = r.gate_event_expression_evaluator_id " +
				"JOIN notifier n ON n.notifier_id = rn.notifier_id AND n.bo_type LIKE '%.EmailNotifier' WHERE r.name = ? AND r.application_id = ?", "Speeding", SiteUser.Application.ID)));
			// The message box left as shown, Mono's indentation posted back with it, is the default message: stored as none.
			Assert.Equal("", SiteFixture.Scalar("SELECT t.template_text FROM message_template t JOIN gate_event_expression_evaluator_notifier rn ON rn.notifier_id = t.notifier_id " +
				"JOIN gate_event_expression_evaluator r ON r.gate_event_expression_evaluator_id = rn.gate_event_expression_evaluator_id WHERE r.name = ? AND r.application_id = ?", "Speeding", SiteUser.Application.ID));
		}

		/// <summary>
		/// Two rules (a script expression: speed above 50 m/s) limited to a role each in EventRuleForm.aspx, the role ticked
		/// in the Users step and the rule saved from the last step: the rule of the role that the user is in fires on his
		/// position sent over TCP 30175, the other does not. Their application, made as SiteAdmin makes one, has the
		/// features _UseRoleBasedEventRule and _EditScriptExpression, as SiteAdmin's application privileges give them (the
		/// master role's veto in the access check keeps a role-limited rule from firing in an application without the first).
		/// The first unticked in SiteAdmin then keeps the rule from firing, the gateway not restarted.
		/// </summary>
		[Fact]
		public void RuleLimitedToARoleFiresForThatRolesUserOnly()
		{
			VehicleTrackerApplication app = new VehicleTrackerApplication { Name = "Role rules", Description = "Rules by role" };
			using (AutoTransaction trans = new AutoTransaction())
			{
				app.AddAdministrator(SiteUser.User);
				app.Update();
				trans.Commit();
			}
			FeatureCollection features = new FeatureCollection();
			features.Add(new PrivilegeManager().GetPrivilege("_UseRoleBasedEventRule"), true);
			features.Add(new PrivilegeManager().GetPrivilege("_EditScriptExpression"), true);
			new RoleManager(app.ID, app.BOType).Save(features);
			foreach (string strRole in new[] { "Day shift", "Night shift" })
			{
				RoleTagWriter role = new RoleTagWriter { Name = strRole, ApplicationID = app.ID };
				if (strRole == "Day shift")
				{
					role.UserIDs.Add(SiteUser.User.ID);
				}
				role.Update();
			}
			SiteClient client = new SiteClient();
			client.Get("VehicleTracker/Index.aspx?appid=" + app.ID);
			Submit(client, new Dictionary<string, string> { { "TextBoxUsername", SiteUser.USERNAME }, { "TextBoxPassword", SiteUser.PASSWORD } }, "btnLogin");
			int iDayRule = SaveRuleForRole(client, app.ID, "Day shift");
			int iNightRule = SaveRuleForRole(client, app.ID, "Night shift");

			SendPositionsUntil(() => Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ?", iDayRule)) > 0, 60);
			Assert.NotEqual(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ?", iDayRule)));
			Assert.Equal(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ?", iNightRule)));

			// _UseRoleBasedEventRule unticked in SiteAdmin reaches the running gateway, whose session cache the save clears;
			// the device, disconnected to load its rules again (a reconnect takes the pooled connection with the rules it
			// has), slows down and speeds up, and the rule starts no second event (written with the position waited for).
			SiteClient admin = SiteAdminUser.LogIn(m_site);
			int iLogLength = m_site.ServiceLog.Length;
			SiteAdminTests.SaveApplication(admin, "Role rules", "Rules by role", "_UseRoleBasedEventRule");
			for (int i = 0; i < 40 && !m_site.ServiceLog.Substring(iLogLength).Contains("Clear ICache = Privitix.Directory.AuthenticationManager"); i++)
			{
				Thread.Sleep(500);
			}
			Assert.Contains("Clear ICache = Privitix.Directory.AuthenticationManager", m_site.ServiceLog.Substring(iLogLength));
			WelmeRelClientCmd system = new WelmeRelClientCmd("127.0.0.1", 30175);
			system.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			system.CmdToServer(new DisconnectDeviceCmdBuilder(app.ID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));
			system.Disconnect();
			SendPositionsUntil(() => Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM device WHERE ground_speed > 65")) > 0, 10, 70);
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM event WHERE expression_evaluator_id = ?", iDayRule)));
		}

		/// <summary>
		/// The user's device logs in over TCP 30175 and sends a position at each speed given (m/s, a second apart, the last
		/// now) until the condition holds. Each rule saved disconnects the application's devices from a thread of its own
		/// (EventRuleWindowPresenter.DisconnectDevices), which may reach the server after this login: the device then logs
		/// in again and resends its positions, as a tracker does.
		/// </summary>
		private static void SendPositionsUntil(Func<bool> done, params double[] arrSpeeds)
		{
			TcpClient tcp = null;
			try
			{
				for (int i = 0; i < 120 && !done(); i++)
				{
					if (tcp == null || (tcp.Client.Poll(0, SelectMode.SelectRead) && tcp.Client.Available == 0))
					{
						if (tcp != null) tcp.Close();
						tcp = new TcpClient("127.0.0.1", 30175);
						NetworkStream stream = tcp.GetStream();
						stream.ReadTimeout = 20000;
						try
						{
							Send(stream, new FRLIN(null, SiteUser.USERNAME, SiteUser.PASSWORD));
							string strSession = new System.IO.StreamReader(stream).ReadLine();
							if (strSession != null)
							{
								Assert.StartsWith("$FRSES", strSession);
								for (int j = 0; j < arrSpeeds.Length; j++)
								{
									Send(stream, new FRPOS(new Position(11.95, 57.68, 20), new Velocity(arrSpeeds[j], 0), DateTime.UtcNow.AddSeconds(j + 1 - arrSpeeds.Length), SiteUser.USERNAME));
								}
							}
						}
						catch (System.IO.IOException)
						{
							// closed by the disconnect: the next round logs in again
						}
					}
					Thread.Sleep(500);
				}
			}
			finally
			{
				if (tcp != null) tcp.Close();
			}
		}

		/// <summary>
		/// The administrator gives his user a device with an IMEI in the user window (its form posts to Services/User.ashx)
		/// and makes a view in Admin.aspx; the device logs in by IMEI on TCP 30175 and sends a position, which the
		/// main page's view (Services/Directory.ashx, as its script asks) shows as the user's latest.
		/// </summary>
		[Fact]
		public void PositionOfAnImeiDeviceSentOver30175ShowsInTheNewView()
		{
			SiteClient client = Login(new SiteClient());
			int iAppID = SiteUser.Application.ID;
			client.Get("VehicleTracker/Admin/Controls/UserForm.aspx?appid=" + iAppID);
			JavaScriptSerializer json = new JavaScriptSerializer();
			IEnumerable<object> definitions = (IEnumerable<object>)Rpc(client, "User", "GetDeviceDefinitions", new { appId = iAppID });
			object oDefinitionID = definitions.Cast<Dictionary<string, object>>().First(d => (string)d["ProtocolID"] == "WelmeRel")["id"];
			Dictionary<string, object> user = (Dictionary<string, object>)Rpc(client, "User", "LoadUser", new { appId = iAppID, id = SiteUser.User.ID });
			Dictionary<string, object> device = new[] { "Device1", "Device2", "Device3" }.Select(s => (Dictionary<string, object>)user[s]).First(d => Convert.ToInt32(d["deviceID"]) == 0);
			device["deviceDefinitionID"] = oDefinitionID;
			device["deviceName"] = "Van";
			device["deviceIMEI"] = IMEI;
			Rpc(client, "User", "SaveUser", new { appId = iAppID, user = user });

			client.Get("VehicleTracker/Admin.aspx?viewId=6");
			Submit(client, null, "ButtonAddNew");
			Submit(client, new Dictionary<string, string> { { "TextBoxViewName", "Fleet" } }, "ViewManagerControl$ButtonSave");
			int iViewID = Convert.ToInt32(SiteFixture.Scalar("SELECT gate_view_id FROM gate_view WHERE view_name = ? AND application_id = ?", "Fleet", iAppID));

			using (TcpClient tcp = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = tcp.GetStream();
				stream.ReadTimeout = 20000;
				Send(stream, new FRLIN("imei", IMEI, null));
				Assert.StartsWith("$FRSES", new System.IO.StreamReader(stream).ReadLine());
				Send(stream, new FRPOS(new Position(11.92, 57.65, 25), new Velocity(10, 90), DateTime.UtcNow, SiteUser.USERNAME));
				string strUsers = null;
				for (int i = 0; i < 60 && (strUsers == null || !strUsers.Contains("\"lat\":57.65")); i++)
				{
					Thread.Sleep(500);
					client.Get("VehicleTracker/VehicleTracker.aspx?appid=" + iAppID);
					strUsers = json.Serialize(Rpc(client, "Directory", "GetUsersInGroup", new { appId = iAppID, groupName = "Vehicles", viewId = iViewID }, "users"));
				}
				Assert.Contains("\"lat\":57.65", strUsers);
				Assert.Contains("\"imei\":\"" + IMEI + "\"", strUsers);
			}
		}

		/// <summary>
		/// The mobile pages (097 over 095's presenters): a wrong password shows the login view's message and is not written
		/// back into the page, the right one opens the summary with the application's views; 056's plugins.asmx answers
		/// with the plug-in loader script.
		/// </summary>
		[Fact]
		public void MobileLoginOpensTheSummaryOfViews()
		{
			SiteClient client = new SiteClient();
			client.Get("vt/index.aspx");
			Submit(client, new Dictionary<string, string> { { "TextBoxUsername", SiteUser.USERNAME }, { "TextBoxPassword", "wrong" } }, "ButtonLogin");
			Assert.False(string.IsNullOrEmpty(client.Text("LabelError")));
			Assert.DoesNotContain("value=\"wrong\"", client.Html);
			Submit(client, new Dictionary<string, string> { { "TextBoxUsername", SiteUser.USERNAME }, { "TextBoxPassword", SiteUser.PASSWORD } }, "ButtonLogin");
			if (client.Html.Contains("RadioButtonListApplicationa"))
			{
				// A user of several VehicleTracker applications picks one first.
				Submit(client, new Dictionary<string, string> { { "RadioButtonListApplicationa", SiteUser.Application.ID.ToString() } }, "ButtonSelectApplication");
			}
			Assert.Contains("/vt/summary.aspx", client.Url);
			Assert.Contains("users.aspx?", client.Html);
			Assert.StartsWith("/**", client.Get("m/app/plugins/plugins.asmx").Trim());
		}

		/// <summary>A rule named after the role, a script expression (speed above 50 m/s), limited to the role in its Users step
		/// and saved from its last step; its ID.</summary>
		private static int SaveRuleForRole(SiteClient client, int iAppID, string strRole)
		{
			client.Get("VehicleTracker/Admin/Controls/EventRuleForm.aspx?appid=" + iAppID);
			Submit(client, new Dictionary<string, string> { { "TextBoxRuleName", strRole } }, "ButtonStep1Next");
			Match role = Regex.Match(client.Html, "name=\"([^\"]*CheckBoxRole)\" value=\"(\\d+)\" /><label[^>]*>" + strRole + "<");
			Assert.True(role.Success, client.Html);
			Submit(client, new Dictionary<string, string> { { "$UserMatch", "RadioButtonRoles" }, { role.Groups[1].Value, role.Groups[2].Value } }, "ButtonStep2Next");
			Submit(client, null, "Button2");
			Submit(client, new Dictionary<string, string> { { "DropDownListExpressionTypes", Option(client.Html, "DropDownListExpressionTypes", "Script") } }, null, "DropDownListExpressionTypes");
			Submit(client, new Dictionary<string, string> { { "TextBoxScript", "return trackPoint.velocity.groundSpeed > 50;" } }, "ButtonStep3Next");
			Submit(client, null, "ButtonStep4Next");
			Submit(client, null, "ButtonStep6Next");
			Submit(client, null, "ButtonSave");
			return Convert.ToInt32(SiteFixture.Scalar("SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE name = ? AND application_id = ?", strRole, iAppID));
		}

		internal static SiteClient Login(SiteClient client)
		{
			client.Get("VehicleTracker/Index.aspx?appid=" + SiteUser.Application.ID);
			Submit(client, new Dictionary<string, string> { { "TextBoxUsername", SiteUser.USERNAME }, { "TextBoxPassword", SiteUser.PASSWORD } }, "btnLogin");
			return client;
		}

		/// <summary>Posts the page back as a browser does: all its fields, the given ones (by name suffix) changed, and the
		/// button pressed or the auto-postback control that changed.</summary>
		internal static void Submit(SiteClient client, Dictionary<string, string> dValues, string strButton, string strEventTarget = null)
		{
			Dictionary<string, string> dForm = BrowserFields(client.Html);
			foreach (KeyValuePair<string, string> value in dValues ?? new Dictionary<string, string>())
			{
				dForm[Field(client.Html, value.Key)] = value.Value;
			}
			if (strButton != null)
			{
				dForm[Field(client.Html, strButton)] = "x";
			}
			if (strEventTarget != null)
			{
				dForm["__EVENTTARGET"] = Field(client.Html, strEventTarget);
			}
			client.PostBack(dForm);
		}

		internal static Dictionary<string, string> BrowserFields(string strHtml)
		{
			Dictionary<string, string> dForm = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(strHtml, "<input\\b([^>]*)>"))
			{
				string strType = Attribute(input.Value, "type") ?? "text";
				string strName = Attribute(input.Value, "name");
				bool bChecked = input.Value.Contains("checked=");
				if (strName != null && !input.Value.Contains("disabled=") && (strType == "text" || strType == "password" || strType == "hidden" || bChecked))
				{
					dForm[strName] = Attribute(input.Value, "value") ?? (bChecked ? "on" : "");
				}
			}
			foreach (Match select in Regex.Matches(strHtml, "<select\\b[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option\\b[^>]*>");
				Match selected = options.Cast<Match>().FirstOrDefault(o => o.Value.Contains("selected=")) ?? options.Cast<Match>().FirstOrDefault();
				if (selected != null)
				{
					dForm[select.Groups[1].Value] = Attribute(selected.Value, "value");
				}
			}
			foreach (Match textArea in Regex.Matches(strHtml, "<textarea\\b[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
			{
				dForm[textArea.Groups[1].Value] = HttpUtility.HtmlDecode(textArea.Groups[2].Value).TrimStart('\r', '\n');
			}
			return dForm;
		}

		private static string Attribute(string strTag, string strName)
		{
			Match m = Regex.Match(strTag, "\\b" + strName + "=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		/// <summary>The full name of the form field whose name ends with the given one.</summary>
		internal static string Field(string strHtml, string strSuffix)
		{
			return Regex.Matches(strHtml, "name=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).First(n => n.EndsWith(strSuffix));
		}

		/// <summary>The value of the drop-down's option whose text matches the pattern (case-insensitive).</summary>
		internal static string Option(string strHtml, string strSelect, string strTextPattern)
		{
			Match select = Regex.Match(strHtml, "name=\"" + Regex.Escape(Field(strHtml, strSelect)) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
			return Regex.Matches(select.Groups[1].Value, "<option\\b[^>]*value=\"([^\"]*)\"[^>]*>([^<]*)<").Cast<Match>()
				.First(o => Regex.IsMatch(o.Groups[2].Value, strTextPattern, RegexOptions.IgnoreCase)).Groups[1].Value;
		}

		/// <summary>Calls a JSON-RPC service of the site; its result, or the member strResult of it (null: the whole result).</summary>
		internal static object Rpc(SiteClient client, string strService, string strMethod, object oParams, string strResult = "result")
		{
			JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
			string strReply = client.Post("Services/" + strService + ".ashx", "application/json", json.Serialize(new { id = 1, method = strMethod, @params = oParams }));
			Dictionary<string, object> reply = (Dictionary<string, object>)json.DeserializeObject(strReply);
			Assert.True(reply.ContainsKey("result"), strReply);
			return strResult == null ? reply["result"] : ((Dictionary<string, object>)reply["result"])[strResult];
		}

		internal static void Send(NetworkStream stream, NmeaBase sentence)
		{
			byte[] arrData = sentence.ToByteArray();
			stream.Write(arrData, 0, arrData.Length);
		}
	}
}
