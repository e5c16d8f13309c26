using System;
using System.Configuration;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// The program as the README starts it, on an empty test database: build/layout.sh lays out the service and the
	/// site under a fresh root, build/site.sh hosts the site (nginx + fastcgi-mono-server4 on http://127.0.0.2/), and
	/// the service runs under mono-service; its first start installs the schema. The laid-out configuration files
	/// are pointed at the test database.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public const string BASE_URL = "http://127.0.0.2";

		/// <summary>
		/// The test database, read before the program's code runs in the test process: under Mono, once that code has
		/// run there (the device test), ConfigurationManager no longer finds the test's connection string.
		/// </summary>
		private static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString;

		public SiteFixture()
		{
			RepositoryRoot = m_FindRepositoryRoot();
			Root = Path.Combine(Path.GetTempPath(), "welmerel-web-test");
			if (Directory.Exists(Root))
			{
				Directory.Delete(Root, true);
			}
			Run("bash", "build/layout.sh \"" + Root + "\" --no-build", RepositoryRoot, 300);

			OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder(ConnectionString);
			string strDatabase = (string)builder["Database"];
			foreach (string strConfig in new[] { Path.Combine(Root, "IIS", "Web.config"), Path.Combine(ServiceFolder, "WelmeRel.Service.exe.config") })
			{
				File.WriteAllText(strConfig, File.ReadAllText(strConfig).Replace("Database=welmerel;", "Database=" + strDatabase + ";"));
			}
			builder.Remove("Database");
			using (OdbcConnection conn = new OdbcConnection(builder.ConnectionString))
			{
				conn.Open();
				Execute(conn, "DROP DATABASE IF EXISTS `" + strDatabase + "`");
				Execute(conn, "CREATE DATABASE `" + strDatabase + "` CHARACTER SET utf8mb4");
			}

			Run("bash", "build/site.sh start \"" + Root + "\"", RepositoryRoot, 120);
			Run("mono-service", "-l:WelmeRel.Service.exe.lock -d:. WelmeRel.Service.exe", ServiceFolder, 60);
			for (int i = 0; i < 480 && !ServiceLog.Contains("NMEA Service started!"); i++)
			{
				Thread.Sleep(500);
			}
			Assert.Contains("NMEA Service started!", ServiceLog);
		}

		public string RepositoryRoot { get; private set; }

		/// <summary>The installation root: the service folder and IIS/ side by side.</summary>
		public string Root { get; private set; }

		public string ServiceFolder
		{
			get { return Path.Combine(Root, "Privitix NMEA Service"); }
		}

		/// <summary>The service's lock file, beside its program (where the service control manager stand-in looks).</summary>
		private string LockFile
		{
			get { return Path.Combine(ServiceFolder, "WelmeRel.Service.exe.lock"); }
		}

		public string ServiceLog
		{
			get { return m_ReadLog(Path.Combine(ServiceFolder, "logs", "WelmeRel.Service.log")); }
		}

		/// <summary>The site's log (IIS/logs/WelmeRel.Web.log).</summary>
		public string SiteLog
		{
			get { return m_ReadLog(Path.Combine(Root, "IIS", "logs", "WelmeRel.Web.log")); }
		}

		/// <summary>True while the service runs (its lock file exists).</summary>
		public bool ServiceRunning
		{
			get { return File.Exists(LockFile); }
		}

		private static string m_ReadLog(string strLog)
		{
			if (!File.Exists(strLog))
			{
				return string.Empty;
			}
			using (FileStream stream = new FileStream(strLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public static object Scalar(string strSql, params object[] arrParameters)
		{
			using (OdbcConnection conn = new OdbcConnection(ConnectionString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
				{
					foreach (object oValue in arrParameters)
					{
						cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, oValue);
					}
					return cmd.ExecuteScalar();
				}
			}
		}

		public void Dispose()
		{
			if (File.Exists(LockFile))
			{
				int iPid = int.Parse(File.ReadAllText(LockFile).Trim());
				Run("kill", iPid.ToString(), Root, 10);
				for (int i = 0; i < 120 && File.Exists(LockFile); i++)
				{
					Thread.Sleep(500);
				}
			}
			Run("bash", "build/site.sh stop \"" + Root + "\"", RepositoryRoot, 30);
		}

		internal static void Run(string strFile, string strArguments, string strDirectory, int iTimeoutSeconds)
		{
			ProcessStartInfo info = new ProcessStartInfo(strFile, strArguments);
			info.WorkingDirectory = strDirectory;
			info.UseShellExecute = false;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				Assert.True(process.WaitForExit(iTimeoutSeconds * 1000), strFile + " " + strArguments + " did not end");
				Assert.True(process.ExitCode == 0, strFile + " " + strArguments + " ended with " + process.ExitCode);
			}
		}

		private static void Execute(OdbcConnection conn, string strSql)
		{
			using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		private static string m_FindRepositoryRoot()
		{
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "WelmeRel.slnx")))
			{
				dir = dir.Parent;
			}
			Assert.NotNull(dir);
			return dir.FullName;
		}
	}

	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}
}
