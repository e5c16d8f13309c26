using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Privitix.Restarter.Client;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The SiteAdmin administrator, made once by SiteAdmin's first-run wizard (~/SiteAdmin/Index.aspx) as a new user
	/// goes through it; the pages it passed are kept for the wizard's test. The wizard's start step asks the restarter
	/// (TCP 11300, 020's Restarter client) whether the service runs: first with none listening, then with a listener
	/// that answers from the fixture's service as the restarter would (OK while the service's lock file exists),
	/// since the SysMonitor service (026's restarter host) does not run during the wizard (Service Management's test
	/// starts it).
	/// </summary>
	internal static class SiteAdminUser
	{
		public const string USERNAME = "siteadmin";
		public const string PASSWORD = "Admin2Site";

		private static readonly object m_oSync = new object();

		/// <summary>The wizard's pages by step: "Welcome", "NoRestarter", "CreateAdmin", "EmptyAdmin", "Login", "Plugins", "SiteAdmin".</summary>
		public static Dictionary<string, string> WizardPages { get; private set; }

		public static void RunWizard(SiteFixture site)
		{
			lock (m_oSync)
			{
				if (WizardPages != null)
				{
					return;
				}
				Dictionary<string, string> dPages = new Dictionary<string, string>();
				SiteClient client = new SiteClient();
				dPages["Welcome"] = client.Get("SiteAdmin/Index.aspx");
				client.PostBack(new Dictionary<string, string> { { "WelcomeNext", "Next" } });
				dPages["NoRestarter"] = client.PostBack(new Dictionary<string, string> { { "ButtonStartServiceNext", "Next" } });

				TcpListener restarter = new TcpListener(IPAddress.Loopback, 11300);
				restarter.Start();
				Thread thread = new Thread(() => m_AnswerRestarter(restarter, site)) { IsBackground = true };
				thread.Start();
				try
				{
					dPages["CreateAdmin"] = client.PostBack(new Dictionary<string, string> { { "ButtonStartServiceNext", "Next" } });
				}
				finally
				{
					restarter.Stop();
				}
				dPages["EmptyAdmin"] = client.PostBack(new Dictionary<string, string> { { "ButtonCreateAdminNext", "Next" } });
				dPages["Login"] = client.PostBack(new Dictionary<string, string>
				{
					{ "CreateAdministrator$TextBoxAdminCreateUsername", USERNAME },
					{ "CreateAdministrator$TextBoxPassword1", PASSWORD },
					{ "CreateAdministrator$TextBoxPassword2", PASSWORD },
					{ "CreateAdministrator$TextBoxAdminCreateName", "Site" },
					{ "CreateAdministrator$TextBoxAdminCreateSurname", "Admin" },
					{ "ButtonCreateAdminNext", "Next" },
				});
				dPages["Plugins"] = client.PostBack(new Dictionary<string, string>
				{
					{ "LoginControlSetupWizard$TextBoxUsername", USERNAME },
					{ "LoginControlSetupWizard$TextBoxPassword", PASSWORD },
					{ "LoginControlSetupWizard$btnLogin", "Login" },
				});
				m_InstallPlugins(client);
				dPages["SiteAdmin"] = client.PostBack(new Dictionary<string, string> { { "ButtonInstallDeployPackagesNext", "Next" } }) + client.Url;
				WizardPages = dPages;
			}
		}

		/// <summary>A browser logged in to SiteAdmin through Index.aspx, on SiteAdmin.aspx.</summary>
		public static SiteClient LogIn(SiteFixture site)
		{
			RunWizard(site);
			SiteClient client = new SiteClient();
			client.Get("SiteAdmin/Index.aspx");
			client.PostBack(new Dictionary<string, string>
			{
				{ "LoginControlCurrentVersionInstalled$TextBoxUsername", USERNAME },
				{ "LoginControlCurrentVersionInstalled$TextBoxPassword", PASSWORD },
				{ "LoginControlCurrentVersionInstalled$btnLogin", "Login" },
			});
			Assert.EndsWith("/SiteAdmin/SiteAdmin.aspx", client.Url);
			return client;
		}

		/// <summary>SiteAdmin.aspx on the content of the given tab, both named as their links show them.</summary>
		public static string Open(SiteClient client, string strTab, string strContent)
		{
			int iTab = m_Index(client.Get("SiteAdmin/SiteAdmin.aspx"), "DataListTabs", strTab);
			int iContent = m_Index(client.Get("SiteAdmin/SiteAdmin.aspx?page=" + iTab + ":0"), "DataListSubMenu", strContent);
			return client.Get("SiteAdmin/SiteAdmin.aspx?page=" + iTab + ":" + iContent);
		}

		private static int m_Index(string strHtml, string strList, string strTitle)
		{
			List<string> lstTitles = new List<string>();
			foreach (Match m in Regex.Matches(strHtml, "<a id=\"" + strList + "_[^\"]*\"[^>]*>([^<]*)</a>"))
			{
				lstTitles.Add(WebUtility.HtmlDecode(m.Groups[1].Value));
			}
			Assert.True(lstTitles.Contains(strTitle), strTitle + " is not among " + string.Join(", ", lstTitles));
			return lstTitles.IndexOf(strTitle);
		}

		/// <summary>The full name of the form field whose name ends with the given part, e.g. "$TextBoxSearch".</summary>
		public static string Field(SiteClient client, string strNameEnd)
		{
			Match m = Regex.Match(client.Html, "name=\"([^\"]*" + Regex.Escape(strNameEnd) + ")\"");
			Assert.True(m.Success, strNameEnd + " is not on " + client.Url);
			return m.Groups[1].Value;
		}

		/// <summary>Follows the postback link (LinkButton, GridView command) whose element ID holds the given part, or whose text is it, with the given fields.</summary>
		public static string Click(SiteClient client, string strIdEndOrText, IDictionary<string, string> dFields = null)
		{
			const string POSTBACK = "href=\"javascript:__doPostBack\\(&#39;([^&]+)&#39;,&#39;([^&]*)&#39;\\)\"";
			Match m = Regex.Match(client.Html, "<a id=\"[^\"]*" + Regex.Escape(strIdEndOrText) + "[^\"]*\"[^>]*" + POSTBACK);
			if (!m.Success)
			{
				m = Regex.Match(client.Html, POSTBACK + "[^>]*>" + Regex.Escape(strIdEndOrText) + "<");
			}
			Assert.True(m.Success, strIdEndOrText + " is not on " + client.Url);
			Dictionary<string, string> dPost = new Dictionary<string, string>(dFields ?? new Dictionary<string, string>());
			dPost["__EVENTTARGET"] = WebUtility.HtmlDecode(m.Groups[1].Value);
			dPost["__EVENTARGUMENT"] = WebUtility.HtmlDecode(m.Groups[2].Value);
			return client.PostBack(dPost);
		}

		/// <summary>
		/// The Install Plugins step's work as its script (not in the parts) does it through Deploy.ashx: the deploy
		/// packages under Deploy/DeployPackages (the plug-in parts', laid out by build/layout.sh) registered, then each
		/// installable one installed by the gateway's installer device, one command at a time.
		/// </summary>
		private static void m_InstallPlugins(SiteClient browser)
		{
			SiteClient client = new SiteClient(browser);
			string strApp = "{\"appId\":" + SiteFixture.Scalar("SELECT MIN(application_id) FROM applications WHERE bo_type = ?", "WelmeRel.SiteAdminApplication.SiteAdminApplication");
			Assert.Contains("\"result\":true", PluginApplication.Call(client, "Deploy", "ScanDeployPackagesSetDefaultRepositoryUrl", strApp + "}"));
			m_WaitForInstaller();
			string strPackages = PluginApplication.Call(client, "Deploy", "GetInstallableDeployPackagesInInstallOrder", strApp + "}");
			foreach (Match m in Regex.Matches(strPackages, "\\{\"id\":(\\d+),"))
			{
				PluginApplication.Call(client, "Deploy", "InstallDeployPackage", strApp + ",\"iDeployPackageID\":" + m.Groups[1].Value + "}");
				m_WaitForInstaller();
			}
		}

		/// <summary>Waits until the installer device's commands have run.</summary>
		private static void m_WaitForInstaller()
		{
			const string PENDING = "SELECT COUNT(*) FROM cmd_queue_item q JOIN device d ON d.device_id = q.client_device_id " +
				"WHERE d.device_name = '_DEPLOYPACKAGEINSTALLERDEVICE' AND q.delivery_status IN (1, 5, 6)";
			for (int i = 0; i < 240 && Convert.ToInt64(SiteFixture.Scalar(PENDING)) > 0; i++)
			{
				Thread.Sleep(500);
			}
		}

		private static void m_AnswerRestarter(TcpListener restarter, SiteFixture site)
		{
			try
			{
				while (true)
				{
					using (TcpClient connection = restarter.AcceptTcpClient())
					using (NetworkStream stream = connection.GetStream())
					{
						RestarterCommand command = new RestarterCommand();
						command.ReadXml(new XmlTextReader(stream));
						XmlTextWriter writer = new XmlTextWriter(stream, null);
						new RestarterResponse(site.ServiceRunning ? RestarterStatus.OK : RestarterStatus.FAIL).WriteXml(writer);
						writer.Flush();
					}
				}
			}
			catch (SocketException)
			{
				// the listener was stopped
			}
		}
	}
}
