/*
 * Loads the settings of one namespace that are linked to one application through the app_settings
 * table, and adds a link row for each new setting. It extends the generic settings access with
 * that link table and a relation to it.
 */
using System.Data;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary description for ApplicationSettingsDAOSQL.
    /// </summary>
    public class ApplicationSettingsDAOSQL : SettingsDAOSQL
    {
        private const string m_strTableName = "app_settings";
        private int m_iAppID = 0;

        public ApplicationSettingsDAOSQL()
        {
            AddTable(m_strTableName);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);
            // The relation ties each app_settings row to its parent settings row by setting_id.
            ds.Relations.Add("app_settings_rel", ds.Tables["settings"].Columns["setting_id"], ds.Tables[m_strTableName].Columns["setting_id"]);
        }

        /// <summary>
        /// Adds a link row for a new setting. The row uses the application id stored by the last
        /// LoadByNamespaceAndApplicationID call, which is 0 before any load.
        /// </summary>
        protected override void NewValue(int m_iTempId)
        {
            DataRow tempRow = DataSet.Tables[m_strTableName].NewRow();
            tempRow["application_id"] = m_iAppID;
            tempRow["setting_id"] = m_iTempId;
            DataSet.Tables[m_strTableName].Rows.Add(tempRow);
        }

        public void LoadByNamespaceAndApplicationID(string strNamespace, int iAppID)
        {
            string strCmd = "SELECT s.* FROM settings s INNER JOIN app_settings aps ON aps.setting_id = s.setting_id " +
                "WHERE aps.application_id = " + iAppID + " AND s.namespace = '" + Privitix.DAO.DAOBase.EscapeString(strNamespace) + "'";
            DataSet.Tables[m_strTableName].Clear(); // Nödvändigt om klassinstansen använts tidigare
            Fill(strCmd, "settings");
            // The namespace and application id are stored after the fill, so later NewValue calls
            // link new settings to this application.
            Namespace = strNamespace;
            m_iAppID = iAppID;
        }
    }
}
