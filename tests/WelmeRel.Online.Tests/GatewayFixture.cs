using System;
using System.Configuration;
using System.Data.Odbc;
using System.IO;
using System.Threading;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Install.DB;
using WelmeRel.Online;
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
			// Started, and the start's database block lifted (it is lifted just after IsStarted turns true).
			for (int i = 0; i < 240 && (!Application.IsStarted || Privitix.DAO.DAOFactory.BlockEnabled); i++)
			{
				Thread.Sleep(500);
			}
		}

		public GateApplication Application { get; private set; }

		public static object Scalar(string strSql)
		{
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
				{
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
