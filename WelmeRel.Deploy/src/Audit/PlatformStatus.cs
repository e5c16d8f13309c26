#region Using Directives
using System;
using Microsoft.Win32;
#endregion

namespace WelmeRel.Deploy.Audit
{
	/// <summary>
	/// Asserts the platform status required by a deploy package.
	/// </summary>
	public class PlatformStatus
	{
		#region Static Methods

		/// <summary>
		/// Assert the platform status for a distribution specified in a repository deploy package.
		/// </summary>
		/// <param name="bag">The repository deploy package distribution data.</param>
		/// <param name="dashboard">The platform status dashboard.</param>
		public static void AssertPlatformStatus(RepositoryDeployPackageBag bag,
		                                        IPlatformStatusDashboard dashboard)
		{			
			// Each comma-separated entry is passed as it stands, with no trimming, so "A, B" asks
			// the dashboard for " B".
			string[] astrPlatformRequirementsStatus = m_parsePlatformStatusRequirements(bag.PlatformDependencies);			
			foreach(string strComponent in astrPlatformRequirementsStatus)
			{
				// The return value is ignored; a failing component is expected to throw, which
				// aborts the loop at the first failure.
				dashboard.AssertComponentStatus(strComponent);
			}
		}

		private static string[] m_parsePlatformStatusRequirements(string strComponents)
		{
			// A null or empty value means no requirements, so nothing is asserted.
			return String.IsNullOrEmpty(strComponents) ? new string[0] : strComponents.Split(',');
		}
		
		#endregion
	}
}
