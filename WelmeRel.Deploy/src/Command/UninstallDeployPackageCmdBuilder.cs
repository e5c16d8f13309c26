using System;

using Privitix.Nmea;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command uninstalls a deploy package.
	/// </summary>	
	public class UninstallDeployPackageCmdBuilder : ExecuteDeployOperationsCmdBaseBuilder
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="route">Route to use when sending the commmand.</param>
		/// <param name="iDeployPackageID">Deploy package ID.</param>
		public UninstallDeployPackageCmdBuilder(Privitix.Nmea.ROUTE route, int iDeployPackageID)
			: base ( route/*route*/, iDeployPackageID /*deploy package ID*/, "_UninstallDeployPackage"/*command name*/ )
		{
			// An ID of zero or less is rejected here, after the base constructor has already added
			// it as a sentence.
			if(iDeployPackageID <= 0)
			{
				throw new ArgumentException("_UninstallDeployPackage command must specify a deploy package.");
			}
		}
	}
}
