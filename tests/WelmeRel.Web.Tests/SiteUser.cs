using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.License;
using WelmeRel.Online;
using WelmeRel.VehicleTracker;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The one user with _DeviceLogin that a server without a licence allows: the administrator of a VehicleTracker
	/// application, created as the SiteAdmin wizard creates an application with a new administrator. Made once; the
	/// tests of the site collection share it.
	/// </summary>
	internal static class SiteUser
	{
		public const string USERNAME = "webadmin";
		public const string PASSWORD = "Web2Track";

		private static readonly object m_oSync = new object();
		private static VehicleTrackerApplication m_application;
		private static GateUser m_user;

		public static GateUser User
		{
			get { m_Create(); return m_user; }
		}

		public static VehicleTrackerApplication Application
		{
			get { m_Create(); return m_application; }
		}

		private static void m_Create()
		{
			lock (m_oSync)
			{
				if (m_user != null)
				{
					return;
				}
				VehicleTrackerApplication app = new VehicleTrackerApplication();
				app.Name = "Web tests";
				app.Description = "Site tests";
				GateUser user = new GateUser();
				user.Name = "Web";
				user.Surname = "Admin";
				user.Username = USERNAME;
				user.Password = PASSWORD;
				user.IsActivated = true;
				// Where Render.aspx sends the reports he views.
				user.Email = "webadmin@example.test";
				using (AutoTransaction trans = new AutoTransaction())
				{
					user.Update();
					app.AddAdministrator(user);
					app.Update();
					app.CheckMaxUsers();
					// The reporting privileges of the application's roles, as the privileges view of Admin.aspx gives them.
					foreach (RoleTag role in new RoleTagReader().GetByApplicationExcludingUsers(app.ID))
					{
						if (role.Name == "_Administrator" || role.Name == "_Master")
						{
							RoleTagWriter writer = new RoleTagWriter();
							writer.LoadByID(role.ID);
							writer.AddPrivilege(new PrivilegeManager().GetPrivilege("_ViewReport"));
							writer.AddPrivilege(new PrivilegeManager().GetPrivilege("_UseFormat"));
							writer.Update();
						}
					}
					new LicenseManager().CheckValid();
					trans.Commit();
				}
				m_application = app;
				m_user = user;
			}
		}
	}
}
