using System;
using System.Configuration;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Threading;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Install.DB;
using Privitix.Nmea;
using WelmeRel.Client;
using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// The gateway as the service runs it (018 NmeaServiceExecuter starts the NmeaServiceApplication singleton), on an
	/// empty test database. The schema comes from the program's DB packages under IIS\Packages; the push/RPC HTTP ports
	/// are set to free ones first, as an administrator would on a host where a web server holds 80/443.
	/// </summary>
	public class GatewayFixture : IDisposable
	{
		public const int HTTP_PUSH_PORT = 31080;

		public GatewayFixture()
		{
			// The server connection without a database: the test database is dropped and created anew.
			OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString);
			string strDatabase = (string)builder["Database"];
			builder.Remove("Database");
			using (OdbcConnection conn = new OdbcConnection(builder.ConnectionString))
			{
				conn.Open();
				Execute(conn, "DROP DATABASE IF EXISTS `" + strDatabase + "`");
				Execute(conn, "CREATE DATABASE `" + strDatabase + "` CHARACTER SET utf8mb4");
			}
			PackageManager.InstallPackages(ServerConfiguration.PackagesAbsolutePath);
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
			settings.SetValue("HTTP_PUSH_PORT", HTTP_PUSH_PORT);
			settings.SetValue("HTTPS_PUSH_PORT", HTTP_PUSH_PORT + 1);
			settings.Update();

			Application = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
			Application.Start();
			// Started, and the database block of the start lifted (the gateway answers 503 until then).
			for (int i = 0; i < 240 && (!Application.IsStarted || Privitix.DAO.DAOFactory.BlockEnabled); i++)
			{
				Thread.Sleep(500);
			}
			m_MoveListeners(ROBUSTEL_PORT, "WelmeRel.Robustel.RobustelTcpListener", "WelmeRel.Robustel.RobustelUdpListener");
		}

		/// <summary>
		/// Robustel's TCP and UDP listeners install on Concox's default port 8821; the run gives them a port of their own
		/// through their listener rows, as SiteAdmin's listeners page does it (stop, update the row, start).
		/// </summary>
		public const int ROBUSTEL_PORT = 8831;

		private static void m_MoveListeners(int iPort, params string[] arrTypeNames)
		{
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			try
			{
				foreach (string strTypeName in arrTypeNames)
				{
					int iListenerID = m_ListenerID(strTypeName);
					client.CmdToServer(new FRCMD(null, "_StopListener", iListenerID.ToString(CultureInfo.InvariantCulture)));
					client.CmdToServer(new UpdateListenerCmdBuilder(new NmeaListenerBag(iListenerID, false, "0.0.0.0", iPort, 0, null)));
					client.CmdToServer(new StartListenerCmdBuilder(iListenerID));
				}
			}
			finally
			{
				client.Disconnect();
			}
		}

		private static int m_ListenerID(string strTypeName)
		{
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand("SELECT l.listener_id FROM listener l JOIN loadable_type t ON t.type_id = l.type_id WHERE t.type_name = ?", conn))
				{
					cmd.Parameters.AddWithValue("p0", strTypeName);
					return Convert.ToInt32(cmd.ExecuteScalar());
				}
			}
		}

		public GateApplication Application { get; private set; }

		public static object Scalar(string strSql, params object[] arrValues)
		{
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
				{
					foreach (object oValue in arrValues)
					{
						cmd.Parameters.AddWithValue("?", oValue);
					}
					return cmd.ExecuteScalar();
				}
			}
		}

		public void Dispose()
		{
			Application.Stop();
		}

		private static void Execute(OdbcConnection conn, string strSql)
		{
			using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}
	}

	[CollectionDefinition("Gateway")]
	public class GatewayCollection : ICollectionFixture<GatewayFixture>
	{
	}
}
