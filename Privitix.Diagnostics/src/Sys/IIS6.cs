/*
 * Implements the IIS contract for IIS 6 by turning each request into a call on the static IISInfo
 * helpers against the local machine. Site operations parse the numeric site id, build a metabase
 * path from it and hand that path to IISInfo. Most operations catch any exception, log it through
 * the shared logger and report failure as false. Listing sites and the application pool identity
 * calls pass exceptions straight through.
 */
using System;
using System.Collections.Generic;

using Privitix.Diagnostics;

namespace Privitix.Sys
{
	public class IIS6 : IIS
	{
		/// <summary>
		/// One static logger is shared by every instance of the class.
		/// </summary>
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public IList<IISInfo.WebSite> GetWebSites()
		{
			return IISInfo.GetWebSites("localhost");
		}

		#region IIIS interface
		public bool StartSite(string siteOrId)
		{
			m_nlog.Info("Starting site: {0}", siteOrId);

			try
			{
				// siteOrId must hold a numeric id, for example "1" gives 1; a site name makes
				// int.Parse throw, and the catch below turns that into false.
				int iSiteId = int.Parse(siteOrId);
				string strPath = IISInfo.BuildMetabasePath(iSiteId, "");

				IISInfo.StartSite(strPath);
				return true;
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when starting site", ex);
			}

			// Reached only after the exception has been logged.
			return false;
		}

		public bool StopSite(string siteOrId)
		{
			m_nlog.Info("Stopping site: {0}", siteOrId);

			try
			{
				int iSiteId = int.Parse(siteOrId);
				string strPath = IISInfo.BuildMetabasePath(iSiteId, "");

				IISInfo.StopSite(strPath);
				return true;
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when stopping site", ex);
			}

			return false;
		}

		public bool CreateAppPool(string appPoolName)
		{
			try
			{
				// The helper's own result passes through; only a thrown exception becomes false.
				return IISInfo.CreateAppPool(appPoolName);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when creating application pool", ex);
			}

			return false;
		}

		public bool DeleteAppPool(string appPoolName)
		{
			try
			{
				return IISInfo.DeleteAppPool(appPoolName);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when deleting application pool", ex);
			}

			return false;
		}

		public bool CreateVirtualDirectory(string siteOrId, string appName, string path, string physicalPath)
		{
			try
			{
				int iSiteId = int.Parse(siteOrId);
				// appName and path are joined with no separator added, so "app" plus "/img" gives
				// "app/img"; path must carry its own leading slash.
				string strPath = IISInfo.BuildMetabasePath("localhost", iSiteId, appName + path);

				return IISInfo.CreateVirtualDirectory(strPath, physicalPath);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when creating virtual directory", ex);
			}

			return false;
		}

		public bool DeleteVirtualDirectory(string siteOrId, string appName, string path)
		{
			try
			{
				int iSiteId = int.Parse(siteOrId);
				string strPath = IISInfo.BuildMetabasePath("localhost", iSiteId, appName + path);

				return IISInfo.DeleteVirtualDirectory(strPath);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when deleting virtual directory", ex);
			}

			return false;
		}

		public bool AssignVDirToAppPool(string siteOrId, string appName, string appPoolName)
		{
			try
			{
				int iSiteId = int.Parse(siteOrId);
				// Only appName forms the path, so the pool is assigned at the application level,
				// not to a nested directory.
				string strPath = IISInfo.BuildMetabasePath("localhost", iSiteId, appName);

				return IISInfo.AssignVDirToAppPool(strPath, appPoolName);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when assigning virtual directory to application pool", ex);
			}

			return false;
		}

		/// <summary>
		/// None of the three identity methods has a try/catch, so IISInfo exceptions reach the
		/// caller.
		/// </summary>
		public string GetAppPoolIdentity(string appPoolName)
		{
			return IISInfo.GetApplicationPoolIdentity(appPoolName);
		}

		public bool SetAppPoolIdentity(string appPoolName, string userName, string password)
		{
			return IISInfo.SetApplicationPoolIdentity(appPoolName, userName, password);
		}

		public bool SetAppPoolIdentityNetworkService(string strAppPoolName)
		{
			return IISInfo.SetAppPoolIdentityNetworkService(strAppPoolName);
		}

		public bool SetSiteRootPath(string siteOrId, string physicalPath)
		{
			try
			{
				int iSiteId = int.Parse(siteOrId);
				// Builds the site's root path from the id, not a path under the site.
				string strPath = IISInfo.BuildRootMetabasePath("localhost", iSiteId);

				return IISInfo.SetRootPath(strPath, physicalPath);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error when setting site root path", ex);
			}

			return false;
		}

		#endregion

	}
}
