using System;

using Privitix.Nmea;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command installs a deploy package.
	/// </summary>
	public class InstallDeployPackageCmdBuilder : ExecuteDeployOperationsCmdBaseBuilder
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="route">Route to use when sending the commmand.</param>
		/// <param name="iDeployPackageID">Deploy package ID.</param>
		public InstallDeployPackageCmdBuilder(Privitix.Nmea.ROUTE route, int iDeployPackageID)
			: base ( route/*route*/, iDeployPackageID /*deploy package ID*/, "_InstallDeployPackage"/*command name*/ )
		{
			// An ID of zero or less is rejected here, after the base constructor has already added
			// it as a sentence.
			if(iDeployPackageID <= 0)
			{
				throw new ArgumentException("_InstallDeployPackage command must specify a deploy package.");
			}
		}
	}
}
