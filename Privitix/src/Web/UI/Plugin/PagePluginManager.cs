/*
 * Keeps the page_plugin table in step with plugin XML files on disk and loads plugin descriptions
 * back from the stored paths. ScanFolder walks a directory tree, deserializes every XML file that
 * has a PagePlugin root, and upserts it through PagePluginWriterDAO. It then reloads the table and
 * deletes rows whose file was neither found by the scan nor reported present by an optional
 * predicate. GetPlugins goes the other way: it reads virtual paths from the table, maps them to
 * physical files through the current HttpContext, and deserializes each one. Files that cannot be
 * read or parsed are logged and skipped. Plugin IDs always come from the table's page_plugin_id.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Web;

using Privitix.Web.UI.Plugin.DAO;

namespace Privitix.Web.UI.Plugin
{
    public class PagePluginManager
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lazy: nothing is read until the result is enumerated, and the context must still be
        /// usable then because MapPath runs per row.
        /// </summary>
        public IEnumerable<PagePlugin> GetPlugins(String strApplicationBOType, HttpContext context)
        {
            PagePluginWriterDAO pagePluginDao = new PagePluginWriterDAO();
            
            PagePlugin currPlugin = null;

            foreach (KeyValuePair<Int32, String> pInDB in pagePluginDao.GetPlugins(strApplicationBOType))
            {
                // Stored rows whose file is missing or invalid yield nothing, so the result can
                // have fewer items than the table has matching rows.
                currPlugin = PagePluginManager.LoadPlugin(context.Server.MapPath(pInDB.Value));
                if (currPlugin != null)
                {
                    currPlugin.ID = pInDB.Key;
                    yield return currPlugin;
                }

                currPlugin = null;
            }
        }

        public IEnumerable<PagePlugin> GetPlugins(HttpContext context)
        {
            PagePluginWriterDAO pagePluginDao = new PagePluginWriterDAO();
            
            PagePlugin currPlugin = null;

            foreach (KeyValuePair<Int32, String> pInDB in pagePluginDao.GetPlugins())
            {
                currPlugin = PagePluginManager.LoadPlugin(context.Server.MapPath(pInDB.Value));
                if (currPlugin != null)
                {
                    currPlugin.ID = pInDB.Key;
                    yield return currPlugin;
                }

                currPlugin = null;
            }
        }

        /// <summary>
        /// Returns null when the file cannot be opened or parsed, or when its root element is not
        /// one this serializer accepts; exceptions are logged rather than thrown.
        /// </summary>
        private static PagePlugin LoadPlugin(String strPhysicalPath)
        {
            PagePlugin currPlugin = null;
            try
            {
                using (FileStream stream = new FileStream(strPhysicalPath, FileMode.Open, FileAccess.Read))
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        // With no resolver, external DTDs and entities referenced by the file are
                        // not fetched.
                        reader.XmlResolver = null;
                        XmlSerializer serializer = new XmlSerializer(typeof(PagePlugin));

                        if (serializer.CanDeserialize(reader))
                        {
                            currPlugin = serializer.Deserialize(reader) as PagePlugin;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PagePluginManager.m_nlog.ErrorException(ex.GetType().ToString(), ex);
                PagePluginManager.m_nlog.Error("Could not load PagePlugin. Message: {0}", ex.Message);
            }
            
            return currPlugin;
        }

        
        /// <summary>
        /// The predicate maps each stored virtual path to disk, so a row whose file still exists is
        /// kept even if the scan missed it.
        /// </summary>
        public void ScanFolder(HttpContext context, String strVirtualPath)
        {
            String strFolder = context.Server.MapPath(strVirtualPath);
            ScanFolder(strFolder, strVirtualPath, delegate(String path) { return File.Exists(context.Server.MapPath(path)); });
        }

        /// <summary>
        /// With no predicate, every stored row that the scan did not find is removed.
        /// </summary>
        public void ScanFolder(String strAbsoluteDirectoryPath, String strVirtualDirectoryPath)
        {
            ScanFolder(strAbsoluteDirectoryPath, strVirtualDirectoryPath, null);
        }
                
        protected void ScanFolder(String strAbsoluteDirectoryPath, String strVirtualDirectoryPath, Predicate<String> exists)
        {
            // Two phases. First every valid file found is upserted and saved. Then a fresh DAO
            // reloads the table so the new rows carry real ids, and stale rows are deleted and
            // saved.
            List<PagePlugin> allPluginsInDisk = new List<PagePlugin>();
            PagePluginWriterDAO pluginDAO = new PagePluginWriterDAO();

            foreach (PagePlugin pp in ScanPluginsFromDisk(strAbsoluteDirectoryPath, strVirtualDirectoryPath))
            {
                allPluginsInDisk.Add(pp);
                pluginDAO.AddPlugin(pp);
            }
            pluginDAO.Update();
            pluginDAO = new PagePluginWriterDAO();
            // The pairs are copied into a list first, so the enumeration's Fill and walk over the
            // rows finish before RemoveByID fills and deletes rows in the same table.
            foreach (KeyValuePair<Int32, String> pInDB in new List<KeyValuePair<Int32, String>>(pluginDAO.GetPlugins()))
            {
                if ((exists == null)
                        || (!exists(pInDB.Value)))
                {
                    // A row is removed only when no scanned plugin has the same virtual path,
                    // compared without regard to case.
                    if (!allPluginsInDisk.Exists(delegate(PagePlugin pp)
                    {
                        return String.Compare(pp.VirtualPath, pInDB.Value, StringComparison.InvariantCultureIgnoreCase) == 0;
                    }))
                    {
                        pluginDAO.RemoveByID(pInDB.Key); 
                    }
                }
            }

            pluginDAO.Update();
        }
        
        /// <summary>
        /// Searches all subfolders for *.xml files. A missing directory yields nothing rather than
        /// throwing.
        /// </summary>
        private static IEnumerable<PagePlugin> ScanPluginsFromDisk(String strAbsoluteDirectoryPath, String strVirtualDirectoryPath)
        {
            if (System.IO.Directory.Exists(strAbsoluteDirectoryPath))
            {
                PagePlugin pp = null;

                String[] strXmlProfilesPath = System.IO.Directory.GetFiles(strAbsoluteDirectoryPath, "*.xml", SearchOption.AllDirectories);
                foreach (String strPluginPath in strXmlProfilesPath)
                {
                    pp = PagePluginManager.LoadPlugin(strPluginPath);

                    if (pp != null)
                    {
                        // The file's path relative to the scanned folder is appended to the
                        // virtual folder. For example, folder C:\site\plugins, virtual ~/plugins
                        // and file C:\site\plugins\maps\a.xml give \maps\a.xml, then maps/a.xml,
                        // then ~/plugins/maps/a.xml.
                        pp.VirtualPath = VirtualPathUtility.Combine(VirtualPathUtility.AppendTrailingSlash(strVirtualDirectoryPath), strPluginPath.Substring(strAbsoluteDirectoryPath.Length).Replace('\\', '/').TrimStart('/'));
                        yield return pp;
                    }

                    pp = null;
                }
            }
        }
        
        /// <summary>
        /// Finds the virtual folder without its leading ~ inside the slash-normalized physical path
        /// and keeps what follows it. For example, "~/plugins" and C:\site\plugins\a.xml give
        /// "/plugins/", found at index 7. Adding its length of 9 gives 16, leaving "a.xml", which
        /// becomes "~/plugins/a.xml".
        /// </summary>
        private static String CreateVirtualOfPhysic(String strPhysicPath, String strVirtual)
        {
            strVirtual = VirtualPathUtility.AppendTrailingSlash(strVirtual);
            String strVirtualWithoutPrefix = strVirtual.TrimStart('~');

            String strPhysicNormalized = strPhysicPath.Replace('\\', '/');
            int iVirtualStartIndex = strPhysicNormalized.IndexOf(strVirtualWithoutPrefix) + strVirtualWithoutPrefix.Length;

            return VirtualPathUtility.Combine(strVirtual, strPhysicNormalized.Substring(iVirtualStartIndex));
        }
    }
}
