/*
 * Runs one-time database migrations for custom field data when the module is installed or
 * upgraded, choosing the steps by comparing the previously installed version with fixed
 * thresholds. Install and Upgrade both go into one routine, and Load does nothing. The steps run
 * in a fixed order: create a privilege on a fresh install, delete orphaned rows, back up tables
 * and then remove duplicate "user" designers for each application, and finally recreate missing
 * "poi" templates. A private reader subclass runs raw SQL strings and yields each row, and the
 * cleanup methods collect IDs into lists before they issue deletes.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using Privitix.Templating;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Directory.Security;

namespace WelmeRel.CustomFields
{
    [Loadable(Installable = true)]
    public class CustomFieldsActivator : ILoadable
    {
        #region Logging

        /// <summary>
        /// Used only by m_BackupTables, to record tables that could not be copied.
        /// </summary>
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region ILoadable Members

        /// <summary>
        /// No work is done at load time; all schema and data changes happen through Install or
        /// Upgrade.
        /// </summary>
        public void Load(LoadableType loadableType)
        {
        }

        public void Install(LoadableType loadableType)
        {
            m_InstallAndUpgrade(loadableType);
        }

        public void Upgrade(LoadableType loadableType)
        {
            // Shares the install routine, so only the blocks whose threshold is at or above the
            // old version run.
            m_InstallAndUpgrade(loadableType);
        }

        void m_InstallAndUpgrade(LoadableType loadableType)
        {
            if (new Version(loadableType.OldVersion) == new Version("0.0.0.0"))
            {
                // Allow administrators to use the custom field designer
                PrivilegeManager pm = new PrivilegeManager();
                // Grants _EditCustomField to the _Administrator role, registered under the given
                // application type name and GUID.
                pm.Save(new Privilege("_EditCustomField", "Allows use of custom field designer", "Admin", true, new string[] { "_Administrator" }), "WelmeRel.VehicleTracker.VehicleTrackerApplication", new Guid("E1B04CC6-35FA-401C-ABCB-13B52BCEF058"));
            }
            if (new Version(loadableType.OldVersion) <= new Version("3.1.0.5073"))
            {
                // There seems to be issues in 3.0x releases where orphaned objects are created in template table
                WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO dao = new WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO();
                // The LEFT JOIN leaves b.template_id null for templates that have no items, so
                // only item-less custom_field_template rows are deleted.
                dao.ExecuteNonQuery("DELETE a FROM custom_field_template a LEFT JOIN custom_field_template_item b ON a.template_id = b.template_id WHERE b.template_id IS NULL");
            }
            if (new Version(loadableType.OldVersion) <= new Version("4.0.0.2068"))
            {
                // Some 4.0 releases only deleted template table rows if deleting template and related custom fields were performed on the same
                // objects in the GUI. Template object. This may have lead to orphaned rows in the template table.
                // We need to delete the template row here aswell incase they exist.
                WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO dao = new WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO();
                // Each of these four deletes removes template rows with deleted = 0 whose
                // object_type names a custom field writer class but whose object_id has no
                // matching row in that class's table. The patterns contain no % or _, so LIKE
                // matches the exact type name.
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_designer a ON a.designer_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldDesignerWriter' AND t.deleted = 0 AND a.designer_id IS NULL");
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_designer_item  a ON a.designer_item_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldDesignerItemWriter' AND t.deleted = 0 AND a.designer_item_id IS NULL");
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_template a ON a.template_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldTemplateWriter' AND t.deleted = 0 AND a.template_id IS NULL");
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_template_item a ON a.template_item_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldTemplateItemWriter' AND t.deleted = 0 AND a.template_item_id IS NULL");
            }
            // The backup is taken before the duplicate cleanup, so rows it removes can still be
            // found in the backup01_ tables.
            if (new Version(loadableType.OldVersion) <= new Version("4.0.0.3502"))
            {
                // Backup sql 1.
                m_BackupTables("01");

                m_CleanupDuplicatedUserDesigners();
            }
            if (new Version(loadableType.OldVersion) <= new Version("4.0.0.4663"))
            {
                _FixMissingCustomFieldTemplates();
            }
        }

        /// <summary>
        /// Holds template rows read from the reader, so that the deletes run only after the query
        /// has been fully enumerated.
        /// </summary>
        private class CFTemplateRepr
        {
            public int TemplateID;
            public int DesignerID;
            public string TemplateGUID;
        }

        /// <summary>
        /// Deletes one designer and everything built from it, in dependent-first order: user
        /// template items that point at its templates, then its templates, the values of its
        /// template items, its designer and template items, and finally the designer row. Rows in
        /// the generic template table are left for the caller to sweep.
        /// </summary>
        void m_CleanupUserDesigner(int iDesignerID, int iApplicationID)
        {
            WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO dao = new WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO();
            List<CFTemplateRepr> templateIDs = new List<CFTemplateRepr>();

            // Delete items from templates.
            foreach (IDataReader idrTemplate in new GenericDataReader().ExecuteSQL("SELECT ct.template_id, ct.designer_id, t.template_guid FROM custom_field_template ct JOIN template t ON t.object_id = ct.template_id AND t.object_type = 'WelmeRel.CustomFields.CustomFieldTemplateWriter' WHERE ct.designer_id = " + iDesignerID))
            {
                templateIDs.Add(new CFTemplateRepr { DesignerID = iDesignerID, TemplateID = DAOReaderBase.GetInteger(idrTemplate, "template_id"), TemplateGUID = DAOReaderBase.GetString(idrTemplate, "template_guid") });
            }

            foreach (CFTemplateRepr tinfo in templateIDs)
            {
                // Single quotes are doubled so the GUID can be placed inside a SQL string literal.
                string strTemplateGUID = tinfo.TemplateGUID == null ? null : tinfo.TemplateGUID.Replace("'", "''");
                // Only user templates that belong to this application lose the item.
                dao.ExecuteNonQuery("DELETE uti FROM user_template_item uti JOIN user_template ut ON ut.user_template_id = uti.user_template_id WHERE uti.field_id = 'customFieldTemplateID' AND uti.default_value = '" + strTemplateGUID + "' AND ut.application_id = " + iApplicationID);
                dao.ExecuteNonQuery("DELETE FROM custom_field_template WHERE template_id = " + tinfo.TemplateID);
            }

            #region Delete user designer

            List<int> lstDIIDs = new List<int>();
            foreach (IDataReader idrDIIDs in new GenericDataReader().ExecuteSQL("SELECT designer_item_id FROM custom_field_designer_item WHERE designer_id = " + iDesignerID))
            {
                lstDIIDs.Add(DAOReaderBase.GetInteger(idrDIIDs, "designer_item_id"));
            }
            List<int> lstTIIDs = new List<int>();
            // Skipped when the designer has no items, so the IN list is never built from an empty
            // list.
            if (lstDIIDs.Count > 0)
            {
                foreach (IDataReader idrDIIDs in new GenericDataReader().ExecuteSQL("SELECT template_item_id FROM custom_field_template_item WHERE designer_item_id IN " + Privitix.DAO.DAOBase.BuildWhereInSQLString<int>(lstDIIDs)))
                {
                    lstTIIDs.Add(DAOReaderBase.GetInteger(idrDIIDs, "template_item_id"));
                }
            }

            // Values are deleted first because they refer to template items by template_item_id.
            foreach (int iTIID in lstTIIDs)
            {
                dao.ExecuteNonQuery("DELETE FROM custom_field_value WHERE template_item_id = " + iTIID);
            }

            // Each designer item is removed together with the template items created from it.
            foreach (int iDIID in lstDIIDs)
            {
                dao.ExecuteNonQuery("DELETE FROM custom_field_designer_item WHERE designer_item_id = " + iDIID);
                dao.ExecuteNonQuery("DELETE FROM custom_field_template_item WHERE designer_item_id = " + iDIID);
            }

            dao.ExecuteNonQuery("DELETE FROM custom_field_designer WHERE designer_id = " + iDesignerID);

            #endregion
        }

        /// <summary>
        /// For each application, keeps whichever "user" designer LoadByApplicationIDAndNamespace
        /// returns and cleans up every other "user" designer of that application. For example, if
        /// an application has designers 3, 9 and 12 and the loader returns 3, designers 9 and 12
        /// are removed.
        /// </summary>
        void m_CleanupDuplicatedUserDesigners()
        {
            bool bDeleted = false;

            List<ApplicationBag> applications = new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1));
            foreach (ApplicationBag abApp in applications)
            {
                CustomFieldDesignerWriter designer = new CustomFieldDesignerWriter();
                designer.LoadByApplicationIDAndNamespace(abApp.ID, "user");

                // An ID of 0 or below means no user designer was loaded, and that application is
                // skipped.
                if (designer.ID > 0)
                {
                    #region Remove all other designers below for this application

                    // Other designer IDs are gathered first, and the deletes run only after this
                    // result set has been read.
                    List<int> lstIDs = new List<int>();
                    foreach (IDataReader idrDuplicatedDesignerIDs in new GenericDataReader().ExecuteSQL("SELECT * FROM custom_field_designer WHERE namespace = 'user' AND application_id = " + abApp.ID))
                    {
                        int iDesignerID = DAOReaderBase.GetInteger(idrDuplicatedDesignerIDs, "designer_id");

                        if (iDesignerID != designer.ID)
                        {
                            lstIDs.Add(iDesignerID);
                        }
                    }

                    foreach (int iDesignerID in lstIDs)
                    {
                        bDeleted = true;
                        m_CleanupUserDesigner(iDesignerID, abApp.ID);
                    }

                    #endregion
                }
            }

            // The template-table sweep runs only when at least one designer was removed. It
            // catches template rows left behind by the designers, items and templates deleted
            // above.
            if (bDeleted)
            {
                WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO dao = new WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO();
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_designer a ON a.designer_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldDesignerWriter' AND t.deleted = 0 AND a.designer_id IS NULL");
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_designer_item  a ON a.designer_item_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldDesignerItemWriter' AND t.deleted = 0 AND a.designer_item_id IS NULL");
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_template a ON a.template_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldTemplateWriter' AND t.deleted = 0 AND a.template_id IS NULL");
                dao.ExecuteNonQuery("DELETE t FROM template t LEFT JOIN custom_field_template_item a ON a.template_item_id = t.object_id WHERE t.object_type LIKE 'WelmeRel.CustomFields.CustomFieldTemplateItemWriter' AND t.deleted = 0 AND a.template_item_id IS NULL");
            }
        }

        /// <summary>
        /// Hack used in upgrading CustomField objects
        /// </summary>
        void m_BackupTables(string strBackupNumber)
        {
            // Copies are made in this order; any failure affects only its own table.
            string[] strTables = {   "custom_field_designer", "custom_field_designer_item",
                                         "custom_field_template", "custom_field_template_item", "custom_field_value"};

            WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO dao = new WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO();
            // For example, "01" produces backup tables such as backup01_custom_field_designer.
            string strTablePrefix = "backup" + strBackupNumber + "_";

            foreach (string strTableName in strTables)
            {
                // Each table has its own try block, so a failure is logged and the remaining
                // tables are still copied. The upgrade then goes on without that backup.
                try
                {
                    // MySQL needs CREATE TABLE ... AS SELECT; other databases use the
                    // bracket-quoted SELECT INTO form.
                    if (DAOFactory.DatabaseType == "MySQL")
                    {
                        dao.ExecuteNonQuery("CREATE TABLE " + strTablePrefix + strTableName + " AS SELECT * FROM " + strTableName);
                    }
                    else
                    {
                        dao.ExecuteNonQuery("SELECT * INTO [" + strTablePrefix + strTableName + "] FROM " + strTableName);
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.Error("Failed to backup table: " + strTableName);
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                }
            }
        }

        /// <summary>
        /// Finds template items in 'poi' designers whose template_id has no custom_field_template
        /// row, one result per distinct template and designer pair. For each pair it creates a new
        /// template for the designer, moves the old items and location_category references to it,
        /// and removes the old template registration.
        /// </summary>
        private void _FixMissingCustomFieldTemplates()
        {
            foreach (IDataReader idr in new GenericDataReader().ExecuteSQL(
            "SELECT DISTINCT ti.template_id, di.designer_id\n" +
            "FROM custom_field_template_item ti\n" +
            "INNER JOIN custom_field_designer_item di ON ti.designer_item_id = di.designer_item_id\n" +
            "INNER JOIN custom_field_designer d ON d.designer_id = di.designer_id AND d.namespace = 'poi'\n" +
            "LEFT JOIN custom_field_template t ON t.template_id = ti.template_id\n" +
            "WHERE t.template_id IS NULL"))
            {
                int iOldTemplateID = DAOReaderBase.GetInteger(idr, "template_id");
                CustomFieldTemplateWriter cftNew = new CustomFieldTemplateWriter();
                cftNew.DesignerID = DAOReaderBase.GetInteger(idr, "designer_id");
                // cftNew.ID is read after Update, both for repointing the items and in the
                // location_category statement.
                cftNew.Update();

                foreach (CustomFieldTemplateItemBag cftiOld in new CustomFieldTemplateItemReader().GetCustomFieldTemplateItemsByTemplateID(iOldTemplateID))
                {
                    CustomFieldTemplateItemWriter cftiNew = new CustomFieldTemplateItemWriter();
                    // Each item is reloaded as a writer so its TemplateID can be changed and
                    // saved.
                    cftiNew.LoadByID(cftiOld.ID);
                    cftiNew.TemplateID = cftNew.ID;
                    cftiNew.Update();
                }

                // Location categories that still point at the missing template are switched to the
                // new one.
                new WelmeRel.CustomFields.DAO.CustomFieldTemplateWriterDAO().ExecuteNonQuery("UPDATE location_category SET custom_field_template_id = " + cftNew.ID + " WHERE custom_field_template_id = " + iOldTemplateID);
                TemplateManager tmTemplateManagerNew = new TemplateManager();
                // Removes the template record registered under the old ID for the template writer
                // type.
                tmTemplateManagerNew.Remove(iOldTemplateID, typeof(CustomFieldTemplateWriter).FullName);
            }
        }

        /// <summary>
        /// Declares no dependencies and returns a new empty list on each call.
        /// </summary>
        public List<Type> Dependencies
        {
            get
            {
                return new List<Type>();
            }
        }

        /// <summary>
        /// A reader whose SQL command is whatever string was last given to ExecuteSQL. Both
        /// overloads are iterators, so m_strSQL is set only when enumeration starts. Each caller
        /// therefore creates a new instance, which keeps one query from replacing another's SQL.
        /// </summary>
        private class GenericDataReader : DAOReaderBase
        {
            private string m_strSQL;

            /// <summary>
            /// Runs the given SQL and passes each row through converter as it is enumerated.
            /// </summary>
            public IEnumerable<T> ExecuteSQL<T>(string strSQL, Converter<IDataReader, T> converter)
            {
                m_strSQL = strSQL;
                foreach (IDataReader item in Execute())
                {
                    yield return converter(item);
                }
            }

            public IEnumerable<IDataReader> ExecuteSQL(string strSQL)
            {
                m_strSQL = strSQL;
                foreach (IDataReader item in Execute())
                {
                    yield return item;
                }
            }

            #region DataReaderBase Members

            /// <summary>
            /// Returns the stored SQL string, which is null until an ExecuteSQL enumeration has
            /// begun.
            /// </summary>
            protected override string GetSqlCommand()
            {
                return m_strSQL;
            }

            #endregion
        }
        #endregion
    }
}
