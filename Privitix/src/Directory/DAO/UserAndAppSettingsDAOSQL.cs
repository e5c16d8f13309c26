using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;


using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// DAO Class for setting values that are specific to a user
	/// within an application.
	/// </summary>
	public class UserAndAppSettingsDAOSQL : SettingsDAOSQL{
		private const string m_strTableName = "userandapp_settings";
		private int m_iUserId = 0;
		private int m_iApplicationId = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		public UserAndAppSettingsDAOSQL() {
			AddTable(m_strTableName);
        }

		/// <summary>
		/// Creates relation between the different setting tables.
		/// </summary>
		/// <param name="ds">Dataset.</param>
		protected override void OnDataSetCreated(DataSet ds) {
			base.OnDataSetCreated(ds);
			// This links userandapp_settings to settings by setting_id, so new child rows follow
			// the parent's id once it is saved.
			ds.Relations.Add("userandapp_settings_rel",
				ds.Tables["settings"].Columns["setting_id"],
				ds.Tables[m_strTableName].Columns["setting_id"]);
		}

		

		/// <summary>
		/// Creates the specialized rows, to be linked to the Settings table.
		/// </summary>
		/// <param name="m_iTempId">Temporary Unique ID.</param>
		protected override void NewValue(int m_iTempId) {
			DataRow dr = DataSet.Tables[m_strTableName].NewRow();
			// The user and application ids come from the last LoadByUserAndApp call. Before that
			// call they are 0.
			dr["user_id"] = m_iUserId;
			dr["application_id"] = m_iApplicationId;
			dr["setting_id"] = m_iTempId;
			DataSet.Tables[m_strTableName].Rows.Add(dr);
		}

		/// <summary>
		/// Loads the settings by namespace, application and user ID.
		/// </summary>
		/// <param name="strNamespace">Namespace</param>
		/// <param name="iUserId">UserID.</param>
		/// <param name="iApplicationId">Application ID</param>
		public void LoadByUserAndApp(string strNamespace, int iUserId, int iApplicationId) {
			// Unlike the base loaders, this does not call Reset or filter by bo_type. Calling it
			// again adds rows on top of those already loaded.
			string strSQL =
				"SELECT s.* " +
				"FROM settings s " +
					"INNER JOIN userandapp_settings uas ON uas.setting_id = s.setting_id " +
				"WHERE uas.user_id = " + iUserId + " " +
				"AND uas.application_id = " + iApplicationId + " " +
				"AND namespace = '" + EscapeString(strNamespace) + "'";
			Fill(strSQL, "settings");
			// Namespace and the ids are set after Fill, and NewValue uses them for values added
			// later.
			Namespace = strNamespace;
			m_iUserId = iUserId;
			m_iApplicationId = iApplicationId;
		}
	}
}
