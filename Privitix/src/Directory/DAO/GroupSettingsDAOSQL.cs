/*
 * Reads and adds settings for one group. LoadByNamespaceAndGroupID fills the settings table
 * through a join on group_settings and remembers the namespace and group id. NewValue then links a
 * new setting id to that remembered group by adding a group_settings row. The constructor adds the
 * group_settings table, and OnDataSetCreated relates it to settings on setting_id. If NewValue
 * runs before any load, the new row gets group id 0.
 */
using System.Data;
using System.Data.SqlClient;

using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class GroupSettingsDAOSQL : SettingsDAOSQL
    {

        private const string m_strTableName = "group_settings";
        private int m_iGroupID = 0;

        public GroupSettingsDAOSQL()
        {
            AddTable(m_strTableName);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);

            ds.Relations.Add("setting_id", ds.Tables["settings"].Columns["setting_id"],
                ds.Tables[m_strTableName].Columns["setting_id"]);
        }

        public void LoadByNamespaceAndGroupID(string strNamespace, int iGroupID)
        {
            string strSQL =
                "SELECT * FROM settings s INNER JOIN group_settings gs ON gs.setting_id = s.setting_id " +
                " WHERE gs.group_id = " + iGroupID +
                " AND namespace = '" + EscapeString(strNamespace) + "'";

            // The group_settings rows left from an earlier load are cleared, but the join result
            // is filled into settings.
            DataSet.Tables[m_strTableName].Clear();
            Fill(strSQL, "settings");

            Namespace = strNamespace;
            m_iGroupID = iGroupID;
        }

        protected override void NewValue(int iTmpID)
        {
            DataRow newRow = DataSet.Tables[m_strTableName].NewRow();
            newRow["group_id"] = m_iGroupID;
            newRow["setting_id"] = iTmpID;
            DataSet.Tables[m_strTableName].Rows.Add(newRow);
        }
    }
}
