using System;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.License
{
	/// <summary>
	/// Stores the server's identity in site settings under SERVER_ID.
	/// </summary>
	public class ServerID
	{
		public static readonly string SERVER_ID_SETTINS_KEY = "SERVER_ID";
		/// <summary>
		/// Create and store a unique server id if it doesn't exist already.
		/// </summary>
		public static void CreateServerID()
		{
			Privitix.Directory.SiteSettings settings = new Privitix.Directory.SiteSettings();
			settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
			string serverID = settings.GetValue(SERVER_ID_SETTINS_KEY) as string;

			// The ID is generated only when it is missing, so repeated calls keep the existing ID.
			if (serverID == null)
			{
				// It never has been created, so generate a new server id
				serverID = Guid.NewGuid().ToString();
				settings.SetValue(SERVER_ID_SETTINS_KEY, serverID);
				settings.Update();
			}
		}

		/// <summary>
		/// Try to fetch the server id from the database and return it
		/// </summary>
		/// <returns></returns>
		public static string GetServerID()
		{
			Privitix.Directory.SiteSettings settings = new Privitix.Directory.SiteSettings();
			settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
			string serverID = (string)settings.GetValue(SERVER_ID_SETTINS_KEY);

			if (String.IsNullOrEmpty(serverID))
			{
				throw new Exception("Empty ServerID");
			}

			return serverID;
		}
	}
}
