using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;


using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// DAO Class for site wide setting values.
	/// </summary>
	public class SiteSettingsDAOSQL : SettingsDAOSQL{
		private const string m_strTableName = "site_settings";
		private const string m_strRelationName = "site_settings_rel";

		/// <summary>
		/// Constructor
		/// </summary>
		public SiteSettingsDAOSQL() {
			AddTable(m_strTableName);
		}

		/// <summary>
		/// Creates relation between the different setting tables.
		/// </summary>
		/// <param name="ds">Dataset.</param>
		protected override void OnDataSetCreated(DataSet ds) {
			base.OnDataSetCreated(ds);
			// This links each site_settings row to its parent settings row by setting_id, so
			// temporary negative ids carry through to the child rows.
			ds.Relations.Add(m_strRelationName,
				ds.Tables["Settings"].Columns["setting_id"],
				ds.Tables[m_strTableName].Columns["setting_id"]);
		}

		

		/// <summary>
		/// Creates the specialized rows, to be linked to the Settings table.
		/// </summary>
		/// <param name="m_iTempId">Temporary Unique ID.</param>
		protected override void NewValue(int m_iTempId) {
			// The child row holds only the temporary setting_id. It is linked to the settings row
			// that SetValue has just added.
			DataRow dr = DataSet.Tables[m_strTableName].NewRow();
			dr["setting_id"] = m_iTempId;
			DataSet.Tables[m_strTableName].Rows.Add(dr);
		}

		public override void LoadByNamespace(string strNamespace) {
			// The child table is cleared here because the base Reset only covers the settings
			// table. Without this, old site_settings rows would pile up.
			DataSet.Tables[m_strTableName].Clear();
			base.LoadByNamespace(strNamespace);
		}

		public override void LoadByValueNameAndNamespace(string strValueName, string strNamespace) {
			DataSet.Tables[m_strTableName].Clear();
			base.LoadByValueNameAndNamespace(strValueName, strNamespace);
		}

		/// <summary>
		/// Method that subclasses can implement, to fill in aditional information
		/// in the dataset after its base has been filled with information.
		/// Used for difficult joins, that does not work when you specify a
		/// where clause that goes outside the base table.
		/// </summary>
		protected override void OnLoaded(string strTableName) {
			//-- We want to fetch all the specialized settings --
			if (strTableName == "settings") {
				// This runs after settings is filled, so the IN list covers exactly the settings
				// that were just loaded.
				List<int> ints = new List<int>();
				//-- Build list of the SettingIDs we have loaded --
				foreach (DataRow dr in BaseTable.Rows) {
					int iSettingsID = GetInteger("setting_id", dr);
					ints.Add(iSettingsID);
				}

				//-- Fetch the associated extended SiteSettings data --
				if (ints.Count > 0) {
					string strSQLWhereIN = BuildWhereInSQLString<int>(ints);
					Fill(
						"SELECT * " +
						"FROM " + m_strTableName + " " +
						"WHERE setting_id IN " + strSQLWhereIN, m_strTableName);
				}
			}
			// The base call comes last so the item list is rebuilt after the child rows are
			// present.
			base.OnLoaded(strTableName);
		}
	}
}
