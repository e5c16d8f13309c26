/*
 * Lists, starts and stops IIS 7 sites and manages their application pools, applications, virtual
 * directories, MIME maps and default documents through Microsoft.Web.Administration. Each public
 * method opens its own ServerManager in a using block, finds its target by name, changes it and
 * calls CommitChanges before the manager is disposed; apart from the static logger, nothing is
 * shared between calls. Methods that take siteOrId first pass it through ResolveSiteOrId, which
 * turns a numeric id into a site name by way of GetSiteById and GetWebSites. Most errors are
 * caught and logged, and the caller gets false or null.
 */
using System;
using System.Collections.Generic;
using Microsoft.Web.Administration;
using Privitix.Diagnostics;
using WebSite = Privitix.Diagnostics.IISInfo.WebSite;
using NLog;
using System.IO;

namespace Privitix.Sys
{
    /// <summary>
    /// Holds no instance state, so calls are independent. A change made in one call is saved by
    /// that call's own CommitChanges and is not seen as pending state by any other call.
    /// </summary>
    public class IIS7 : IIS
    {
        /// <summary>
        /// Static so that the static AddMimeTypes and SetDefaultDocuments can log through the same
        /// logger as the instance methods.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds one WebSite per configured site. An exception anywhere outside the binding block
        /// ends the loop, and the sites gathered so far are returned. The list is never null and
        /// may be empty.
        /// </summary>
        public IList<WebSite> GetWebSites()
        {
            m_nlog.Trace("Listing Web Sites IIS7");
            // Used only to build MetabasePath, never to connect, since ServerManager here always
            // opens the local configuration.
            string hostname = "localhost";
            List<WebSite> websites = new List<WebSite>();
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    foreach (Site site in serverManager.Sites)
                    {
                        WebSite uwSite = new WebSite();
                        // Site, SiteName and SiteID all hold the site name and not the numeric id.
                        // ResolveSiteOrId returns SiteID so that callers can index
                        // serverManager.Sites by name.
                        uwSite.Site = site.Name;
                        uwSite.SiteName = site.Name;

                        // Reads the root virtual directory of the root application and expands
                        // %VAR% references. For example, %SystemDrive%\inetpub\wwwroot becomes
                        // C:\inetpub\wwwroot when SystemDrive is C:. This line sits outside the
                        // inner try, so a failure here stops the whole listing.
                        uwSite.PhysicalPath = Environment.ExpandEnvironmentVariables(site.Applications["/"].VirtualDirectories["/"].PhysicalPath);
                        uwSite.SiteID = site.Name;
                        uwSite.MetabasePath = string.Format("IIS://{0}/w3svc/{1}/root", hostname, site.Id);
                        if (site.Bindings.Count > 0)
                        {
                            try
                            {
                                // Only the first binding is used to form RootUrl. Any other
                                // bindings are ignored.
                                Binding binding = site.Bindings[0];
                                string host = null;
                                // Host is chosen in order: an explicit host header, then
                                // "localhost" for an all-addresses binding such as "*:8080:", then
                                // the endpoint's IP address.
                                if (binding.Host != "")
                                {
                                    host = binding.Host;
                                }
                                else if (binding.BindingInformation.StartsWith("*:"))
                                {
                                    host = "localhost";
                                }
                                else
                                {
                                    host = binding.EndPoint.Address.ToString();
                                }
                                uwSite.RootUrl = string.Format("{0}://{1}{2}", binding.Protocol, host, binding.EndPoint.Port == 80 ? "" : ":" + binding.EndPoint.Port.ToString());
                            }
                            catch (Exception ex)
                            {
                                // A failure while reading the binding only replaces RootUrl with
                                // the fallback, so the site is still added to the list.
                                m_nlog.ErrorException("Error when extracting site binding information. Fallback to localhost..", ex);
                                uwSite.RootUrl = "http://localhost";
                            }
                        }
                        else
                        {
                            uwSite.RootUrl = "http://localhost";
                        }
                        websites.Add(uwSite);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error when listing web sites", ex);
            }

            return websites;
        }


