using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Privitix.Web.Script.Plugin.DAO;
using NLog;

namespace Privitix.Web.Script.Plugin
{
    /// <summary>
    /// Manages the registered script plugins (table script_plugin and its pages, files and services):
    /// lists them and registers the ones found on disk (the XML files with a ScriptPlugin element under
    /// the script plugins folder).
    /// </summary>
    public class PluginManager
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Physical folder of each virtual folder scanned by this instance.
        /// </summary>
        private Dictionary<string, string> m_dicScannedFolders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Every plugin that is not deleted, with its pages, files and services.
        /// </summary>
        public ScriptPluginBag[] GetPlugins()
        {
            return GetPlugins(false);
        }

        /// <summary>
        /// Every plugin, the deleted ones too when bIncludeDeleted, with its pages, files and services.
        /// </summary>
        public ScriptPluginBag[] GetPlugins(bool bIncludeDeleted)
        {
            return new ScriptPluginReaderDAO().GetPlugins(bIncludeDeleted);
        }

        /// <summary>
        /// Registers (adds or re-registers) every plugin XML file under the folder, subfolders included.
        /// A file's virtual path is the virtual folder plus its path below the folder. XML files without
        /// a ScriptPlugin element are skipped.
        /// </summary>
        public void ScanFolder(string strAbsoluteDirectoryPath, string strVirtualDirectoryPath)
        {
            m_nlog.Trace("Enter strAbsoluteDirectoryPath = {0}, strVirtualDirectoryPath = {1}", strAbsoluteDirectoryPath, strVirtualDirectoryPath);

            string strVirtualRoot = strVirtualDirectoryPath.TrimEnd('/', '\\');
            m_dicScannedFolders[strVirtualRoot] = strAbsoluteDirectoryPath;

            if (!System.IO.Directory.Exists(strAbsoluteDirectoryPath))
            {
                m_nlog.Warn("Script plugin folder {0} does not exist", strAbsoluteDirectoryPath);
                return;
            }

            string strRoot = Path.GetFullPath(strAbsoluteDirectoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            foreach (string strXmlFile in System.IO.Directory.GetFiles(strRoot, "*.xml", SearchOption.AllDirectories))
            {
                string strRelativeDir = Path.GetDirectoryName(Path.GetFullPath(strXmlFile)).Substring(strRoot.Length).Replace('\\', '/');
                ScriptPluginBag pluginBag = null;
                try
                {
                    pluginBag = ConfigParser.ParsePlugin(strXmlFile, strVirtualRoot + strRelativeDir);
                }
                catch (InvalidDataException e)
                {
                    m_nlog.Info("{0} is not a script plugin configuration: {1}", strXmlFile, e.Message);
                    continue;
                }

                new ScriptPluginWriterDAO().RegisterPlugin(pluginBag);
                m_nlog.Info("Registered script plugin {0} from {1}", pluginBag.Name, pluginBag.VirtualFilePath);
            }

            m_nlog.Trace("Exit");
        }

        /// <summary>
        /// Marks as deleted every registered plugin under the virtual folder whose XML file no longer
        /// exists. The virtual folder is mapped through the folder a ScanFolder call of this instance gave
        /// for it, else through the hosting web application.
        /// </summary>
        public void CheckDeletedPlugins(string strVirtualDirectoryPath)
        {
            m_nlog.Trace("Enter strVirtualDirectoryPath = {0}", strVirtualDirectoryPath);

            string strVirtualRoot = strVirtualDirectoryPath.TrimEnd('/', '\\');
            string strAbsoluteRoot = null;
            if (!m_dicScannedFolders.TryGetValue(strVirtualRoot, out strAbsoluteRoot))
            {
                strAbsoluteRoot = System.Web.Hosting.HostingEnvironment.MapPath(strVirtualRoot);
            }
            if (strAbsoluteRoot == null)
            {
                throw new InvalidOperationException(string.Format("Can not map the virtual folder {0} to a physical folder; scan it first", strVirtualDirectoryPath));
            }

            foreach (ScriptPluginBag pluginBag in GetPlugins(false))
            {
                string strPath = pluginBag.VirtualFilePath;
                if (strPath == null || !strPath.StartsWith(strVirtualRoot + "/", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                string strFile = Path.Combine(strAbsoluteRoot, strPath.Substring(strVirtualRoot.Length + 1).Replace('/', Path.DirectorySeparatorChar));
                if (!File.Exists(strFile))
                {
                    m_nlog.Info("Script plugin {0} is gone ({1}): marked as deleted", pluginBag.Name, strFile);
                    new ScriptPluginWriterDAO().MarkPluginsAsDeleted(strPath);
                }
            }

            m_nlog.Trace("Exit");
        }

        /// <summary>
        /// The map plugins (MapPluginReader: category "Map" or "Map provider") that the session may use
        /// in the application (privilege _UseMapPlugin).
        /// </summary>
        public IEnumerable<ScriptPluginBag> GetMapPlugins(int iApplicationID, Privitix.Directory.Session session)
        {
            foreach (IBORepresentation plugin in new Privitix.Directory.Security.AuthorizedReader<IBORepresentation>().Read(
                new MapPluginReader().GetByApplication(iApplicationID), session, "_UseMapPlugin"))
            {
                ScriptPluginBag pluginBag = plugin as ScriptPluginBag;
                if (pluginBag != null)
                    yield return pluginBag;
            }
        }

        /// <summary>
        /// IncludeScriptPlugin for the page the request names (the file name of its path, e.g. VehicleTracker.aspx).
        /// </summary>
        public void IncludeScriptPlugin(int iApplicationID, System.Web.HttpContext context, Privitix.Directory.Session session)
        {
            IncludeScriptPlugin(iApplicationID, context, session, VirtualPathUtility.GetFileName(context.Request.FilePath));
        }

        /// <summary>
        /// Adds to the page handling the request the script and style files of the plugins the session may
        /// use in the application (privilege _UsePlugin) that declare a ScriptPage for the application's
        /// type and strPageName; plugins and their files in load order, each file once.
        /// </summary>
        public void IncludeScriptPlugin(int iApplicationID, System.Web.HttpContext context, Privitix.Directory.Session session, string strPageName)
        {
            System.Web.UI.Page page = context.Handler as System.Web.UI.Page;
            if (page == null)
            {
                throw new InvalidOperationException("Script plugins can only be included in a page");
            }

            Privitix.Directory.Application application = session.ApplicationID == iApplicationID
                ? session.Application
                : Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", iApplicationID) as Privitix.Directory.Application;
            string strApplicationBoType = application == null ? null : application.BOType;

            List<ScriptPluginBag> lstPlugins = new List<ScriptPluginBag>();
            foreach (IBORepresentation plugin in new Privitix.Directory.Security.AuthorizedReader<IBORepresentation>().Read(
                new ScriptPluginReader().GetByApplication(iApplicationID), session, "_UsePlugin"))
            {
                ScriptPluginBag pluginBag = plugin as ScriptPluginBag;
                if (pluginBag != null && m_HasPage(pluginBag, strApplicationBoType, strPageName))
                    lstPlugins.Add(pluginBag);
            }
            lstPlugins.Sort((a, b) => a.LoadOrder.CompareTo(b.LoadOrder));

            foreach (ScriptPluginBag pluginBag in lstPlugins)
            {
                List<ScriptFileBag> lstFiles = new List<ScriptFileBag>(pluginBag.Files ?? new ScriptFileBag[0]);
                lstFiles.Sort((a, b) => a.LoadOrder.CompareTo(b.LoadOrder));
                foreach (ScriptFileBag file in lstFiles)
                {
                    if (string.IsNullOrEmpty(file.Url))
                        continue;

                    string strUrl = file.Url.StartsWith("~") ? VirtualPathUtility.ToAbsolute(file.Url) : file.Url;
                    string strKey = "ScriptPlugin:" + strUrl;
                    bool bStyle = string.Equals(file.Language, "css", StringComparison.InvariantCultureIgnoreCase)
                        || strUrl.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase);
                    if (bStyle)
                    {
                        if (!page.ClientScript.IsClientScriptBlockRegistered(typeof(PluginManager), strKey))
                        {
                            page.ClientScript.RegisterClientScriptBlock(typeof(PluginManager), strKey,
                                string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />\n", HttpUtility.HtmlAttributeEncode(strUrl)), false);
                        }
                    }
                    else if (!page.ClientScript.IsClientScriptIncludeRegistered(typeof(PluginManager), strKey))
                    {
                        page.ClientScript.RegisterClientScriptInclude(typeof(PluginManager), strKey, strUrl);
                    }
                }
                m_nlog.Debug("Included script plugin {0} in {1}", pluginBag.Name, strPageName);
            }
        }

        /// <summary>
        /// True when one of the plugin's pages names the application type and the page (an empty value matches any).
        /// </summary>
        private static bool m_HasPage(ScriptPluginBag pluginBag, string strApplicationBoType, string strPageName)
        {
            if (pluginBag.Pages == null)
                return false;
            foreach (ScriptPageBag pageBag in pluginBag.Pages)
            {
                bool bApplication = string.IsNullOrEmpty(pageBag.ApplicationBoType) || pageBag.ApplicationBoType == strApplicationBoType;
                bool bPage = string.IsNullOrEmpty(pageBag.PageName) || string.Equals(pageBag.PageName, strPageName, StringComparison.InvariantCultureIgnoreCase);
                if (bApplication && bPage)
                    return true;
            }
            return false;
        }
    }
}
