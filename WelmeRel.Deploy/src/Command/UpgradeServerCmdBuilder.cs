using System;

using Privitix.Nmea;
using Privitix.Message;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command upgrades the server.
	/// </summary>
	public class UpgradeServerCmdBuilder : ExecuteDeployOperationsCmdBaseBuilder
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="route">Route to use when sending the commmand.</param>
		public UpgradeServerCmdBuilder(Privitix.Nmea.ROUTE route) : base ( route/*route*/, 0 /*deploy package ID*/, "_UpgradeServer"/*command name*/ )
		{
			// The route is set again here after the base constructor has already set it.
			SetRoute(route);
		}
		
		/// <summary>
		/// Creates and adds the deploy step to download a deploy package and its dependencies.
		/// </summary>
		/// <param name="strDownloadUrl">Download Url.</param>
		/// <param name="strTempDownloadPath">Optional parameter containing the temporary download path as seen from the server.s</param>
		/// <param name="strDestinationRootPath">Destination root path.</param>
		/// <param name="strDeployPackageName">Deploy package name.</param>
		/// <param name="strDeployPackageNamespace">Deploy package namespace.</param>
		/// <param name="strDeployPackagePackageVersion">Deploy package package version.</param>
		/// <param name="strDeployPackageServerVersion">Deploy package server version.</param>
		public void AddDownloadUnzipOperation(string strDownloadUrl, string strTempDownloadPath, string strDestinationRootPath,
											  string strDeployPackageName, string strDeployPackageNamespace, string strDeployPackagePackageVersion, string strDeployPackageServerVersion)
		{
			AddDownloadUnzipOperation(strDownloadUrl, strTempDownloadPath, strDestinationRootPath, strDeployPackageName, strDeployPackageNamespace,
				strDeployPackagePackageVersion, strDeployPackageServerVersion, 100000);
		}

		/// <summary>
		/// Creates and adds the deploy step to download a deploy package and its dependencies.
		/// </summary>
		/// <param name="strDownloadUrl">Download Url.</param>
		/// <param name="strTempDownloadPath">Optional parameter containing the temporary download path as seen from the server.s</param>
		/// <param name="strDestinationRootPath">Destination root path.</param>
		/// <param name="strDeployPackageName">Deploy package name.</param>
		/// <param name="strDeployPackageNamespace">Deploy package namespace.</param>
		/// <param name="strDeployPackagePackageVersion">Deploy package package version.</param>
		/// <param name="strDeployPackageServerVersion">Deploy package server version.</param>
		/// <param name="iWebRequestResponseTimeout">Web request response timeout for HttpWebResponse.</param>
		public void AddDownloadUnzipOperation(string strDownloadUrl, string strTempDownloadPath, string strDestinationRootPath,
			string strDeployPackageName, string strDeployPackageNamespace, string strDeployPackagePackageVersion, string strDeployPackageServerVersion,
			int iWebRequestResponseTimeout)
		{
			if(string.IsNullOrEmpty(strDownloadUrl))
			{
				throw new ArgumentException("Download URL can not be null or empty");
			}
			
			if(string.IsNullOrEmpty(strDestinationRootPath))
			{
				throw new ArgumentException("Destination root path can not be null or empty");
			}

			if(string.IsNullOrEmpty(strDeployPackageName))
			{
				throw new ArgumentException("Deploy package name can not be null or empty");
			}

			if(string.IsNullOrEmpty(strDeployPackageNamespace))
			{
				throw new ArgumentException("Deploy package namespace can not be null or empty");
			}
			
			if(string.IsNullOrEmpty(strDeployPackagePackageVersion))
			{
				throw new ArgumentException("Deploy package package version can not be null or empty");
			}
			
			if(string.IsNullOrEmpty(strDeployPackageServerVersion))
			{
				throw new ArgumentException("Deploy package server version can not be null or empty");
			}
			
			// The Start and End markers enclose the step's fields, so their order must match
			// what the receiver expects between them.
			this.AddSentence(new FRVAL("StartDownloadStep", "Start"));
			this.AddSentence(new FRVAL("DownloadUrl", strDownloadUrl));
			this.AddSentence(new FRVAL("DestinationRootPath", strDestinationRootPath));
			this.AddSentence(new FRVAL("DeployPackageName", strDeployPackageName));
			this.AddSentence(new FRVAL("DeployPackageNamespace", strDeployPackageNamespace));
			this.AddSentence(new FRVAL("DeployPackagePackageVersion", strDeployPackagePackageVersion));
			this.AddSentence(new FRVAL("DeployPackageServerVersion", strDeployPackageServerVersion));
			this.AddSentence(new FRVAL("WebRequestResponseTimeout", iWebRequestResponseTimeout));

			// The temp download path is an optional parameter.
			if(strTempDownloadPath != null)
			{
				this.AddSentence(new FRVAL("TempDownloadPath", strTempDownloadPath));
			}
			this.AddSentence(new FRVAL("EndDownloadStep", "End"));
		}

		/// <summary>
		/// Creates and adds the deploy step to uninstall a deploy package.
		/// </summary>
		public void AddUninstallDeployPackage(int iDeployPackageID)
		{
			// The ID is sent without any range check, unlike the package command builders.
			this.AddSentence(new FRVAL("UninstallDeployPackage", iDeployPackageID));
		}

		/// <summary>
		/// Creates and adds the deploy step to upgrade a deploy package.
		/// </summary>
		public void AddUpgradeDeployPackage(int iDeployPackageID)
		{
			this.AddSentence(new FRVAL("UpgradeDeployPackage", iDeployPackageID));
		}
	}
}
