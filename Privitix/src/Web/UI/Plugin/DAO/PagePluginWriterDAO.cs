/*
 * Reads and edits rows of the page_plugin table through a DataSet held by the DAOBase parent.
 * AddPlugin and RemoveByID first load the whole table once per instance, then change rows in
 * memory; nothing reaches the database until the caller runs Update. The GetPlugins overloads
 * reload the table each time they are enumerated and return id and virtual path pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Privitix.DAO;

namespace Privitix.Web.UI.Plugin.DAO
{
    public class PagePluginWriterDAO : DAOBase
    {
        private static readonly String m_strPluginTable = "page_plugin";
        
        /// <summary>
        /// Shared by AddPlugin and RemoveByID, so a mix of adds and removals on one instance loads
        /// the table only once and keeps earlier in-memory edits.
        /// </summary>
        private Boolean bIsFilledForAdd = false;

        public PagePluginWriterDAO()
            : base(PagePluginWriterDAO.m_strPluginTable)
        {
            // New rows get ids -1, -2, -3 and so on, which cannot match the positive ids loaded
            // from the table; the real ids are known only after Update and a reload.
            DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].Columns["page_plugin_id"].AutoIncrement = true;
            DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].Columns["page_plugin_id"].AutoIncrementSeed = -1;
            DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].Columns["page_plugin_id"].AutoIncrementStep = -1;
        }
        
        /// <summary>
        /// Insert-or-update keyed on name plus application type. For example, a plugin with the
        /// same name and type as a stored row overwrites that row's description, version and path
        /// instead of adding a duplicate.
        /// </summary>
        public void AddPlugin(PagePlugin pp)
        {
            if (bIsFilledForAdd == false)
            {
                this.Fill("SELECT * FROM " + PagePluginWriterDAO.m_strPluginTable, PagePluginWriterDAO.m_strPluginTable);
                bIsFilledForAdd = true;
            }


            DataRow row = this.FindRow(PagePluginWriterDAO.m_strPluginTable, delegate(DataRow dr)
            {
                // Plain == comparison, so this match is case-sensitive, unlike the type filter in
                // GetPlugins.
                return base.GetString("name", dr) == pp.Name && base.GetString("application_bo_type", dr) == pp.ApplicationBoType;
            });

            if (row == null)
            {
                row = base.DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].NewRow();
            }

            base.SetString(row, "name", pp.Name);
            base.SetString(row, "description", pp.Description);
            base.SetString(row, "application_bo_type", pp.ApplicationBoType);
            base.SetString(row, "version", pp.Version);
            base.SetString(row, "virtual_path", pp.VirtualPath);

            // Only a row made by NewRow above is still detached; a found row already belongs to
            // the table and must not be added again.
            if (row.RowState == DataRowState.Detached)
            {
                base.DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].Rows.Add(row);
            }
        }

        public void RemoveByID(Int32 iPagePluginID)
        {
            if (bIsFilledForAdd == false)
            {
                this.Fill("SELECT * FROM " + PagePluginWriterDAO.m_strPluginTable, PagePluginWriterDAO.m_strPluginTable);
                bIsFilledForAdd = true;
            }

            DataRow row = this.FindRow(PagePluginWriterDAO.m_strPluginTable, delegate(DataRow dr)
            {
                return base.GetInteger("page_plugin_id", dr) == iPagePluginID;
                });

            if (row != null)
            {
                // Delete marks a loaded row for deletion, which is applied by the caller's Update;
                // an unknown id is ignored.
                row.Delete();
            }
        }


        /// <summary>
        /// Returns pairs of page_plugin_id and virtual_path for rows whose application type
        /// matches, ignoring case. A null type is treated as an empty string. The body is an
        /// iterator, so the Fill runs only when enumeration starts, not when the method is called.
        /// </summary>
        public IEnumerable<KeyValuePair<Int32, String>> GetPlugins(String strApplicationBOType)
        {
            this.Fill("SELECT * FROM " + PagePluginWriterDAO.m_strPluginTable, PagePluginWriterDAO.m_strPluginTable);

            foreach (DataRow row in this.DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].Rows)
            {
                if (String.Compare(base.GetString("application_bo_type", row), strApplicationBOType ?? String.Empty, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    yield return new KeyValuePair<Int32, String>(base.GetInteger("page_plugin_id", row), base.GetString("virtual_path", row));
                }
            }
        }

        /// <summary>
        /// Same as the filtered overload but yields every row. The table is refilled at the start
        /// of each enumeration.
        /// </summary>
        public IEnumerable<KeyValuePair<Int32, String>> GetPlugins()
        {
            this.Fill("SELECT * FROM " + PagePluginWriterDAO.m_strPluginTable, PagePluginWriterDAO.m_strPluginTable);

            foreach (DataRow row in this.DataSet.Tables[PagePluginWriterDAO.m_strPluginTable].Rows)
            {
                yield return new KeyValuePair<Int32, String>(base.GetInteger("page_plugin_id", row), base.GetString("virtual_path", row));
            }
        }
    }
}
