/*
 * Keeps a user's settings in a DataSet that holds settings rows and user_settings link rows,
 * joined by a setting_id relation. LoadByNamespaceAndUserID fills only the settings linked
 * directly to the user. LoadByKey also fetches the named keys that reach the user through groups,
 * applications or the site. Both record the namespace and user id, and NewValue uses that id to
 * link a new setting to this user.
 */
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class UserSettingsDAOSQL : SettingsDAOSQL
    {
        private const string m_strTableName = "user_settings";
        /// <summary>
        /// Stays 0 until a load sets it, so calling NewValue before any load links the setting to
        /// user_id 0.
        /// </summary>
        private int m_iUserId = 0;

        public UserSettingsDAOSQL()
        {
            AddTable(m_strTableName);
        }

        protected override void OnDataSetCreated(System.Data.DataSet ds)
        {
            base.OnDataSetCreated(ds);
            // The base call runs first, so the settings table exists when the relation is added.
            ds.Relations.Add("user_settings_rel", ds.Tables["settings"].Columns["setting_id"], DataSet.Tables[m_strTableName].Columns["setting_id"]);
        }

        protected override void NewValue(int m_iTempId)
        {
            DataRow newRow = DataSet.Tables[m_strTableName].NewRow();
            newRow["user_id"] = m_iUserId;
            newRow["setting_id"] = m_iTempId;
            DataSet.Tables[m_strTableName].Rows.Add(newRow);
        }

        public void LoadByNamespaceAndUserID(string strNamespace, int iUserId)
        {
            string strSQL = "SELECT s.* FROM settings s INNER JOIN user_settings us ON us.setting_id = s.setting_id WHERE us.user_id = " + iUserId + " AND namespace = '" + DAOBase.EscapeString(strNamespace) + "'";
            Fill(strSQL, "settings");

            this.Namespace = strNamespace;
            m_iUserId = iUserId;
        }

        public virtual void LoadByKey(string strNamespace, int iUserID, IEnumerable<string> strArrKeys)
        {
            strNamespace = strNamespace ?? Settings.WelmeRelServerNamespace;

            // Rows are sorted by key, then by source: user 1, group 2, application 3, site 4,
            // other 5; e.g. a key set for both the user and the site returns the user row first.
            string sql = "select settings.* from settings where namespace = '" + DAOBase.EscapeString(strNamespace) + "' AND value_name IN " + DAOBase.BuildWhereInSQLString<string>(strArrKeys) +
                " AND (setting_id in (select setting_id from user_settings where user_id = " + iUserID +
                ") or setting_id in (select gs.setting_id from user_groups ug inner join group_settings gs on gs.group_id = ug.group_id WHERE ug.user_id = " + iUserID +
                ") OR setting_id in (select aps.setting_id from user_groups ug inner join groups g on g.group_id = ug.group_id INNER JOIN app_settings aps ON aps.application_id = g.application_id WHERE ug.user_id = " + iUserID +
                ") OR setting_id in (select setting_id from site_settings)) ORDER BY value_name, CASE bo_type WHEN 'Privitix.Directory.UserSettings' THEN 1 " +
                "WHEN 'Privitix.Directory.GroupSettings' THEN 2 WHEN 'Privitix.Directory.ApplicationSettings' THEN 3 WHEN 'Privitix.Directory.SiteSettings' THEN 4 ELSE 5 END";

            Reset();
            Fill(sql, "settings");

            this.Namespace = strNamespace;
            m_iUserId = iUserID;
        }
    }
}
