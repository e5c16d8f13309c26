/*
 * Stores script plugin registrations through a DAOItem whose base table is script_plugin, with six
 * related tables added to the same dataset. RegisterPlugin is the main path: it looks up the
 * plugin row by virtual file path, deletes that plugin's child rows if it already exists, writes
 * the plugin fields, then adds file, page, service, privilege and flag notifier operation rows
 * under temporary negative ids and saves everything inside one AutoTransaction. The other methods
 * rewrite stored file paths to virtual form, flag plugins under a path as deleted, load one plugin
 * by id and change its category. All of them share one dataset, and RegisterPlugin and
 * SetPluginCategory clear it before loading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Web.Script.Plugin.DAO
{
    using System.Reflection;
    using Privitix.Directory;
    using Privitix.Directory.Security;

    public class ScriptPluginWriterDAO : DAOItem  
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Constructors

        /// <summary>
        /// The base table is script_plugin, which BaseTable, IsBaseEmpty and the two-argument
        /// Get/Set calls refer to; the added names are the tables RegisterPlugin later finds in
        /// DataSet.Tables.
        /// </summary>
        public ScriptPluginWriterDAO() : base("script_plugin")
        {
            AddTable("script_page");
            AddTable("script_file");
            AddTable("script_service");
            AddTable("script_privilege");
            AddTable("script_flag_notifier_operation");
            AddTable("flag_notifier_operation");

        }

        #endregion

        #region Methods and properties
        /// <summary>
        /// Convert all file paths in the plugin table from physical paths to virtual paths.
        /// </summary>
        public void FileToVirtualPath(string strVirtualPath)
        {
            // Loads every plugin row, not just one, so the loop below rewrites the whole table in
            // one Update.
            Fill(@"SELECT * FROM script_plugin");

            foreach (DataRow row in BaseTable.Rows)
            {
                string strFilePath = GetString("file_path", row);
                strFilePath = strFilePath.Replace('\\', '/');

                // The leading '~' is removed so the virtual directory can be found inside a
                // physical path. Example: "C:\site\Scripts\a.js" becomes "C:/site/Scripts/a.js",
                // "~/Scripts" becomes "/Scripts", IndexOf returns 7, and the stored value becomes
                // "~/Scripts/a.js".
                string strTrimmedDir = strVirtualPath.TrimStart(new char[] { '~' });
                int iStartPlaceOfVirtualDir = strFilePath.IndexOf(strTrimmedDir, 0, StringComparison.InvariantCultureIgnoreCase);

                // A path that is already virtual, such as "~/Scripts/a.js", finds the directory at
                // index 1 and is left as is; a path without it gives -1 and is also skipped.
                if (iStartPlaceOfVirtualDir > 1)
                {
                    strFilePath = "~" + strFilePath.Substring(iStartPlaceOfVirtualDir);

                    SetString(row, "file_path", strFilePath);
                }
            }

            // Writes only the rows changed in the loop back to the database.
            Update();
        }

        public void MarkPluginsAsDeleted(string strPath)
        {
            // The trailing % turns this into a prefix match, so every plugin whose file_path
            // starts with strPath is flagged; rows are kept, not removed, and RegisterPlugin
            // clears the flag again.
            string strSql = "UPDATE script_plugin SET deleted = 1 WHERE file_path LIKE '" + DAOBase.EscapeLike(strPath) + "%'";

            base.ExecuteNonQuery(strSql);
        }

        public void CheckDeletedPlugins(string strPath)
        {
        }

        /// <summary>
        /// Always reports an empty BOType, and assignments are ignored.
        /// </summary>
        public override string BOType
        {
            get
            {
                return string.Empty;
            }
            set
            {
                // Do not set the base BOType. It should remain empty.
            }
        }

        public string Name
        {
            // Reads from whatever base row is currently loaded, so it is meaningful only after a
            // load such as LoadByID.
            get { return this.GetString("name"); }
        }

        public override void LoadByID(int iID)
        {
            // iID is an int, so the concatenated SQL contains only its digits.
            string strSql = @"SELECT * FROM script_plugin WHERE script_plugin_id = " + iID;

            base.Fill(strSql, "script_plugin");
        }

        public void RegisterPlugin(ScriptPluginBag pluginBag)
        {
            // Clearing first keeps rows from an earlier call out of the Update calls below.
            this.DataSet.Clear();

            // Load by file name.
            string strSql = "SELECT * FROM script_plugin WHERE file_path = '" + DAOBase.EscapeString(pluginBag.VirtualFilePath) + "'";
            // The virtual file path is the key that decides whether this is a new or an existing
            // plugin; name and id are not compared.
            this.Fill(strSql);

            bool bRegister = false;

            bool isAdd = false;

            // An empty result means a new plugin; isAdd then controls the early Update and the
            // template refresh.
            if (this.IsBaseEmpty)
            {
                m_nlog.Info("Registering new Script Plugin {0}", pluginBag);
                bRegister = true;
                isAdd = true;
            }
            else
            {
                // The stored version is parsed only for the log line; new Version throws on a null
                // or malformed string, which stops registration before the transaction starts.
                string strToVersion = this.GetString("script_plugin", "version");
                Version toVersion = new Version(strToVersion);

                m_nlog.Info("Updating script plugin {0} from {1} to {2}", pluginBag, toVersion, pluginBag.Version);
                // Both branches set bRegister, so an existing plugin is re-registered whatever its
                // stored version is.
                bRegister = true;
            }

            // See whether we need to register the plugin.
            if (bRegister)
            {
                using (AutoTransaction trn = new AutoTransaction())
                {
                    // For an existing plugin the old child and link rows are deleted so the new
                    // set replaces them instead of duplicating them; shared
                    // flag_notifier_operation rows are kept.
                    if (this.IsBaseEmpty == false)
                    {
                        // Delete all plugin relate data in the script_pages, script_file, and service tables.
                        strSql = @"DELETE FROM script_page WHERE script_plugin_id = " + this.GetInteger("script_plugin", "script_plugin_id");
                        ExecuteNonQuery(strSql);

                        strSql = @"DELETE FROM script_file WHERE script_plugin_id = " + this.GetInteger("script_plugin", "script_plugin_id");
                        ExecuteNonQuery(strSql);

                        strSql = @"DELETE FROM script_service WHERE script_plugin_id = " + this.GetInteger("script_plugin", "script_plugin_id");
                        ExecuteNonQuery(strSql);

                        strSql = @"DELETE FROM script_privilege WHERE script_plugin_id = " + this.GetInteger("script_plugin", "script_plugin_id");
                        ExecuteNonQuery(strSql);                        

                        strSql = @"DELETE FROM script_flag_notifier_operation WHERE script_plugin_id = " + this.GetInteger("script_plugin", "script_plugin_id");
                        ExecuteNonQuery(strSql);
                    }

                    // Start to insert the plugin data
                    this.SetString("script_plugin", "name", pluginBag.Name);
                    // These values overwrite the loaded row for an existing plugin; deleted is
                    // reset to false, so a plugin flagged by MarkPluginsAsDeleted becomes active
                    // again.
                    this.SetString("script_plugin", "category", pluginBag.Category);
                    this.SetString("script_plugin", "description", pluginBag.Description);
                    this.SetString("script_plugin", "file_path", pluginBag.VirtualFilePath);
                    this.SetString("script_plugin", "version", pluginBag.Version.ToString());
                    this.SetInteger("script_plugin", "load_order", pluginBag.LoadOrder);
                    this.SetString("script_plugin", "activator_assembly_name", pluginBag.ActivatorAssemblyName);
                    this.SetString("script_plugin", "activator_type_name", pluginBag.ActivatorTypeName);
                    this.SetBool("script_plugin", "deleted", false);
                    this.SetBool("script_plugin", "mobile_enabled", pluginBag.IsMobilePlugin);

                    // Only a new row lacks a database identity, so it is saved here before
                    // script_plugin_id is read; an existing row already carries its id.
                    if (isAdd == true)
                        this.Update();// update and get the identity

                    // The id goes back into the bag and becomes the script_plugin_id of every
                    // child row added below.
                    pluginBag.SetID(this.GetInteger("script_plugin", "script_plugin_id"));

                    int iPluginId = pluginBag.ID;

                    #region Update the plugin's TemplateVariable
                    if (isAdd == true)
                    {
                        // A separate writer reloads the just-saved plugin by id, which works only
                        // because of the Update above; existing plugins skip the template refresh.
                        ScriptPluginWriter spw = new ScriptPluginWriter();

                        // UpdateTemplate will parse the current database and overwrite the current Template system
                        spw.LoadByID(pluginBag.ID);
                        spw.UpdateTemplate();
                    }
                    #endregion
                    // negative id in the dataset means new row
                    int iId = -1;
                    {
                        // One counter serves all child tables and is decremented after each new
                        // row, so every pending row gets a distinct negative key; two files and
                        // one page get -1, -2 and -3.
                        foreach (ScriptFileBag fileBag in pluginBag.Files)
                        {
                            DataRow newRow = this.DataSet.Tables["script_file"].NewRow();
                            this.SetInteger(newRow, "script_file_id", iId);
                            this.SetInteger(newRow, "script_plugin_id", iPluginId);
                            this.SetString(newRow, "url", fileBag.Url);
                            this.SetString(newRow, "language", fileBag.Language);
                            this.SetInteger(newRow, "load_order", fileBag.LoadOrder);

                            iId--;

                            this.DataSet.Tables["script_file"].Rows.Add(newRow);
                        }
                    }
                    {
                        foreach (ScriptPageBag pageBag in pluginBag.Pages)
                        {
                            DataRow newRow = this.DataSet.Tables["script_page"].NewRow();
                            this.SetInteger(newRow, "script_page_id", iId);
                            this.SetInteger(newRow, "script_plugin_id", iPluginId);
                            this.SetString(newRow, "application_bo_type", pageBag.ApplicationBoType);
                            this.SetString(newRow, "page_name", pageBag.PageName);

                            iId--;

                            this.DataSet.Tables["script_page"].Rows.Add(newRow);
                        }
                    }
                    {
                        foreach (WebServiceBag serviceBag in pluginBag.Services)
                        {
                            DataRow newRow = this.DataSet.Tables["script_service"].NewRow();
                            this.SetInteger(newRow, "script_service_id", iId);
                            this.SetInteger(newRow, "script_plugin_id", iPluginId);
                            this.SetString(newRow, "url", serviceBag.Url);
                            this.SetString(newRow, "namespace", serviceBag.Namespace);
                            this.SetString(newRow, "method", serviceBag.Method);

                            iId--;

                            this.DataSet.Tables["script_service"].Rows.Add(newRow);
                        }
                    }

                    #region Script Privilege
                    var privilegeManager = new PrivilegeManager();
                    foreach (ScriptPrivilegeBag spBag in pluginBag.Privileges)
                    {
                        Type tReader = null;

                        // The reader type is resolved only when both names are given;
                        // Assembly.Load throws if the assembly cannot be loaded, and GetType
                        // returns null for an unknown type name, leaving tReader null.
                        if (string.IsNullOrEmpty(spBag.ReaderType) == false && string.IsNullOrEmpty(spBag.ReaderAssemblyName) == false)
                        {
                            Assembly assembly = Assembly.Load(spBag.ReaderAssemblyName);
                            tReader = assembly.GetType(spBag.ReaderType);
                        }

                        // Kind is matched by enum name ignoring case; a null Kind becomes the zero
                        // value, and an unknown name makes Enum.Parse throw, which aborts the
                        // transaction.
                        PrivilegeKind kind = (PrivilegeKind)(spBag.Kind != null ? (int)Enum.Parse(typeof(PrivilegeKind), spBag.Kind, true) : 0);
                        // A privilege without an application type falls back to this fixed type
                        // name, which is also the key for the role updates below.
                        string strBOType = spBag.ApplicationBOType != null ? spBag.ApplicationBOType : "WelmeRel.VehicleTracker.VehicleTrackerApplication";

                        // The saved privilege's ID is what the script_privilege link row stores,
                        // so the link depends on Save returning the stored instance.
                        Privilege savedPrivilege = privilegeManager.Save(new Privilege(spBag.Name, spBag.Description, spBag.Category, spBag.Managable, spBag.Tags, tReader, kind, spBag.ApplicationLocalObjects), strBOType);
                        
                        // Check if there are any roles where we need to add the new privilege
                        if(spBag.AddToRolesWithPrivilege != null)
                        {
                            privilegeManager.AddToMasterAndRolesWithPrivilege(savedPrivilege, spBag.AddToRolesWithPrivilege, strBOType);    
                        }
                        
                        // Save privilege in db
                        var newRow = DataSet.Tables["script_privilege"].NewRow();
                        SetInteger(newRow, "script_privilege_id", iId);
                        SetInteger(newRow, "script_plugin_id", iPluginId);
                        SetInteger(newRow, "privilege_id", savedPrivilege.ID);

                        iId--;

                        DataSet.Tables["script_privilege"].Rows.Add(newRow);

                        // The extra role work runs only for the site admin application type and
                        // sits in a try, so a failure there is logged and registration still
                        // commits.
                        if (strBOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication")
                        {
                            try
                            {
                                privilegeManager.EnablePrivilegeForAllApplications(savedPrivilege, strBOType);

                                // When installing plugins in the old installer we need to make sure that
                                // privileges get added to the _Master and other tags in the site admin app
                                List<ApplicationBag> lAppBags = new List<ApplicationBag>(new ApplicationReader().GetByBOType(strBOType));
                                lAppBags.ForEach(app =>
                                {
                                    // For each application of that type, the _Master tag plus
                                    // every tag of the privilege gets _UsePlugin access on this
                                    // plugin.
                                    List<string> lRoleTags = new List<string>();
                                    lRoleTags.Add("_Master");
                                    lRoleTags.AddRange(savedPrivilege.Tags);

                                    // On this step we need to enable _UsePlugin privilege in all roles in the link
                                    lRoleTags.ForEach(strRole =>
                                    {
                                        // The inner try lets one failing role tag be logged
                                        // without skipping the remaining tags or applications.
                                        try
                                        {
                                            var roleTagWriter = new RoleTagWriter();
                                            roleTagWriter.LoadByName(strRole, app.ID);

                                            roleTagWriter.SetObjectAccess(privilegeManager.GetPrivilege("_UsePlugin"), pluginBag, true);

                                            roleTagWriter.Update();
                                        }
                                        catch (Exception ex)
                                        {
                                            m_nlog.Error("Error enabling plugin privilege objID={0} for role {1} in app {2}. Message: {3}", pluginBag.ID, strRole, app.ID, ex.Message);
                                        }
                                    });
                                });
                            }
                            catch (Exception ex)
                            {
                                m_nlog.Error("Error enabling plugin privilege {0} for roles _Master,{1} in SiteAdmin application. Message: {2}", savedPrivilege.Name, string.Join(",", savedPrivilege.Tags), ex.Message);
                            }
                        }
                    }
                    #endregion

                    #region Save corresponding flag notifier operations
                    foreach(var flagNotifierOperationBag in pluginBag.FlagNotifierOperations)
                    {
                        // Clearing per operation makes Rows[0] the lookup result for this name
                        // alone, not a row from an earlier iteration.
                        DataSet.Tables["flag_notifier_operation"].Clear();
                        Fill("SELECT * FROM flag_notifier_operation WHERE operation_name = '" + DAOBase.EscapeString(flagNotifierOperationBag.Name) + "'", "flag_notifier_operation");

                        DataRow flagNotifieroperationRow = null;
                        // An operation with the same name is reused, so several plugins can link
                        // to one flag_notifier_operation row.
                        if(DataSet.Tables["flag_notifier_operation"].Rows.Count > 0)
                        {
                            flagNotifieroperationRow = DataSet.Tables["flag_notifier_operation"].Rows[0];
                        }
                        else
                        {
                            flagNotifieroperationRow = DataSet.Tables["flag_notifier_operation"].NewRow();
                            SetInteger(flagNotifieroperationRow, "flag_notifier_operation_id", iId);
                            SetString(flagNotifieroperationRow, "operation_name", flagNotifierOperationBag.Name);
                            
                            DataSet.Tables["flag_notifier_operation"].Rows.Add(flagNotifieroperationRow);

                            // A new operation is saved at once so its real identity can be read
                            // below before the link row refers to it.
                            Update();
                            iId--;
                        }

                        // This is the real id either way: read from the existing row or from the
                        // new row after its Update.
                        int iFNOId = GetInteger("flag_notifier_operation_id", flagNotifieroperationRow);

                        var snfo = DataSet.Tables["script_flag_notifier_operation"].NewRow();
                        SetInteger(snfo, "script_plugin_id", iPluginId);
                        SetInteger(snfo, "script_flag_notifier_operation_id", iId);
                        SetInteger(snfo, "flag_notifier_operation_id", iFNOId);

                        iId--;
                        DataSet.Tables["script_flag_notifier_operation"].Rows.Add(snfo);
                    }
                    #endregion

                    // Saves the remaining pending file, page, service, privilege and link rows;
                    // the commit after it is reached only if no earlier step threw.
                    this.Update();

                    trn.Commit();
                }
            }
        }

        /// <summary>
        /// An unknown id leaves the base table empty, so nothing is updated and no exception is
        /// raised.
        /// </summary>
        public void SetPluginCategory(int iID, string strCategory)
        {
            this.DataSet.Clear();

            string strSql = "SELECT * FROM script_plugin WHERE script_plugin_id = " + iID;
            this.Fill(strSql, "script_plugin");

            if (this.IsBaseEmpty == false)
            {
                this.SetString("script_plugin", "category", strCategory);
                this.Update();
            }
        }

        #endregion
    }
}