        /// <summary>
        /// Lists every site again on each call and returns the first one whose MetabasePath yields
        /// the given id. Returns null when none matches.
        /// </summary>
        public WebSite? GetSiteById(int id)
        {
            foreach (WebSite w in GetWebSites())
            {
                if (IISInfo.GetSiteID(w.MetabasePath) == id)
                    return w;
            }

            return null;
        }

        /// <summary>
        /// A numeric string is always tried as an id first. "3" becomes the name of the site with
        /// id 3, and if no such site exists "3" is returned unchanged and then looked up as a name.
        /// A non-numeric input, including null, is returned as it is.
        /// </summary>
        public string ResolveSiteOrId(string siteOrId)
        {
            // The initial -1 is overwritten by TryParse whether or not parsing succeeds.
            int id = -1;
            if (int.TryParse(siteOrId, out id))
            {
                WebSite? site = GetSiteById(id);
                if (site.HasValue)
                {
                    return site.Value.SiteID;
                }
                return siteOrId;
            }
            else
                return siteOrId;

        }

        /// <summary>
        /// Returns true only when the site exists and both Start and CommitChanges succeed. A
        /// missing site is logged and gives false.
        /// </summary>
        public bool StartSite(string siteOrId)
        {
            try
            {
                string siteName = ResolveSiteOrId(siteOrId);
                using (ServerManager serverManager = new ServerManager())
                {
                    // The name indexer yields null for an unknown name, which the next check turns
                    // into a logged false instead of an exception.
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                        s.Start();
                        serverManager.CommitChanges();
                        return true;
                    }
                    else
                    {
                        m_nlog.Error("Starting site \"{0}\" that doesn't exist", siteName);
                    }
                }

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error when starting site", ex);
            }
            return false;
        }

