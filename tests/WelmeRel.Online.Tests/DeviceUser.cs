using Privitix.DAO;
using Privitix.License;
using WelmeRel.VehicleTracker;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// The one user with _DeviceLogin that a server without a licence allows: the administrator of a VehicleTracker
	/// application (whose definition the gateway's loadable scan installed), created as the SiteAdmin wizard creates an
	/// application with a new administrator (083 ApplicationsCreate). Made once; the tests of the gateway collection share it.
	/// </summary>
	internal static class DeviceUser
	{
		public const string USERNAME = "g3device";
		public const string PASSWORD = "Gps2Track";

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
				app.Name = "Online tests";
				app.Description = "Gateway tests";
				GateUser user = new GateUser();
				user.Name = "Device";
				user.Surname = "Owner";
				user.Username = USERNAME;
				user.Password = PASSWORD;
				user.IsActivated = true;
				using (AutoTransaction trans = new AutoTransaction())
				{
					user.Update();
					app.AddAdministrator(user);
					app.Update();
					app.CheckMaxUsers();
					new LicenseManager().CheckValid();
					trans.Commit();
				}
				m_application = app;
				m_user = user;
			}
		}
	}
}
