/*
 * Implements the IIS interface for an IIS Express setup without touching any web server
 * configuration. GetWebSites returns a list holding one fixed site entry. Each create, delete,
 * assign, set, start and stop method returns true whatever it is passed, and GetAppPoolIdentity
 * returns null.
 */
using System;
using System.Collections.Generic;
using Privitix.Sys;
using Privitix.Diagnostics;

namespace WelmeRel.ServerInstall
{
    public class IISExpressInterfaceImpl : IIS
    {
        #region IIS Members

        public IList<Privitix.Diagnostics.IISInfo.WebSite> GetWebSites()
        {
            IList<Privitix.Diagnostics.IISInfo.WebSite> oList = new List<Privitix.Diagnostics.IISInfo.WebSite>();

            Privitix.Diagnostics.IISInfo.WebSite oWeb = new Privitix.Diagnostics.IISInfo.WebSite();
            oWeb.Site = "WelmeRelServer (IIS Express)";
            // The chained assignment gives SiteName and SiteID the same string.
            oWeb.SiteName = oWeb.SiteID = "WelmeRelServer";
            // Expands to the root of the system drive, for example C:\ when %SystemDrive% is C:.
            oWeb.PhysicalPath = Environment.ExpandEnvironmentVariables("%SystemDrive%\\");
            oWeb.MetabasePath = "IISEXPRESS";
            oWeb.RootUrl = "http://localhost";

            oList.Add(oWeb);
            return oList;
        }

        /// <summary>
        /// Reports success without acting, so callers that check the result always carry on.
        /// </summary>
        public bool StartSite(string siteName)
        {
            return true;
        }

        public bool StopSite(string siteName)
        {
            return true;
        }

        public bool CreateAppPool(string appPoolName)
        {
            return true;
        }

        public bool DeleteAppPool(string appPoolName)
        {
            return true;
        }

        public bool CreateVirtualDirectory(string siteOrId, string appName, string path, string physicalPath)
        {
            return true;
        }

        public bool DeleteVirtualDirectory(string siteOrId, string appName, string path)
        {
            return true;
        }

        public bool AssignVDirToAppPool(string siteOrId, string appName, string appPoolName)
        {
            return true;
        }

        /// <summary>
        /// Null means no identity can be reported for any pool.
        /// </summary>
        public string GetAppPoolIdentity(string appPoolName)
        {
            return null;
        }

        public bool SetAppPoolIdentity(string appPoolName, string userName, string password)
        {
            return true;
        }

        public bool SetAppPoolIdentityNetworkService(string strAppPoolName)
        {
            return true;
        }

        public bool SetSiteRootPath(string siteOrId, string physicalPath)
        {
            return true;
        }

        #endregion
    }
}
