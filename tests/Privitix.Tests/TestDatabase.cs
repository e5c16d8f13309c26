using System;
using System.Configuration;
using System.Data.Odbc;
using System.IO;
using Privitix.Install.DB;
using Xunit;

// One test at a time: Mono's assembly loader has crashed with test classes loading the framework side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privitix.Tests
{
	/// <summary>
	/// Empties the test database (App.config ConnStr) and installs the schema through the program's own
	/// PackageManager, from the DB packages laid next to the tests as under IIS\Packages.
	/// </summary>
	public class TestDatabase
	{
		public static readonly string PackagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packages");

		public TestDatabase()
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
			PackageManager.InstallPackages(PackagesPath);
		}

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

		private static void Execute(OdbcConnection conn, string strSql)
		{
			using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}
	}

	[CollectionDefinition("Database")]
	public class DatabaseCollection : ICollectionFixture<TestDatabase>
	{
	}
}
