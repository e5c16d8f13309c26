using System.IO;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Web.Script.Plugin;
using WelmeRel.VehicleTracker;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The VehicleTracker application of the plug-in pages' tests, SiteUser its administrator (still the one licensed
	/// user), made before anyone logs in to it: then the script plug-ins under the site's Resources/ScriptPlugins are
	/// registered as SiteAdmin's scan (or a deploy package's ScanScriptPlugins step) registers them, which gives the
	/// administrators of the applications the plug-ins' privileges (points of interest, dispatch, area search), and the
	/// administrator grants the icon library's, notes' and web-service scripts' privileges to the roles, as the roles
	/// editor does.
	/// </summary>
	internal static class PluginApplication
	{
		private static readonly object m_oSync = new object();
		private static VehicleTrackerApplication m_application;

		public static int ID(SiteFixture site)
		{
			lock (m_oSync)
			{
				if (m_application == null)
				{
					VehicleTrackerApplication app = new VehicleTrackerApplication();
					app.Name = "Plug-ins";
					app.Description = "Plug-in pages";
					using (AutoTransaction trans = new AutoTransaction())
					{
						app.AddAdministrator(SiteUser.User);
						app.Update();
						trans.Commit();
					}
					new PluginManager().ScanFolder(Path.Combine(site.Root, "IIS", "Resources", "ScriptPlugins"), "~/Resources/ScriptPlugins");
					PrivilegeManager privileges = new PrivilegeManager();
					foreach (string strRole in new[] { "_Master", "_Administrator" })
					{
						RoleTagWriter role = new RoleTagWriter();
						role.LoadByName(strRole, app.ID);
						foreach (string strPrivilege in new[] { "_EditIconCategory", "_UseIconCategory", "_ReadNotes", "_WriteNotes", "_EditWebServiceScript", "_EditScriptApp" })
						{
							role.AddPrivilege(privileges.GetPrivilege(strPrivilege));
						}
						role.Update();
					}
					m_application = app;
				}
				return m_application.ID;
			}
		}

		/// <summary>A browser logged in to the application through the portal's login page.</summary>
		public static SiteClient LogIn(SiteFixture site)
		{
			SiteClient client = new SiteClient();
			client.Get("Index.aspx?appid=" + ID(site));
			client.PostBack(new System.Collections.Generic.Dictionary<string, string>
			{
				{ "LoginControl$TextBoxUsername", SiteUser.USERNAME },
				{ "LoginControl$TextBoxPassword", SiteUser.PASSWORD },
				{ "LoginControl$btnLogin", "Login" },
			});
			return client;
		}

		/// <summary>A JSON-RPC call of a page's script to one of the site's services; the response's JSON.</summary>
		public static string Call(SiteClient client, string strService, string strMethod, string strParams)
		{
			return client.Post("Services/" + strService + ".ashx", "application/json",
				"{\"id\":1,\"method\":\"" + strMethod + "\",\"params\":" + strParams + "}", client.Url);
		}
	}
}
