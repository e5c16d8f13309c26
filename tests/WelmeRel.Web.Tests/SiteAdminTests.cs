using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Email;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// SiteAdmin (083) in the hosted site: the first-run wizard, the shell's tabs from Layout.xml and the contents that
	/// a new administrator uses, each driven as a browser does.
	/// </summary>
	[Collection("Site")]
	public class SiteAdminTests
	{
		private readonly SiteFixture m_site;

		public SiteAdminTests(SiteFixture site)
		{
			m_site = site;
		}

		/// <summary>
		/// The wizard on a fresh database goes from welcome to a logged-in administrator: without a restarter the
		/// start step shows its error and stays; with one it checks the gate application and the packages; the empty
		/// administrator form shows its validators' messages; the new administrator logs in and SiteAdmin.aspx opens.
		/// </summary>
		[Fact]
		public void SetupWizardRunsFromWelcomeToALoggedInAdministrator()
		{
			SiteAdminUser.RunWizard(m_site);
			Dictionary<string, string> dPages = SiteAdminUser.WizardPages;
			Assert.Contains("WelcomeNext", dPages["Welcome"]);
			Assert.Contains("Privitix NMEA Service was not started", dPages["NoRestarter"]);
			Assert.Contains("ButtonStartServiceNext", dPages["NoRestarter"]);
			Assert.Contains("CreateAdministrator$TextBoxAdminCreateUsername", dPages["CreateAdmin"]);
			Assert.Contains("Username is required", dPages["EmptyAdmin"]);
			Assert.Contains("LoginControlSetupWizard$TextBoxUsername", dPages["Login"]);
			Assert.Contains("ButtonInstallDeployPackagesNext", dPages["Plugins"]);
			Assert.EndsWith("/SiteAdmin/SiteAdmin.aspx?page=0:1&q=new", dPages["SiteAdmin"]);
			Assert.Contains("$TextBoxApplicationName", dPages["SiteAdmin"]);
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = ?", SiteAdminUser.USERNAME)));
		}

		/// <summary>
		/// Every tab of Layout.xml and every content under it opens in SiteAdmin.aspx without an error.
		/// </summary>
		[Fact]
		public void EveryTabOpensItsContentWithoutAnError()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			int iTabs = Regex.Matches(client.Html, "id=\"DataListTabs_[^\"]*LinkButtonTab").Count;
			Assert.True(iTabs >= 6, client.Html);
			for (int iTab = 0; iTab < iTabs; iTab++)
			{
				client.Get("SiteAdmin/SiteAdmin.aspx?page=" + iTab + ":0");
				int iContents = Regex.Matches(client.Html, "id=\"DataListSubMenu_[^\"]*LinkButtonSubMenu").Count;
				Assert.True(iContents > 0, "tab " + iTab);
				for (int iContent = 0; iContent < iContents; iContent++)
				{
					int iLogLength = m_site.SiteLog.Length;
					client.Get("SiteAdmin/SiteAdmin.aspx?page=" + iTab + ":" + iContent);
					string strPage = iTab + ":" + iContent + " " + Regex.Match(client.Html, "<title>\\s*([^<]*)").Groups[1].Value;
					Assert.True(client.Html.Contains("id=\"DataListSubMenu\"") && !client.Html.Contains("<title>Error"), strPage);
					string[] arrErrors = m_site.SiteLog.Substring(iLogLength).Split('\n')
						.Where(strLine => strLine.Contains(" ERROR ") && !strLine.Contains("Privitix.Localization.LocaleManager")).ToArray();
					Assert.True(arrErrors.Length == 0, strPage + ": " + string.Join("\n", arrErrors));
				}
			}
		}

		/// <summary>
		/// An application is created with the Create wizard (a new VehicleTracker application whose administrator is
		/// the licensed user), found by its name in Search and Manage, and edited there.
		/// </summary>
		[Fact]
		public void ApplicationIsCreatedThenFoundAndEdited()
		{
			string strName = "Fleet" + DateTime.UtcNow.Ticks % 100000;
			string strAdministrator = SiteUser.User.Username;
			SiteClient client = SiteAdminUser.LogIn(m_site);
			client.Get("SiteAdmin/SiteAdmin.aspx?page=0:1");
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$TextBoxApplicationName"), strName },
				{ SiteAdminUser.Field(client, "$StartNextButton"), "Next" },
			});
			string strExisting = SiteAdminUser.Field(client, "$ApplicationAdministrator$AdminCreate");
			client.PostBack(new Dictionary<string, string>
			{
				{ strExisting, "RadioButtonAdminExisting" },
				{ "__EVENTTARGET", strExisting.Replace("$AdminCreate", "$RadioButtonAdminExisting") },
			});
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$TextBoxAdminSearch"), strAdministrator },
				{ SiteAdminUser.Field(client, "$ButtonAdminSearch"), "Search" },
			});
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$StepNextButton"), "Next" } });
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$FinishButton"), "Finish" } });
			Assert.True(client.Html.Contains("The application was created successfully"), client.Html);

			SaveApplication(client, strName, "Edited in SiteAdmin");
			Assert.Equal("Edited in SiteAdmin", SiteFixture.Scalar("SELECT description FROM applications WHERE name = ?", strName));
		}

		/// <summary>
		/// A script app saved with a role that logs devices in (its run-as user, inactive, joins the role) takes no
		/// licence: the License page shows as many licensed users as before, and an application still saves.
		/// </summary>
		[Fact]
		public void ScriptAppTakesNoLicenceAndApplicationsStillSave()
		{
			int iAppID = PluginApplication.ID(m_site);
			SiteClient client = SiteAdminUser.LogIn(m_site);
			string strLicensed = m_LicensedUsers(client);

			SiteClient user = PluginApplication.LogIn(m_site);
			object oRoleID = SiteFixture.Scalar("SELECT tag_id FROM tag WHERE tag_name = ? AND application_id = ?", "_Administrator", iAppID);
			string strSaved = user.Post("comWelmeRel/rpc/AppScript", "application/json", "{\"id\":1,\"method\":\"SaveScriptApp\",\"params\":{\"appId\":" + iAppID +
				",\"scriptAppId\":0,\"strName\":\"Dispatch\",\"strDescription\":\"\",\"arrRoles\":[" + oRoleID + "]}}");
			Assert.True(Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM script_app WHERE name = ? AND application_id = ?", "Dispatch", iAppID)) == 1, strSaved);
			Assert.Equal(strLicensed, m_LicensedUsers(client));

			SaveApplication(client, "Plug-ins", "Saved after a script app");
			Assert.Equal("Saved after a script app", SiteFixture.Scalar("SELECT description FROM applications WHERE application_id = ?", iAppID));
		}

		/// <summary>
		/// SiteAdmin Users: a new user given a role that logs devices in (a role of the SiteAdmin application given that
		/// privilege) would be the second user needing a licence after SiteUser, whom the licence allowed: the editor
		/// shows the licence's message and stores nothing.
		/// </summary>
		[Fact]
		public void SecondDeviceUserIsRefusedByTheLicenceInTheUserEditor()
		{
			Assert.True(SiteUser.User.ID > 0);
			RoleTagWriter role = new RoleTagWriter();
			role.Name = "Device users";
			role.Description = "Log devices in";
			role.ApplicationID = Convert.ToInt32(SiteFixture.Scalar("SELECT application_id FROM applications WHERE bo_type = ?", "WelmeRel.SiteAdminApplication.SiteAdminApplication"));
			role.AddPrivilege(new PrivilegeManager().GetPrivilege("_DeviceLogin"));
			role.Update();

			SiteClient client = SiteAdminUser.LogIn(m_site);
			client.Get("SiteAdmin/SiteAdmin.aspx?page=0:3");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewUser"), "New user" } });
			Match device = Regex.Match(client.Html, "name=\"([^\"]*CheckBoxListRoles\\$\\d+)\" value=\"(\\d+)\" /><label[^>]*>Device users<");
			Assert.True(device.Success, client.Html);
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$TextBoxUsername"), "siteunit" },
				{ SiteAdminUser.Field(client, "$TextBoxName"), "Site" },
				{ SiteAdminUser.Field(client, "$TextBoxPassword1"), "Unit2Site" },
				{ SiteAdminUser.Field(client, "$TextBoxPassword2"), "Unit2Site" },
				{ device.Groups[1].Value, device.Groups[2].Value },
				{ SiteAdminUser.Field(client, "$SiteAdminUserEdit$ButtonSave"), "Save" },
			});
			Assert.Contains("Maximum number of licenses reached", client.Html);
			Assert.Equal(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = ?", "siteunit")));
		}

		/// <summary>SiteAdmin Users: a new user saved there, opened and deleted in the user editor, is gone; the service
		/// gets no push of the removed user, and its authentication cache clear.</summary>
		[Fact]
		public void UserIsDeletedInTheUserEditor()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			client.Get("SiteAdmin/SiteAdmin.aspx?page=0:3");
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$ButtonNewUser"), "New user" } });
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$TextBoxUsername"), "sitegone" },
				{ SiteAdminUser.Field(client, "$TextBoxPassword1"), "Gone2Site" },
				{ SiteAdminUser.Field(client, "$TextBoxPassword2"), "Gone2Site" },
				{ SiteAdminUser.Field(client, "$SiteAdminUserEdit$ButtonSave"), "Save" },
			});
			client.Get("SiteAdmin/SiteAdmin.aspx?page=0:3&roleid=" + SiteFixture.Scalar("SELECT user_id FROM users WHERE username = ?", "sitegone"));
			int iLogLength = m_site.ServiceLog.Length;
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$SiteAdminUserEdit$ButtonDelete"), "Delete" } });
			Assert.Equal(0L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM users WHERE username = ?", "sitegone")));
			for (int i = 0; i < 20 && !m_site.ServiceLog.Substring(iLogLength).Contains("Clear ICache = Privitix.Directory.AuthenticationManager"); i++)
			{
				Thread.Sleep(500);
			}
			Assert.Contains("Clear ICache = Privitix.Directory.AuthenticationManager", m_site.ServiceLog.Substring(iLogLength));
			Assert.DoesNotContain("_PushUpdatedUser", m_site.ServiceLog.Substring(iLogLength));
		}

		/// <summary>
		/// An SMTP e-mail route (SmtpPopEmailMessageProvider with 098's EmailSmtpProviderControl) is saved in
		/// Messaging/E-mail, listed, and read back into its form.
		/// </summary>
		[Fact]
		public void SmtpRouteIsSavedAndReadBack()
		{
			SiteClient client = m_OpenSmtpRouteForm();
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$TextBoxProviderName"), "Local SMTP" },
				{ SiteAdminUser.Field(client, "$TextBoxSenderAddress"), "tracker@example.com" },
				{ SiteAdminUser.Field(client, "$TextBoxSMTPHostname"), "localhost" },
				{ SiteAdminUser.Field(client, "$TextBoxSMTPPort"), "25" },
				// An address pattern that the tests' mails (to example.test) do not match: they go through the routes of their own.
				{ SiteAdminUser.Field(client, "$TextBoxEmailAddressPatterns"), "@example.com" },
				{ SiteAdminUser.Field(client, "$EmailRoutesControl$ButtonSave"), "Save" },
			});
			Assert.Contains(">Local SMTP<", client.Html);

			client.PostBack(new Dictionary<string, string> { { Regex.Match(client.Html, ">Local SMTP<.*?name=\"([^\"]*\\$ButtonEdit)\"", RegexOptions.Singleline).Groups[1].Value, "Edit" } });
			Dictionary<string, string> dForm = client.FormValues();
			Assert.Equal("Local SMTP", dForm[SiteAdminUser.Field(client, "$TextBoxProviderName")]);
			Assert.Equal("localhost", dForm[SiteAdminUser.Field(client, "$TextBoxSMTPHostname")]);
			Assert.Equal("25", dForm[SiteAdminUser.Field(client, "$TextBoxSMTPPort")]);
		}

		/// <summary>
		/// An SMTP route saved in Messaging/E-mail as a browser posts the form, its address patterns left untouched (Mono
		/// renders the empty box with the writer's indentation, which the browser posts back), takes every address: the
		/// e-mail notifier of a rule that fires on a live position sent over TCP 30175 reaches the local SMTP server.
		/// </summary>
		[Fact]
		public void SmtpRouteWithUntouchedPatternsRoutesARulesMail()
		{
			string strSpool = Path.Combine(m_site.Root, "rule-mail");
			// The reporting test's port: the routes that these tests leave behind all take every address to example.test,
			// so whichever the gateway tries first reaches the server that runs.
			using (Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + ReportingTests.SMTP_PORT + " -c aiosmtpd.handlers.Mailbox " + strSpool) { UseShellExecute = false }))
			{
				try
				{
					SiteClient client = m_OpenSmtpRouteForm();
					client.PostBack(new Dictionary<string, string>
					{
						{ SiteAdminUser.Field(client, "$TextBoxProviderName"), "Rule SMTP" },
						{ SiteAdminUser.Field(client, "$TextBoxSenderAddress"), "rules@example.test" },
						{ SiteAdminUser.Field(client, "$TextBoxSMTPHostname"), "127.0.0.1" },
						{ SiteAdminUser.Field(client, "$TextBoxSMTPPort"), ReportingTests.SMTP_PORT.ToString() },
						{ SiteAdminUser.Field(client, "$EmailRoutesControl$ButtonSave"), "Save" },
					});
					Assert.Contains(">Rule SMTP<", client.Html);

					// A rule of the application (speed above 40 m/s) that mails its user, as the rule editor saves it; the
					// devices reconnect to load it.
					EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter { Name = "Mailed speeding", ApplicationID = SiteUser.Application.ID };
					rule.Expressions.Add(new AnalogMessageExpression { CompareValue = 40, RelationalOperator = RelationalOperator.GREATER,
						MessageFieldID = Convert.ToInt32(SiteFixture.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Speed", "WelmeRelDevice")) });
					rule.Notifiers.Add(new EmailSelfNotifier { ApplicationID = SiteUser.Application.ID, Mode = Notifier.NotificationMode.Start, Subject = "Mailed speeding", MessageTemplateText = "Too fast" });
					rule.Update();
					WelmeRelClientCmd system = new WelmeRelClientCmd("127.0.0.1", 30175);
					system.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
					system.CmdToServer(new DisconnectDeviceCmdBuilder(rule.ApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));
					system.Disconnect();
					using (TcpClient tcp = new TcpClient("127.0.0.1", 30175))
					{
						NetworkStream stream = tcp.GetStream();
						stream.ReadTimeout = 20000;
						VehicleTrackerTests.Send(stream, new FRLIN(null, SiteUser.USERNAME, SiteUser.PASSWORD));
						Assert.StartsWith("$FRSES", new StreamReader(stream).ReadLine());
						VehicleTrackerTests.Send(stream, new FRPOS(new Position(11.93, 57.69, 20), new Velocity(45, 0), DateTime.UtcNow, SiteUser.USERNAME));
						string strNew = Path.Combine(strSpool, "new");
						for (int i = 0; i < 80 && (!Directory.Exists(strNew) || Directory.GetFiles(strNew).Length == 0); i++)
						{
							Thread.Sleep(250);
						}
						Assert.True(Directory.Exists(strNew) && Directory.GetFiles(strNew).Length > 0);
						Assert.Contains("Too fast", File.ReadAllText(Directory.GetFiles(strNew)[0]));
					}
				}
				finally
				{
					smtp.Kill();
				}
			}
		}

		/// <summary>
		/// The SMTP route form saved empty stays open with its controls' own messages and saves nothing.
		/// </summary>
		[Fact]
		public void EmptySmtpRouteFormShowsItsValidationMessages()
		{
			SiteClient client = m_OpenSmtpRouteForm();
			client.PostBack(new Dictionary<string, string> { { SiteAdminUser.Field(client, "$EmailRoutesControl$ButtonSave"), "Save" } });
			Assert.Contains("You must enter a name", client.Html);
			Assert.Contains("You must specify a hostname", client.Html);
			Assert.Contains("$TextBoxSMTPHostname", client.Html);
		}

		/// <summary>
		/// A stopped listener's port is edited and saved in Service/Listeners (098's MessageListeners through the
		/// gateway's listener commands) and read back from the gateway's list.
		/// </summary>
		[Fact]
		public void ListenerIsSavedAndReadBack()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			client.Get("SiteAdmin/SiteAdmin.aspx?page=3:1");
			SiteAdminUser.Click(client, "EditListener");
			string strPort = SiteAdminUser.Field(client, "$TextBoxServerPort");
			SiteAdminUser.Click(client, "SaveListener", new Dictionary<string, string> { { strPort, "30191" } });

			client.Get("SiteAdmin/SiteAdmin.aspx?page=3:1");
			Assert.Matches(">\\s*30191\\s*<", client.Html);
		}

		/// <summary>
		/// 035: Settings/Cleanup saved with the task on schedules the daily task "Cleanup" (the gateway's scheduler told
		/// so) and shows it on, at its time; a period chosen for an application in Settings/Application Cleanup is read
		/// back there.
		/// </summary>
		[Fact]
		public void CleanupIsScheduledAndAnApplicationsPeriodIsReadBack()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			SiteAdminUser.Open(client, "Settings", "Cleanup");
			string strHour = SiteAdminUser.Field(client, "$DropDownListTriggerHour");
			string strMinute = SiteAdminUser.Field(client, "$DropDownListTriggerMinute");
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$CheckBoxEnabled"), "on" },
				{ strHour, "03" },
				{ strMinute, "30" },
				{ SiteAdminUser.Field(client, "$ButtonSave"), "Save" },
			});
			Assert.True(client.Html.Contains("Settings saved successfully!"), client.Html);
			Assert.Equal(1L, Convert.ToInt64(SiteFixture.Scalar("SELECT COUNT(*) FROM scheduler_task WHERE task_name = 'Cleanup'")));
			SiteAdminUser.Open(client, "Settings", "Cleanup");
			Dictionary<string, string> dForm = client.FormValues();
			Assert.True(dForm.ContainsKey(SiteAdminUser.Field(client, "$CheckBoxEnabled")), client.Html);
			Assert.Equal("03:30", dForm[strHour] + ":" + dForm[strMinute]);

			string strApplication = PluginApplication.ID(m_site).ToString();
			m_OpenApplicationCleanup(client, strApplication);
			string strPeriod = SiteAdminUser.Field(client, "$DropDownListPeriod");
			string strFirst = Regex.Match(client.Html, "name=\"" + Regex.Escape(strPeriod) + "\"[^>]*>\\s*<option[^>]*value=\"([^\"]*)\"").Groups[1].Value;
			Assert.NotEqual(strFirst, client.FormValues()[strPeriod]);
			client.PostBack(new Dictionary<string, string> { { strPeriod, strFirst }, { SiteAdminUser.Field(client, "$ButtonSave"), "Save" } });
			Assert.True(client.Html.Contains("Settings saved successfully!"), client.Html);
			m_OpenApplicationCleanup(client, strApplication);
			Assert.Equal(strFirst, client.FormValues()[strPeriod]);
		}

		/// <summary>Settings/Application Cleanup with the application chosen (its periods shown).</summary>
		private static void m_OpenApplicationCleanup(SiteClient client, string strApplication)
		{
			SiteAdminUser.Open(client, "Settings", "Application Cleanup");
			string strList = SiteAdminUser.Field(client, "$DropDownListApplication");
			client.PostBack(new Dictionary<string, string> { { strList, strApplication }, { "__EVENTTARGET", strList } });
		}

		/// <summary>
		/// Service Management stops the gateway service and starts it again through the SysMonitor service (026's
		/// restarter, started as the README starts it, with the gateway registered in the Windows host stand-in's
		/// registry): the page shows it running, stopped, then running, and the service goes through a new start.
		/// </summary>
		[Fact]
		public void ServiceIsStoppedAndStartedThroughTheSysMonitor()
		{
			SiteClient client = SiteAdminUser.LogIn(m_site);
			string strWinHost = Path.Combine(m_site.Root, "winhost");
			string strLock = Path.Combine(m_site.Root, "sysmon.lock");
			SiteFixture.Run("bash", "stubs/WindowsHost/prepare.sh \"" + strWinHost + "\" 127.0.0.1 3306 WelmeRelServer welmerel welmerel \"" +
				m_site.Root + "\"", m_site.RepositoryRoot, 30);
			SiteFixture.Run("env", "MONO_REGISTRY_PATH=" + strWinHost + "/registry mono-service -l:" + strLock + " -d:. Privitix.SysMonitor.Service.exe",
				Path.Combine(m_site.RepositoryRoot, "Privitix.SysMonitor.Service", "bin", "Debug"), 30);
			try
			{
				for (int i = 0; i < 40 && !client.Get("SiteAdmin/SiteAdmin.aspx?page=3:0").Contains("Running..."); i++)
				{
					Thread.Sleep(500);
				}
				Assert.Contains("Running...", client.Html);
				int iStarts = Regex.Matches(m_site.ServiceLog, "NMEA Service started!").Count;
				string strButton = SiteAdminUser.Field(client, "btnStartStopButton");

				Assert.Contains("Stopped", client.PostBack(new Dictionary<string, string> { { strButton, "Stop" } }));
				Assert.False(m_site.ServiceRunning);
				Assert.Contains("Running...", client.PostBack(new Dictionary<string, string> { { strButton, "Start" } }));
				for (int i = 0; i < 480 && Regex.Matches(m_site.ServiceLog, "NMEA Service started!").Count == iStarts; i++)
				{
					Thread.Sleep(500);
				}
				Assert.Equal(iStarts + 1, Regex.Matches(m_site.ServiceLog, "NMEA Service started!").Count);
			}
			finally
			{
				SiteFixture.Run("kill", File.ReadAllText(strLock).Trim(), m_site.Root, 10);
				for (int i = 0; i < 60 && File.Exists(strLock); i++)
				{
					Thread.Sleep(500);
				}
			}
		}

		/// <summary>Finds the application by its name in Search and Manage and saves it there with the description (and
		/// the application privilege named strUntick unticked).</summary>
		internal static void SaveApplication(SiteClient client, string strName, string strDescription, string strUntick = null)
		{
			client.Get("SiteAdmin/SiteAdmin.aspx?page=0:0");
			client.PostBack(new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$TextBoxSearch"), strName },
				{ SiteAdminUser.Field(client, "$ButtonSearch"), "Search" },
			});
			SiteAdminUser.Click(client, strName);
			Assert.Equal(strName, client.FormValues()[SiteAdminUser.Field(client, "$ApplicationEdit$TextBoxApplicatinName")]);
			Dictionary<string, string> dFields = new Dictionary<string, string>
			{
				{ SiteAdminUser.Field(client, "$ApplicationEdit$TextBoxDescription"), strDescription },
				{ SiteAdminUser.Field(client, "$ApplicationEdit$ButtonSave"), "Save" },
			};
			if (strUntick != null)
			{
				dFields[Regex.Match(client.Html, "name=\"([^\"]*CheckBoxPrivilege)\"[^>]*/><label[^>]*>" + strUntick + "<").Groups[1].Value] = null;
			}
			client.PostBack(dFields);
		}

		/// <summary>The number of users needing a licence, as Settings/License shows it.</summary>
		private static string m_LicensedUsers(SiteClient client)
		{
			Match licensed = Regex.Match(client.Get("SiteAdmin/SiteAdmin.aspx?page=4:4"), "id=\"[^\"]*lblCurrLicenseedUsers\"[^>]*>([^<]*)<");
			Assert.True(licensed.Success, client.Html);
			return licensed.Groups[1].Value;
		}

		private SiteClient m_OpenSmtpRouteForm()
		{
			return OpenSmtpRouteForm(m_site);
		}

		/// <summary>SiteAdmin's Messaging/E-mail tab with the form of a new SMTP route open.</summary>
		internal static SiteClient OpenSmtpRouteForm(SiteFixture site)
		{
			SiteClient client = SiteAdminUser.LogIn(site);
			client.Get("SiteAdmin/SiteAdmin.aspx?page=2:0");
			string strProviders = SiteAdminUser.Field(client, "$EmailRoutesControl$DropDownListProvider");
			Match smtp = Regex.Match(client.Html, "<option value=\"(\\d+)\">SmtpPopEmailMessageProvider<");
			Assert.True(smtp.Success, client.Html);
			client.PostBack(new Dictionary<string, string> { { strProviders, smtp.Groups[1].Value }, { "__EVENTTARGET", strProviders } });
			return client;
		}
	}
}
