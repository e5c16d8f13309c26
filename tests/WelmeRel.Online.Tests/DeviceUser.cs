using System;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.License;
using Privitix.Nmea.Command;
using WelmeRel.Client;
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

		/// <summary>
		/// A report for the user, now, at rest heading west, with the flags that the driver tests check (SOS, Ignition, Low
		/// Battery) off. The tests' devices share the user's current values and his track: a flag is stored with a point
		/// only when it changes (and not by an older report), a point without a changed flag only when its heading or
		/// speed differs enough from the track's last point (the recorder's filters, 30 degrees and 2.8 m/s). Sent as a
		/// client of the server's own protocol sends a message ($FRCMD _SendMessage with the values in the server's
		/// namespace), on the trusted local connection (a device user's own connections are pooled, one replacing the other).
		/// </summary>
		public static void Reset()
		{
			m_Create();
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect("TRUST", USERNAME, null, m_application.ID);
			try
			{
				SendMessage message = new SendMessage(new TrackPoint(new Position(1.5, 1.5, 0), new Velocity(0, 270), DateTime.UtcNow), "WelmeRel");
				message.AddMessageRecord("SOS", false);
				message.AddMessageRecord("Ignition", false);
				message.AddMessageRecord("Low Battery", false);
				client.CmdToServer(message);
			}
			finally
			{
				client.Disconnect();
			}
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
