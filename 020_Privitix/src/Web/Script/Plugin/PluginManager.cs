using System;
using System.Collections.Generic;
using System.IO;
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
    }
}
