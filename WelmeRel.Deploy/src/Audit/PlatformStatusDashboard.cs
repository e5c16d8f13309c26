using Microsoft.Win32;

namespace WelmeRel.Deploy.Audit
{
	/// <summary>
	/// Class for checking the service status in the platform when deploying packages.
	/// </summary>
	public class PlatformStatusDashboard : IPlatformStatusDashboard
	{
		#region IPlatformStatusDashboard

		/// <see cref="WelmeRel.Deploy.Audit.IPlatformStatusDashboard.AssertComponentStatus"/>
		public bool AssertComponentStatus(string strComponent)
		{
			string strMessage = string.Format("{0} service is not active",
			                                  strComponent);
			// Always throws, whatever the component, so any package that lists a dependency fails
			// here; false is never returned.
			throw new WelmeRelDeployException(strMessage, strMessage);
		}
		#endregion
	}
}
