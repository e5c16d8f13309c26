using System.Collections.Generic;

using Privitix.Diagnostics;

namespace Privitix.Sys
{
	/// <summary>
	/// The installer's view of a web server: sites, application pools and virtual directories.
	/// IIS6 (metabase), IIS7 (023, ServerManager) and the installer's IIS Express one implement it.
	/// The bool methods report success.
	/// </summary>
	public interface IIS
	{
		IList<IISInfo.WebSite> GetWebSites();
		bool StartSite(string siteOrId);
		bool StopSite(string siteOrId);
		bool CreateAppPool(string appPoolName);
		bool DeleteAppPool(string appPoolName);
		bool CreateVirtualDirectory(string siteOrId, string appName, string path, string physicalPath);
		bool DeleteVirtualDirectory(string siteOrId, string appName, string path);
		bool AssignVDirToAppPool(string siteOrId, string appName, string appPoolName);
		string GetAppPoolIdentity(string appPoolName);
		bool SetAppPoolIdentityNetworkService(string appPoolName);
		bool SetSiteRootPath(string siteOrId, string physicalPath);
	}
}
