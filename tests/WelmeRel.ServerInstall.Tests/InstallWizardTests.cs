using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace WelmeRel.ServerInstall.Tests
{
	public class InstallWizardTests
	{
		/// <summary>
		/// The installer (Install.exe) on Xvfb, on the Windows host stand-in of stubs/WindowsHost, worked as a user
		/// works it: welcome page, MySQL on the database selection, the MySQL page (a wrong password gets the page's
		/// own message, the right one an empty database on the local MariaDB), path setup, install (first into a target
		/// whose copy fails, which keeps the target's own files, then again, undone by Back (the site's application
		/// and the copied files removed, the target's own kept) and done once more; the payload that
		/// build/layout.sh lays out copied, the site's application with its Maps folder in IIS's configuration, Web.Config
		/// and the service config written from their templates with the database settings), complete page; then a second
		/// run, which offers the uninstall, to its page's end (the IIS and service folders, the site's application and both
		/// registry keys removed) and its Finish. An exception in the installer ends it and fails the test.
		/// </summary>
		[Fact]
		public void WizardInstallsAndUninstallsTheServer()
		{
			// The installer refuses a folder path longer than 50 characters: it runs from a copy in a short one.
			string strID = Guid.NewGuid().ToString("N").Substring(0, 8);
			string strDir = Path.Combine(Path.GetTempPath(), "wrinst-" + strID);
			string strHost = Path.Combine(Path.GetTempPath(), "wrhost-" + strID);
			string strTarget = Path.Combine(Path.GetTempPath(), "wrsrv-" + strID);
			string strBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
			foreach (string strFile in Directory.GetFiles(strBin, "*", SearchOption.AllDirectories))
			{
				string strCopy = Path.Combine(strDir, strFile.Substring(strBin.Length));
				Directory.CreateDirectory(Path.GetDirectoryName(strCopy));
				File.Copy(strFile, strCopy);
			}
			// The payload beside the config templates, as README lays it out.
			string strPayload = Path.Combine(strDir, "WelmeRelServer");
			string strRepository = strBin;
			while (!File.Exists(Path.Combine(strRepository, "WelmeRel.slnx")))
				strRepository = Path.GetDirectoryName(strRepository.TrimEnd('/'));
			Process.Start(new ProcessStartInfo("bash", "build/layout.sh \"" + strPayload + "\" --no-build")
				{ UseShellExecute = false, WorkingDirectory = strRepository }).WaitForExit();
			Execute(null, "DROP DATABASE IF EXISTS welmerel_inst");
			Process.Start(new ProcessStartInfo("bash", "prepare.sh " + strHost + " 127.0.0.1 3306 welmerel_inst welmerel welmerel")
				{ UseShellExecute = false, WorkingDirectory = strDir }).WaitForExit();
			string strDisplay = ":" + (100 + Process.GetCurrentProcess().Id % 800);
			Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", strDisplay + " -screen 0 1024x768x24") { UseShellExecute = false });
			Thread.Sleep(1000);
			List<string> listSeen = new List<string>();
			Process installer = null;
			try
			{
				ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(strDir, "WelmeRel.ServerInstall.Tests.exe"))
					{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = strDir };
				start.EnvironmentVariables["DISPLAY"] = strDisplay;
				start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(strHost, "registry");
				start.EnvironmentVariables["ODBCSYSINI"] = Path.Combine(strHost, "odbc");
				start.EnvironmentVariables["windir"] = Path.Combine(strHost, "Windows");
				StringBuilder sbError = new StringBuilder();
				Action run = () =>
				{
					installer = Process.Start(start);
					installer.ErrorDataReceived += (sender, e) => { lock (sbError) sbError.AppendLine(e.Data); };
					installer.BeginErrorReadLine();
				};
				run();
				Func<string, string> cmd = (string strCmd) =>
				{
					Assert.False(installer.HasExited, "The installer ended: " + sbError);
					installer.StandardInput.WriteLine(strCmd);
					Task<string> answer = installer.StandardOutput.ReadLineAsync();
					Assert.True(answer.Wait(30000), "No answer to " + strCmd);
					Assert.True(answer.Result != null, "The installer ended: " + sbError);
					return answer.Result;
				};
				string strPass = "wrong";
				// A file in the place of the service folder makes the first run's copy fail: its rollback removes the site
				// files it copied and keeps the target's own, and the next run installs.
				string strBlock = Path.Combine(strTarget, "Privitix NMEA Service");
				Directory.CreateDirectory(Path.Combine(strTarget, "Maps"));
				File.WriteAllText(Path.Combine(strTarget, "Maps", "map.txt"), "");
				File.WriteAllText(strBlock, "");
				bool bBlocked = true, bBack = false, bBackChecked = false;
				for (int i = 0; i < 240 && !listSeen.Contains("CompletePage"); i++)
				{
					Thread.Sleep(500);
					string strNow = cmd("current");
					if (listSeen.Count == 0 || listSeen[listSeen.Count - 1] != strNow)
						listSeen.Add(strNow);
					if (strNow.StartsWith("MessageBox"))
					{
						if (strNow.Contains("Invalid username or password"))
							strPass = "welmerel";
						// MariaDB is no MySQL that the registry knows: no download of MySQL.
						cmd(strNow.Contains("start download") ? "answer Cancel" : "answer OK");
					}
					else if (strNow == "InstallPage" && !bBlocked && !bBack)
					{
						// The second run's install, once done, is undone by Back before it is run again.
						bBack = cmd("press m_buttonBack") == "True";
					}
					else if (strNow == "WelcomePage" || strNow == "InstallPage")
					{
						cmd("press m_buttonNext");
					}
					else if (strNow == "DatabaseSelectionPage")
					{
						cmd("set radioButtonMySQL true");
						cmd("press m_buttonNext");
					}
					else if (strNow == "MySQLDatabaseSetupPage")
					{
						cmd("set textBoxServername 127.0.0.1");
						cmd("set textBoxPort 3306");
						cmd("set textBoxDbUser welmerel");
						cmd("set textBoxDbPass " + strPass);
						cmd("set comboBoxDatabases welmerel_inst");
						cmd("press m_buttonNext");
					}
					else if (strNow == "PathSetupPage")
					{
						if (bBack && !bBackChecked)
						{
							XmlDocument docBack = new XmlDocument();
							docBack.Load(Path.Combine(strHost, "Windows", "system32", "inetsrv", "config", "applicationHost.config"));
							Assert.Null(docBack.SelectSingleNode("//site/application[@path='/WelmeRelServer']"));
							Assert.True(File.Exists(Path.Combine(strTarget, "Maps", "map.txt")), "The target's own file removed by Back");
							Assert.False(File.Exists(Path.Combine(strTarget, "IIS", "Web.config")), "A copied file kept by Back");
							bBackChecked = true;
						}
						cmd("set textBoxPath " + strTarget);
						cmd("set textBoxVirtualDirectory WelmeRelServer");
						cmd("press m_buttonNext");
					}
					else if (bBlocked && strNow == "null" && listSeen.Exists(s => s.StartsWith("MessageBox: Aborting installation")))
					{
						Assert.True(File.Exists(Path.Combine(strTarget, "Maps", "map.txt")), "The target's own file removed");
						Assert.False(File.Exists(Path.Combine(strTarget, "IIS", "Web.config")), "A copied file kept");
						File.Delete(strBlock);
						bBlocked = false;
						installer.StandardInput.Close();
						Assert.True(installer.WaitForExit(30000), "The installer did not end");
						run();
					}
				}

				Assert.Contains("MessageBox: Invalid username or password", listSeen);
				Assert.Contains("CompletePage", listSeen);
				Assert.True(bBackChecked, "Back on the install page not pressed");
				Assert.Equal("welmerel_inst", Execute("welmerel_inst", "SELECT DATABASE()"));
				foreach (string strFile in Directory.GetFiles(strPayload, "*", SearchOption.AllDirectories))
				{
					string strName = strFile.Substring(strPayload.Length + 1);
					Assert.True(strName.EndsWith("Template.Config") || File.Exists(Path.Combine(strTarget, strName)), strName + " not copied");
				}
				XmlDocument docHost = new XmlDocument();
				docHost.Load(Path.Combine(strHost, "Windows", "system32", "inetsrv", "config", "applicationHost.config"));
				Assert.NotNull(docHost.SelectSingleNode("//site/application[@path='/WelmeRelServer' and @applicationPool='WelmeRelServer'" +
					" and virtualDirectory/@path='/' and virtualDirectory/@path='/Maps']"));
				foreach (string strConfig in new string[] { Path.Combine(strTarget, "IIS", "Web.Config"), Path.Combine(strTarget, "Privitix NMEA Service", "WelmeRel.Service.exe.Config") })
				{
					string strText = File.ReadAllText(strConfig);
					Assert.Contains("<add key=\"DatabaseType\" value=\"MySQL\" />", strText);
					Assert.Contains("connectionString=\"Dsn=WelmeRelServer\"", strText);
				}

				// The complete page's Finish opens the site's page through the shell: the run is ended instead.
				string[] arrKeys = { Path.Combine(strHost, "registry", "LocalMachine", "software", "privitix", "welmerelserver"),
					Path.Combine(strHost, "registry", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "welmerelserver") };
				Assert.All(arrKeys, strKey => Assert.True(Directory.Exists(strKey), strKey));
				installer.StandardInput.Close();
				Assert.True(installer.WaitForExit(30000), "The installer did not end");
				run();
				listSeen.Clear();
				for (int i = 0; i < 240 && !(listSeen.Contains("UninstallPage") && listSeen[listSeen.Count - 1] == "null"); i++)
				{
					Thread.Sleep(500);
					string strNow = cmd("current");
					if (listSeen.Count == 0 || listSeen[listSeen.Count - 1] != strNow)
						listSeen.Add(strNow);
					if (strNow == "WelcomePage")
						cmd("press m_buttonNext");
					else if (strNow == "UninstallPage")
						cmd("press m_buttonFinish");
				}
				Assert.True(listSeen.Contains("UninstallPage") && listSeen[listSeen.Count - 1] == "null", string.Join(", ", listSeen));
				docHost.Load(Path.Combine(strHost, "Windows", "system32", "inetsrv", "config", "applicationHost.config"));
				Assert.Null(docHost.SelectSingleNode("//site/application[@path='/WelmeRelServer']"));
				Assert.False(Directory.Exists(Path.Combine(strTarget, "IIS")) || Directory.Exists(Path.Combine(strTarget, "Privitix NMEA Service")));
				Assert.All(arrKeys, strKey => Assert.False(Directory.Exists(strKey), strKey));
			}
			finally
			{
				if (installer != null && !installer.HasExited)
					installer.Kill();
				xvfb.Kill();
				foreach (string strTemp in new string[] { strDir, strHost, strTarget })
				{
					if (Directory.Exists(strTemp))
						Directory.Delete(strTemp, true);
				}
			}
		}

		/// <summary>Runs the SQL on the local MariaDB as the database user welmerel.</summary>
		private static object Execute(string strDatabase, string strSql)
		{
			using (OdbcConnection conn = new OdbcConnection("Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Uid=welmerel;Pwd=welmerel;" +
				(strDatabase != null ? "Database=" + strDatabase + ";" : "")))
			using (OdbcCommand command = new OdbcCommand(strSql, conn))
			{
				conn.Open();
				return command.ExecuteScalar();
			}
		}
	}
}
