/*
 * Extends the settings DAO with a msg_prov_settings link table, so that settings belong to one
 * message provider. LoadByNamespaceAndProviderID fills the settings and records the provider id,
 * and NewValue then links each new setting to that provider.
 */
using System.Data;

using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Message.DAO
{
	public abstract class MessageProviderSettingsDAOSQL : SettingsDAOSQL
	{
		private const string m_strTableName = "msg_prov_settings";
		private int m_iMsgProvId = 0;

		public MessageProviderSettingsDAOSQL () : base()
		{
			AddTable(m_strTableName);
			this.DataSet.Relations.Add(
				"msg_prov_settings_rel",
				this.DataSet.Tables["settings"].Columns["setting_id"],
				this.DataSet.Tables[m_strTableName].Columns["setting_id"]);
		}

		protected override void NewValue(int m_iTempId)
		{
			//	Create a new msg_prov_settings row
			DataRow row = this.DataSet.Tables[m_strTableName].NewRow();
			// m_iMsgProvId stays 0 until LoadByNamespaceAndProviderID runs, so a setting created
			// before then is linked to provider 0.
			row["msg_prov_id"] = this.m_iMsgProvId; 
			row["setting_id"] = m_iTempId;
			this.DataSet.Tables[m_strTableName].Rows.Add(row);
		}

		public void LoadByNamespaceAndProviderID(string strNamespace, int iMsgProvId)
		{
			string strSQL = "SELECT * FROM settings s " +
				"INNER JOIN " + m_strTableName + " mps ON mps.setting_id = s.setting_id " +
				"WHERE mps.msg_prov_id = " + iMsgProvId;
			
			// Clears link rows left from any earlier load before filling for this provider.
			this.DataSet.Tables[m_strTableName].Clear();
			this.Fill(strSQL, "settings");
			this.Namespace = strNamespace;
			this.m_iMsgProvId = iMsgProvId;
		}
	}
}
