using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.SiteAdminApplication;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// The administrator of the SiteAdmin application, created as the SiteAdmin setup wizard creates him (083
	/// Index.ButtonCreateAdminNext_Click), and his session as the SiteAdmin pages' cookie names it.
	/// </summary>
	internal static class SiteAdminUser
	{
		public const string USERNAME = "m21admin";
		public const string PASSWORD = "Adm1nPass";

		private static readonly object m_oSync = new object();
		private static int m_iApplicationID;

		public static int ApplicationID
		{
			get
			{
				lock (m_oSync)
				{
					if (m_iApplicationID == 0)
					{
						using (AutoTransaction trans = new AutoTransaction())
						{
							SiteAdminApplication.SiteAdminApplication app = new SiteAdminApplication.SiteAdminApplication();
							app.Load();
							GateUser user = new GateUser();
							user.Username = USERNAME;
							user.Password = PASSWORD;
							user.IsActivated = true;
							user.Update();
							app.AddAdministrator(user);
							trans.Commit();
							m_iApplicationID = app.ID;
						}
					}
					return m_iApplicationID;
				}
			}
		}

		/// <summary>A new session of the administrator in the SiteAdmin application.</summary>
		public static Session Login()
		{
			return new AuthenticationManager().Authenticate(USERNAME, PASSWORD, "127.0.0.1", ApplicationID);
		}
	}
}