        /// <summary>
        /// Works the same way as StartSite, except that it calls Stop on the site.
        /// </summary>
        public bool StopSite(string siteOrId)
        {
            try
            {
                string siteName = ResolveSiteOrId(siteOrId);
                using (ServerManager serverManager = new ServerManager())
                {
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                        s.Stop();
                        serverManager.CommitChanges();
                        return true;
                    }
                    else
                    {
                        m_nlog.Error("Stopping site \"{0}\" that doesn't exist", siteName);
                    }
                }

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error when stopping site", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a new pool is created. If the pool already exists, only an info
        /// entry is logged and the result is false, just as it is on error.
        /// </summary>
        public bool CreateAppPool(string appPoolName)
        {
            m_nlog.Trace("Creating application pool: {0}", appPoolName);
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    ApplicationPool ap = serverManager.ApplicationPools[appPoolName];
                    if (ap == null)
                    {
                        ap = serverManager.ApplicationPools.Add(appPoolName);
                        // Sets the pool explicitly to run as a 64-bit process on 64-bit Windows,
                        // rather than leaving the setting to server defaults.
                        ap.Enable32BitAppOnWin64 = false;
                        serverManager.CommitChanges();
                        return true;
                    }
                    else
                    {
                        m_nlog.Info("Application pool \"{0}\" already exists", appPoolName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error creating IIS7 application pool", ex);
            }
            return false;
        }

        public string GetAppPoolIdentity(string appPoolName)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    ApplicationPool ap = serverManager.ApplicationPools[appPoolName];
                    if (ap != null)
                    {
                        // Maps the built-in identity types to their account names. Any other type,
                        // such as ApplicationPoolIdentity, falls to the default branch, which logs
                        // and returns null.
                        switch (ap.ProcessModel.IdentityType)
                        {
                            case ProcessModelIdentityType.LocalSystem:
                                // The escaped backslash yields the single-backslash account name
                                // NT AUTHORITY\SYSTEM.
                                return "NT AUTHORITY\\SYSTEM";
                            case ProcessModelIdentityType.LocalService:
                                return "NT AUTHORITY\\LOCAL SERVICE";
                            case ProcessModelIdentityType.NetworkService:
                                return "NT AUTHORITY\\NETWORK SERVICE";
                            case ProcessModelIdentityType.SpecificUser:
                                return ap.ProcessModel.UserName;
                            default:
                                m_nlog.Error("Unknown identity type for application pool '{0}'", appPoolName);
                                return null;
                        }
                    }
                    else
                    {
                        m_nlog.Error("Application pool '{0}' not found", appPoolName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error getting application pool identity", ex);
            }
            return null;
        }

        /// <summary>
        /// Switches the pool to SpecificUser and writes both credentials, saving all three settings
        /// in one commit. A missing pool gives false.
        /// </summary>
        public bool SetAppPoolIdentity(string appPoolName, string userName, string password)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    ApplicationPool ap = serverManager.ApplicationPools[appPoolName];
                    if (ap != null)
                    {
                        ap.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                        ap.ProcessModel.UserName = userName;
                        ap.ProcessModel.Password = password;
                        serverManager.CommitChanges();
                        return true;
                    }
                    else
                    {
                        m_nlog.Error("Application pool '{0}' not found", appPoolName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error setting application pool identity", ex);
            }

            return false;
        }

        /// <summary>
        /// Unlike the other setters, this one returns false only when an exception occurs. A
        /// missing pool is logged but still returns true.
        /// </summary>
        public bool SetAppPoolIdentityNetworkService(string appPoolName)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    ApplicationPool ap = serverManager.ApplicationPools[appPoolName];
                    if (ap != null)
                    {
                        ap.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
                        serverManager.CommitChanges();
                    }
                    else
                    {
                        m_nlog.Error("Application pool '{0}' not found", appPoolName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Failed to set application pool identity", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the pool and commits. An unknown name is logged and gives false.
        /// </summary>
        public bool DeleteAppPool(string appPoolName)
        {
            m_nlog.Trace("Deleting application pool: {0}", appPoolName);
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    ApplicationPool ap = serverManager.ApplicationPools[appPoolName];
                    if (ap != null)
                    {
                        serverManager.ApplicationPools.Remove(ap);
                        serverManager.CommitChanges();
                        return true;
                    }
                    else
                    {
                        m_nlog.Error("Deleting application pool \"{0}\" already exists", appPoolName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error deleting IIS7 application pool", ex);
            }
            return false;
        }

        /// <summary>
        /// Each pair maps an extension (Key) to a MIME type (Value), for example ".json" to
        /// "application/json". The entries go into the staticContent section of the site's root web
        /// configuration.
        /// </summary>
        public static bool AddMimeTypes(string siteName, string appName, IEnumerable<KeyValuePair<string, string>> mimeTypes)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    Microsoft.Web.Administration.Configuration config = serverManager.GetWebConfiguration(siteName);
                    ConfigurationSection mimeTypesSection = config.GetSection("system.webServer/staticContent");
                    ConfigurationElementCollection mimeTypesCollection = mimeTypesSection.GetCollection();
                    foreach (KeyValuePair<string, string> mimeType in mimeTypes)
                    {
                        ConfigurationElement mimeTypeElement = mimeTypesCollection.CreateElement("mimeMap");
                        // An entry whose assignment or Add throws is logged as a warning and
                        // skipped. The remaining entries are still committed, and the method still
                        // returns true.
                        try
                        {
                            mimeTypeElement["fileExtension"] = mimeType.Key;
                            mimeTypeElement["mimeType"] = mimeType.Value;
                            mimeTypesCollection.Add(mimeTypeElement);
                        }
                        catch (Exception ex)
                        {
                            m_nlog.WarnException("Exception adding mime-type", ex);
                        }
                    }

                    serverManager.CommitChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error setting mime type", ex);
            }
            return false;
        }

        /// <summary>
        /// Turns the defaultDocument feature on and adds each given file to its files collection in
        /// one commit.
        /// </summary>
        public static bool SetDefaultDocuments(string siteName, string appName, IEnumerable<string> defaultDocuments)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    Microsoft.Web.Administration.Configuration config = serverManager.GetWebConfiguration(siteName);
                    ConfigurationSection defaultDocumentSection = config.GetSection("system.webServer/defaultDocument");
                    defaultDocumentSection["enabled"] = true;
                    ConfigurationElementCollection defaultDocumentsCollection = defaultDocumentSection.GetCollection("files");
                    foreach (string doc in defaultDocuments)
                    {
                        ConfigurationElement fileElement = defaultDocumentsCollection.CreateElement("add");
                        try
                        {
                            fileElement["value"] = doc;
                            // Each document is inserted at index 0, so the input order ends up
                            // reversed ahead of existing entries. Given ["index.html",
                            // "default.aspx"], default.aspx ends up first and index.html second.
                            defaultDocumentsCollection.AddAt(0, fileElement);
                        }
                        catch (Exception ex)
                        {
                            // As with MIME types, a document that fails to add is skipped with a
                            // warning. The method still returns true if the commit succeeds.
                            m_nlog.WarnException("Exception when adding default document", ex);
                        }
                    }

                    serverManager.CommitChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error setting default documents", ex);
            }
            return false;
        }

        /// <summary>
        /// Replaces the physical path of the site's root virtual directory without expanding or
        /// checking it. An unknown site returns false with no log entry.
        /// </summary>
        public bool SetSiteRootPath(string siteOrId, string physicalPath)
        {
            try
            {
                string siteName = ResolveSiteOrId(siteOrId);

                using (ServerManager serverManager = new ServerManager())
                {
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                        Application app = s.Applications["/"];
                        VirtualDirectory vdir = app.VirtualDirectories["/"];
                        vdir.PhysicalPath = physicalPath;
                        serverManager.CommitChanges();
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error setting site root path", ex);
            }
            return false;
        }

        /// <summary>
        /// The path always ends up with a leading slash and no trailing slash. "v1" becomes "/v1",
        /// "v1/" becomes "/v1", and "/" becomes "" because TrimEnd strips every trailing slash.
        /// </summary>
        public Application CreateApplication(string siteName, string appName, string path, string physicalPath)
        {
            if (!path.StartsWith("/"))
                path = "/" + path;
            if (path.EndsWith("/"))
                path = path.TrimEnd('/');
            try
            {
                Application app = null;
                using (ServerManager serverManager = new ServerManager())
                {
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                        // Looks up an existing application at "/" + appName. If it is found, it is
                        // returned as it is, with nothing committed.
                        app = s.Applications["/" + appName];
                        if (app == null)
                        {
                            // Adds the application at "/" + appName + path. With appName "shop"
                            // and path "v1" that is "/shop/v1", and with path "/" it is "/shop".
                            app = s.Applications.Add("/" + appName + path, physicalPath);
                            serverManager.CommitChanges();
                        }
                        else
                        {
                            m_nlog.Info("Application \"{0}\" already exists when creating IIS7 App", appName);
                        }
                    }
                    else
                    {
                        m_nlog.Error("Site \"{0}\" not found when creating IIS7 App \"{1}\"", siteName, appName);
                    }
                }
                // Returns null when the site is missing. Otherwise it returns the found or new
                // Application, which belongs to the ServerManager already disposed by the using
                // block.
                return app;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error creating IIS7 App " + appName, ex);
            }
            return null;
        }

        /// <summary>
        /// Creates the application "/" + appName when it is absent, or else adds a virtual
        /// directory under the existing one. Both changes are saved by a single commit.
        /// </summary>
        public bool CreateVirtualDirectory(string siteOrId, string appName, string path, string physicalPath)
        {
            if (!path.StartsWith("/"))
                path = "/" + path;
            // The Length check keeps a lone "/" as the root path instead of trimming it to an
            // empty string, which CreateApplication would do.
            if (path.Length > 1 && path.EndsWith("/"))
                path = path.TrimEnd('/');
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                   
                    // For a numeric siteOrId, this lists sites with further ServerManager
                    // instances while this one is still open.
                    string siteName = ResolveSiteOrId(siteOrId);
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                            Application app = s.Applications["/" + appName];
                            if (app == null)
                            {
                                // The application is added to this instance at "/" + appName, and
                                // a non-root path becomes a virtual directory under it. The later
                                // CommitChanges saves both together.
                                app = s.Applications.Add("/" + appName, physicalPath);
                                // A root path needs no extra entry, because adding an application
                                // already gives it a root virtual directory at physicalPath.
                                if (path != "/")
                                    app.VirtualDirectories.Add(path, physicalPath);
                            }
                            else
                            {
                                // Here the application already exists, so only the virtual
                                // directory at path is added, pointing at physicalPath.
                                VirtualDirectory vdir = app.VirtualDirectories.Add(path, physicalPath);
                            }

                        if (app == null)
                        {
                            m_nlog.Error("Application \"{0}\" not found when creating IIS7 VDIR", appName);
                        }
                        else
                        {
                            serverManager.CommitChanges();
                            return true;
                        }
                    }
                    else
                    {
                        m_nlog.Error("Site \"{0}\" not found when creating IIS7 VDIR", siteName);

                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error creating IIS7 Virtual Directory", ex);
            }
            return false;
        }

