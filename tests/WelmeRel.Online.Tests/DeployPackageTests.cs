using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Restarter;
using Privitix.ServiceBootstrap;
using WelmeRel.Deploy.Operation;
using WelmeRel.Deploy.Web.Service;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class DeployPackageTests
	{
		// Not the SysMonitor service's 11300, which the SysMonitor test's service takes.
		private const int RESTARTER_PORT = 11310;

		private readonly GatewayFixture m_gateway;

		public DeployPackageTests(GatewayFixture gateway)
		{
			m_gateway = gateway;
		}

		/// <summary>
		/// A deploy package in Deploy\DeployPackages is registered, installed, upgraded and uninstalled by the
		/// commands the Deploy service (105) sends to the gateway's installer device: its IIS file is copied and
		/// removed, its DB module creates its table, the upgrade brings the new version's file. A package whose
		/// DeployPackage.xml has no Name is not registered.
		/// </summary>
		[Fact]
		public void PackageIsInstalledUpgradedAndUninstalled()
		{
			string strRoot = ServerConfiguration.InstallationRootAbsolutePath;
			string strFile = Path.Combine(strRoot, "IIS", "Resources", "M21", "sample.txt");
			string strServiceFile = Path.Combine(strRoot, "Privitix NMEA Service", "M21.sample.txt");
			// What an earlier run left.
			foreach (string strDir in new string[] { "Deploy/DeployPackages/M21", "Deploy/UpgradeDeployPackages/M21", "IIS/Resources/M21" })
			{
				if (System.IO.Directory.Exists(Path.Combine(strRoot, strDir)))
				{
					System.IO.Directory.Delete(Path.Combine(strRoot, strDir), true);
				}
			}
			if (File.Exists(strServiceFile))
			{
				File.Delete(strServiceFile);
			}
			WritePackage(Path.Combine(strRoot, "Deploy", "DeployPackages", "M21", "Sample"), "1.0.0.0", "<Name>Sample</Name>");
			WritePackage(Path.Combine(strRoot, "Deploy", "DeployPackages", "M21", "NoName"), "1.0.0.0", "");
			Facade facade = new Facade();
			// The restarter (026) the cold copy asks to restart the service (the package names its port); it answers
			// FAIL here, where the in-process gateway is no service registered on this host (see README).
			RestarterListener restarter = new RestarterListener(IPAddress.Loopback, RESTARTER_PORT);
			restarter.Start();
			try
			{
				RunOnInstaller(() => facade.ScanDeployPackagesSetDefaultRepositoryUrl(facade.AppID));
				Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM deploy_package WHERE namespace = 'M21' AND name <> 'Sample'")));
				int iPackageID = Convert.ToInt32(GatewayFixture.Scalar("SELECT deploy_package_id FROM deploy_package WHERE namespace = 'M21' AND name = 'Sample'"));

				RunOnInstaller(() => { facade.InstallDeployPackage(facade.AppID, iPackageID); NextStart("copyfiles.xml"); });
				Assert.Equal("1.0.0.0", File.ReadAllText(strFile));
				Assert.Equal("1.0.0.0", File.ReadAllText(strServiceFile));
				Assert.Equal(0L, Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM m21_sample")));

				WritePackage(Path.Combine(strRoot, "Deploy", "UpgradeDeployPackages", "M21", "Sample"), "1.0.0.1", "<Name>Sample</Name>");
				RunOnInstaller(() => { facade.UpgradeDeployPackage(facade.AppID, iPackageID); NextStart("deletefiles.xml"); NextStart("copyfiles.xml"); });
				Assert.Equal("1.0.0.1", File.ReadAllText(strFile));
				Assert.Equal("1.0.0.1", File.ReadAllText(strServiceFile));
				Assert.Equal("1.0.0.1", GatewayFixture.Scalar("SELECT package_version FROM deploy_package WHERE deploy_package_id = " + iPackageID));

				RunOnInstaller(() => { facade.UninstallDeployPackage(facade.AppID, iPackageID); NextStart("deletefiles.xml"); });
				Assert.False(File.Exists(strFile));
				Assert.False(File.Exists(strServiceFile));
				Assert.Equal(0, Convert.ToInt32(GatewayFixture.Scalar("SELECT install_status FROM deploy_package WHERE deploy_package_id = " + iPackageID)));
			}
			finally
			{
				restarter.Stop();
			}
		}

		/// <summary>A DeployPackage.xml whose Install section is empty keeps its Uninstall steps as uninstall steps.</summary>
		[Fact]
		public void EmptyInstallSectionKeepsUninstallSteps()
		{
			string strDir = Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, "Deploy", "DeployPackages", "M21", "Empty");
			System.IO.Directory.CreateDirectory(strDir);
			string strFile = Path.Combine(strDir, "DeployPackage.xml");
			File.WriteAllText(strFile, "<DeployPackage><Name>Empty</Name><Namespace>M21</Namespace><Category>Plugin</Category>" +
				"<PackageVersion>1.0.0.0</PackageVersion><ServerVersion>3.0.0.0</ServerVersion><Deploy><Install/>" +
				"<Uninstall><Execute op=\"HotDeleteFiles\"/><Execute op=\"ColdDeleteFiles\"/></Uninstall></Deploy></DeployPackage>");
			WelmeRel.Deploy.DeployPackageBag bag = WelmeRel.Deploy.DeployPackageConfigParser.ParseDeployPackage(strFile);
			System.IO.Directory.Delete(strDir, true);
			Assert.Empty(bag.InstallSteps);
			Assert.Equal(2, bag.UninstallSteps.Count);
		}

		/// <summary>A repository package's versioned target framework such as Net4.6.1 is read as its version.</summary>
		[Fact]
		public void VersionedTargetFrameworkIsParsed()
		{
			WelmeRel.Deploy.RepositoryDeployPackageBag bag = new WelmeRel.Deploy.RepositoryDeployPackageBag(null, "Sample", "M21", null,
				"Plugin", "1.0.0.0", "3.0.0.0", null, null, null, null, false, "Net4.6.1", null);
			Assert.Equal(new Version(4, 6, 1), WelmeRel.Deploy.TargetFramework.FrameworkValidator.ParseTargetFramework(bag));
		}

		/// <summary>A downloaded package is unpacked only when it is the repository's package, not one of the same name and version.</summary>
		[Fact]
		public void DownloadedPackageMustMatchTheRepositorys()
		{
			Assert.Equal("Completed", DownloadUnzip("Sample"));
			Assert.Equal("Error", DownloadUnzip("Other"));
		}

		/// <summary>Serves a zip of Sample 1.0.0.0 described as strDescription and downloads it as the repository's Sample.</summary>
		private static string DownloadUnzip(string strDescription)
		{
			string strDir = Path.Combine(Path.GetTempPath(), "DownloadUnzip");
			System.IO.Directory.CreateDirectory(strDir);
			using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
			{
				zip.AddEntry("DeployPackage.xml", "<DeployPackage><Name>Sample</Name><Namespace>M21</Namespace><Category>Plugin</Category><Description>" +
					strDescription + "</Description><PackageVersion>1.0.0.0</PackageVersion><ServerVersion>3.0.0.0</ServerVersion><Deploy><Install/></Deploy></DeployPackage>");
				zip.Save(Path.Combine(strDir, "Sample.zip"));
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:11311/");
			listener.Start();
			listener.BeginGetContext(ar =>
			{
				HttpListenerContext context = listener.EndGetContext(ar);
				byte[] arrZip = File.ReadAllBytes(Path.Combine(strDir, "Sample.zip"));
				context.Response.OutputStream.Write(arrZip, 0, arrZip.Length);
				context.Response.Close();
			}, null);
			string strResult = null;
			ManualResetEvent done = new ManualResetEvent(false);
			DownloadUnzipOperation operation = new DownloadUnzipOperation();
			operation.DownloadUnzipCompleted += (s, e) => { strResult = strResult ?? "Completed"; done.Set(); };
			operation.DownloadUnzipError += (s, e) => { strResult = strResult ?? "Error"; done.Set(); };
			string strCheckSum = new WelmeRel.Deploy.RepositoryDeployPackageBag(null, "Sample", "M21", "Sample", "Plugin", "1.0.0.0", "3.0.0.0", null, null, null, null).CreateCheckSum();
			string[] arrParameters = { "DownloadUrl", "http://127.0.0.1:11311/Sample.zip", "TempDownloadPath", Path.Combine(strDir, "Temp"),
				"DestinationRootPath", Path.Combine(strDir, "Packages"), "DeployPackageName", "Sample", "DeployPackageNamespace", "M21",
				"DeployPackagePackageVersion", "1.0.0.0", "DeployPackageServerVersion", "3.0.0.0", "WebRequestResponseTimeout", "10000", "CheckSum", strCheckSum };
			List<DeployOperationParameter> lstParameters = new List<DeployOperationParameter>();
			for (int i = 0; i < arrParameters.Length; i += 2)
			{
				lstParameters.Add(new DeployOperationParameter(arrParameters[i], arrParameters[i + 1]));
			}
			operation.Execute(lstParameters);
			done.WaitOne(20000);
			listener.Close();
			System.IO.Directory.Delete(strDir, true);
			return strResult;
		}

		/// <summary>A package of version strVersion: its IIS file holds the version, its DB package a table.</summary>
		private static void WritePackage(string strDir, string strVersion, string strName)
		{
			System.IO.Directory.CreateDirectory(Path.Combine(strDir, "IIS", "Resources", "M21"));
			System.IO.Directory.CreateDirectory(Path.Combine(strDir, "DbPackages"));
			System.IO.Directory.CreateDirectory(Path.Combine(strDir, "Privitix NMEA Service"));
			File.WriteAllText(Path.Combine(strDir, "IIS", "Resources", "M21", "sample.txt"), strVersion);
			File.WriteAllText(Path.Combine(strDir, "Privitix NMEA Service", "M21.sample.txt"), strVersion);
			File.WriteAllText(Path.Combine(strDir, "DeployPackage.xml"), "<DeployPackage>" + strName + "<Namespace>M21</Namespace>" +
				"<Category>Plugin</Category><Description>Sample</Description><PackageVersion>" + strVersion + "</PackageVersion>" +
				"<ServerVersion>3.0.0.0</ServerVersion><RequiresValidSupport>0</RequiresValidSupport><Deploy>" +
				"<Install><Execute op=\"HotCopyFiles\"/><Execute op=\"ColdCopyNMEAServiceFiles\"><Parameter key=\"SysMonitorServerName\" value=\"127.0.0.1\"/>" +
				"<Parameter key=\"RestarterListenerPort\" value=\"" + RESTARTER_PORT + "\"/></Execute><Execute op=\"InstallDbPackages\"><Parameter key=\"DbPackagesPath\" value=\"DbPackages\"/>" +
				"<Parameter key=\"RelativeDirectoryPath\" value=\"DbPackages\"/></Execute></Install>" +
				"<Uninstall><Execute op=\"HotDeleteFiles\"/><Execute op=\"ColdDeleteFiles\"><Parameter key=\"SysMonitorServerName\" value=\"127.0.0.1\"/>" +
				"<Parameter key=\"RestarterListenerPort\" value=\"" + RESTARTER_PORT + "\"/></Execute></Uninstall></Deploy></DeployPackage>");
			File.WriteAllText(Path.Combine(strDir, "DbPackages", "M21.Package.xml"), "<Privitix.Install.Package><Package Name=\"M21.Sample\">" +
				"<Description>Sample</Description><Module><FilePath>M21.Module.xml</FilePath></Module></Package></Privitix.Install.Package>");
			File.WriteAllText(Path.Combine(strDir, "DbPackages", "M21.Module.xml"), "<Privitix.Install.Module><Install><Module Name=\"M21.Sample\">" +
				"<Version><Major>1</Major><Minor>0</Minor><Build>0</Build><Revision>0</Revision></Version><Description>Sample</Description>" +
				"<Script targetdb=\"MySQL\">M21.MySQL.sql</Script></Module></Install></Privitix.Install.Module>");
			File.WriteAllText(Path.Combine(strDir, "DbPackages", "M21.MySQL.sql"), "CREATE TABLE m21_sample (id INT NOT NULL PRIMARY KEY);");
		}

		/// <summary>
		/// The service's next start once the cold copy has written its list and asked for the restart: the gateway
		/// stops, and starts again as 080's NmeaService.OnStart starts it, after 003's bootstrap.
		/// </summary>
		private void NextStart(string strList)
		{
			for (int i = 0; i < 120 && !File.Exists(Path.Combine(ServerConfiguration.DeployAbsolutePath, strList)); i++)
			{
				Thread.Sleep(500);
			}
			m_gateway.Application.Stop();
			new Bootstrap().ExecuteBootStrapOperations();
			m_gateway.Application.Start();
		}

		/// <summary>Sends a command to the installer device and waits until the gateway has run it.</summary>
		private static void RunOnInstaller(Action send)
		{
			string strItems = "FROM cmd_queue_item q JOIN device d ON d.device_id = q.client_device_id WHERE d.device_name = '_DEPLOYPACKAGEINSTALLERDEVICE'";
			long lLast = Convert.ToInt64(GatewayFixture.Scalar("SELECT COALESCE(MAX(cmd_queue_item_id), 0) " + strItems));
			send();
			string strStatus = "SELECT delivery_status " + strItems + " AND cmd_queue_item_id > " + lLast;
			for (int i = 0; i < 240 && !(GatewayFixture.Scalar(strStatus) is int && (int)GatewayFixture.Scalar(strStatus) != 1 && (int)GatewayFixture.Scalar(strStatus) < 5); i++)
			{
				Thread.Sleep(500);
			}
			Assert.Equal("2 ", GatewayFixture.Scalar(strStatus) + " " + GatewayFixture.Scalar("SELECT error_desc " + strItems + " AND cmd_queue_item_id > " + lLast));
		}

		/// <summary>The Deploy service's facade in the SiteAdmin administrator's session (as its cookie names it).</summary>
		private class Facade : DeployFacade
		{
			private readonly Session m_session = SiteAdminUser.Login();

			public int AppID
			{
				get { return SiteAdminUser.ApplicationID; }
			}

			protected override int GetSessionID
			{
				get { return m_session.ID; }
			}
		}
	}
}
