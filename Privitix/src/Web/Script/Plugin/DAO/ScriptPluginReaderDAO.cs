/*
 * Loads script plugin records from the database into ScriptPluginBag objects. Each query method
 * first stores its SQL text in a shared field and then runs Execute, which reads that text back
 * through GetSqlCommand, so the field must be set before each call. The full loaders run one query
 * that joins plugins, pages, files and services. m_Execute folds that query's rows into one bag
 * per plugin, each holding distinct page, file and service lists. The lighter methods return bags
 * that hold only an ID, a name and sometimes a category.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Web.Script.Plugin.DAO
{
    public class ScriptPluginReaderDAO : DAOReaderBase
    {
        #region Constants and Variables

        /// <summary>
        /// Every query method overwrites this before it executes, and GetSqlCommand returns
        /// whatever text was stored last.
        /// </summary>
        private string m_strSQL = null;

        #endregion

        public ScriptPluginBag[] GetPlugins()
        {
            // Leaves deleted plugins out and adds no ID condition.
            return GetPlugins(false);
        }

        public ScriptPluginBag[] GetPlugins(bool bIncludeDeleted)
        {
            // An ID of 0 adds no ID condition, so every plugin that passes the deleted filter is
            // returned.
            return GetPlugins(bIncludeDeleted, 0);
        }

        protected ScriptPluginBag[] GetPlugins(bool bIncludeDeleted, int iPluginID)
        {
            // The inner join from script_page means a plugin with no page row yields no rows and
            // so no bag, while the left joins keep plugins that have no files or services.
            // Including deleted plugins makes the filter deleted > -1, which matches any value of
            // 0 or more; otherwise only 0 matches. Ordering by plugin load order and then plugin
            // ID keeps all rows of one plugin together, and the grouping in m_Execute depends on
            // that.
            m_strSQL = "SELECT sp.*, sf.*, sf.load_order as fileLoadOrder, ss.script_service_id, ss.url as serviceUrl, ss.namespace, ss.method, spage.* " +
                        " FROM script_page spage " +
                        " INNER JOIN script_plugin sp ON sp.script_plugin_id = spage.script_plugin_id " +
                        " LEFT JOIN script_file sf ON sf.script_plugin_id = sp.script_plugin_id " +
                        " LEFT JOIN script_service ss ON ss.script_plugin_id = sp.script_plugin_id " +
                        " WHERE sp.deleted  " + (bIncludeDeleted ? "> -1 " : "= 0") +
                        (iPluginID > 0 ? " AND sp.script_plugin_id = " + iPluginID : "") +
                        " ORDER BY sp.load_order, sp.script_plugin_id, sf.load_order ";

            return m_Execute();
        }

        public ScriptPluginBag LoadPlugin(int iPluginID)
        {
            ScriptPluginBag plugin = null;

            // Deleted plugins are included here. An ID of zero or less adds no ID condition, so
            // the first plugin in load order is returned instead of an exception.
            ScriptPluginBag[] plugins = GetPlugins(true, iPluginID);

            foreach (ScriptPluginBag p in plugins)
            {
                plugin = p;
                break;
            }

            // Reached only when the query returned no plugin at all.
            if (plugin == null)
                throw new NotFoundException(string.Format("Script pligin ID {0} not found", iPluginID));

            return plugin;
        }

        public ScriptPluginBag LoadByName(string strName)
        {
            ScriptPluginBag bag = null;
            
            // Only the first matching row is used, and no match returns null. The bag carries only
            // ID and name; every other field is null or 0.
            m_strSQL = "SELECT script_plugin_id,name FROM script_plugin WHERE name = '" + EscapeString(strName) + "'";

            foreach (IDataReader reader in Execute())
            {
                bag = new ScriptPluginBag(GetInteger(reader, "script_plugin_id"), GetString(reader, "name"), null, null, null, null, null, null, 0, null, null, null, null, null);
                break;
            }

            return bag;
        }

        public IEnumerable<ScriptPluginBag> GetByApplicationOld(int iApplicationID)
        {
            // As an iterator, this method sets m_strSQL only when enumeration starts, not when it
            // is called. Each row becomes a bag holding only ID, name and category.
            m_strSQL = "SELECT p.script_plugin_id,p.name,p.category FROM script_plugin p JOIN script_plugin_application a ON a.script_plugin_id = p.script_plugin_id AND a.application_id = " + iApplicationID;

            foreach (IDataReader reader in Execute())
            {
                yield return new ScriptPluginBag(GetInteger(reader, "script_plugin_id"), GetString(reader, "name"), GetString(reader, "category"), null, null, null, null, null, 0, null, null, null, null, null);
            }
        }

        public IEnumerable<ScriptPluginBag> GetPluginsOld()
        {
            // Covers every plugin row, with no deleted filter.
            m_strSQL = "SELECT p.script_plugin_id,p.name,p.category FROM script_plugin p";

            foreach (IDataReader reader in Execute())
            {
                yield return new ScriptPluginBag(GetInteger(reader, "script_plugin_id"), GetString(reader, "name"), GetString(reader, "category"), null, null, null, null, null, 0, null, null, null, null, null);
            }
        }

        public IEnumerable<ScriptPluginBag> GetMobileEnabledPlugins()
        {
            // Returns only rows whose mobile_enabled column equals 1.
            m_strSQL = "SELECT p.script_plugin_id,p.name,p.category FROM script_plugin p WHERE p.mobile_enabled = 1";

            foreach (IDataReader reader in Execute())
            {
                yield return new ScriptPluginBag(GetInteger(reader, "script_plugin_id"), GetString(reader, "name"), GetString(reader, "category"), null, null, null, null, null, 0, null, null, null, null, null);
            }
        }

        public ScriptPluginApplicationBag[] GetApplications(int iPluginID)
        {
            return null;
        }

        public ScriptPluginApplicationBag[] GetApplications(string strVirtualFilePath)
        {
            return null;
        }

        /// <summary>
        /// Turns the joined rows into one bag per plugin. Because the joins multiply rows, a plugin
        /// with 2 pages, 3 files and 1 service arrives as 6 rows. The handled-ID lists keep one
        /// entry per page, file and service ID, which gives 2, 3 and 1. A new plugin is noticed
        /// only when the plugin ID differs from the previous row's ID, so rows must arrive grouped
        /// by plugin.
        /// </summary>
        private ScriptPluginBag[] m_Execute()
        {
            List<ScriptPluginBag> plugins = new List<ScriptPluginBag>();

            List<ScriptFileBag> files = null;
            List<ScriptPageBag> pages = null;
            List<WebServiceBag> services = null;
            List<int> listHandledFiles = null;
            List<int> listHandledPages = null;
            List<int> listHandledServices = null;

            ScriptPluginBag lastPlugin = null;
            
            foreach (IDataReader reader in Execute())
            {
                if (lastPlugin != null && lastPlugin.ID != GetInteger("script_plugin_id"))
                {
                    // Not the same as last, so a new plugin is available. Add the last one and start over.
                    plugins.Add(m_CreatePluginBag(lastPlugin, pages.ToArray(), files.ToArray(), services.ToArray()));
                    lastPlugin = null;
                }

                //New plugin
                if (lastPlugin == null)
                {
                    files = new List<ScriptFileBag>();
                    pages = new List<ScriptPageBag>();
                    services = new List<WebServiceBag>();
                    listHandledFiles = new List<int>();
                    listHandledPages = new List<int>();
                    listHandledServices = new List<int>();

                    // A plugin's first row supplies the plugin's own columns. The page, file and
                    // service slots stay null here and are filled later by m_CreatePluginBag. A
                    // missing or malformed version string makes the Version constructor throw.
                    lastPlugin = new ScriptPluginBag(GetInteger("script_plugin_id"),
                        GetString("name"),
                        GetString("category"),
                        GetString("description"),
                        GetString("file_path"), GetString("activator_assembly_name"), GetString("activator_type_name"), new Version(GetString("version")),
                        GetInteger("load_order"), null, null, null, null, null,
                        GetBool("mobile_enabled"));
                }

                int iScriptPageID = GetInteger("script_page_id");
                // Every row carries a page through the inner join, so page IDs get no zero check;
                // repeats caused by the file and service fan-out are skipped.
                if (!listHandledPages.Contains(iScriptPageID))
                {
                    pages.Add(new ScriptPageBag(GetString("application_bo_type"), GetString("page_name")));
                    listHandledPages.Add(iScriptPageID);
                }

                // A plugin with no file row still reaches here through the left join; file IDs of
                // zero or less are skipped, which drops that null row.
                int iScriptFileID = GetInteger("script_file_id");
                if (iScriptFileID > 0 && !listHandledFiles.Contains(iScriptFileID))
                {
                    files.Add(new ScriptFileBag(GetString("url"), GetString("language"), GetInteger("fileLoadOrder"), GetString("version")));
                    listHandledFiles.Add(iScriptFileID);
                }

                int iWebServiceID = GetInteger("script_service_id");
                // As with files, a service ID of zero or less marks a plugin that has no service
                // row and is skipped.
                if (iWebServiceID > 0 && !listHandledServices.Contains(iWebServiceID))
                {
                    services.Add(new WebServiceBag(GetString("serviceUrl"), GetString("serviceUrl"), GetString("namespace"), GetString("method"), GetString("version")));
                    listHandledServices.Add(iWebServiceID);
                }
            }

            // Adds the final plugin, which no later ID change would flush. When there are no rows,
            // nothing is added and an empty array is returned.
            if (lastPlugin != null)
            {
                // The last one left. Add it.
                plugins.Add(m_CreatePluginBag(lastPlugin, pages.ToArray(), files.ToArray(), services.ToArray()));
                lastPlugin = null;
            }

            return plugins.ToArray();
        }

        private ScriptPluginBag m_CreatePluginBag(ScriptPluginBag lastPlugin, ScriptPageBag[] arrPages, ScriptFileBag[] arrFiles, WebServiceBag[] arrServices)
        {
            // Copies the header fields of the first-row bag into a new bag, together with the
            // arrays collected for that plugin.
            return new ScriptPluginBag(lastPlugin.ID, lastPlugin.Name, lastPlugin.Category, lastPlugin.Description, lastPlugin.VirtualFilePath, lastPlugin.ActivatorAssemblyName, lastPlugin.ActivatorTypeName, lastPlugin.Version, lastPlugin.LoadOrder, arrPages, arrFiles, arrServices, null, null, lastPlugin.IsMobilePlugin);
        }

        protected override string GetSqlCommand()
        {
            // Gives Execute the text most recently stored by a query method.
            return m_strSQL;
        }
    }
}