        /// <summary>
        /// Paths are normalised the same way as in CreateVirtualDirectory, so "/" names the
        /// application's root virtual directory.
        /// </summary>
        public bool DeleteVirtualDirectory(string siteOrId, string appName, string path)
        {
            if (!path.StartsWith("/"))
                path = "/" + path;
            if (path.Length > 1 && path.EndsWith("/"))
                path = path.TrimEnd('/');
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    string siteName = ResolveSiteOrId(siteOrId);
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                        Application app = s.Applications["/" + appName];
                        if (app != null)
                        {
                            // The lookup uses the normalised path. "sub/" and "/sub" therefore
                            // both find the virtual directory "/sub".
                            VirtualDirectory vdir = app.VirtualDirectories[path];
                            if (vdir != null)
                            {
                                app.VirtualDirectories.Remove(vdir);

                                // Deleting the root virtual directory also removes the application
                                // itself. Both removals are saved in one commit.
                                if (path == "/")
                                {
                                    // Delete application as well..
                                    s.Applications.Remove(app);
                                }
                                serverManager.CommitChanges();
                                return true;
                            }
                            else
                            {
                                m_nlog.Error("VDIR \"{0}\" not found when deleting IIS7 VDIR", path);
                            }
                        }
                        else
                        {
                            m_nlog.Error("Application \"{0}\" not found when deleting IIS7 VDIR", appName);
                        }
                    }
                    else
                    {
                        m_nlog.Error("Site \"{0}\" not found when deleting IIS7 VDIR", siteName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error creating IIS7 Virtual Directory", ex);
            }
            return false;
        }


        /// <summary>
        /// Points the application "/" + appName at the named pool. An empty appName selects the
        /// site's root application "/". The pool name is not checked against ApplicationPools here.
        /// </summary>
        public bool AssignVDirToAppPool(string siteOrId, string appName, string appPoolName)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    string siteName = ResolveSiteOrId(siteOrId);
                    Site s = serverManager.Sites[siteName];
                    if (s != null)
                    {
                        Application app = s.Applications["/" + appName];
                        if (app != null)
                        {
                            // The new pool setting takes effect only after the commit below, and
                            // the method returns true only when that commit succeeds.
                            app.ApplicationPoolName = appPoolName;
                            serverManager.CommitChanges();
                            return true;
                        }
                        else
                        {
                            // A missing application or site is logged as a warning rather than an
                            // error, and the method returns false.
                            m_nlog.Warn("Trying to assign application pool to application that doesn't exist");
                        }
                    }
                    else
                    {
                        m_nlog.Warn("Trying to assign application pool to site that doesn't exist");
                    }


                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error assigning application to app-pool", ex);
            }

            return false;
        }

    }
}
