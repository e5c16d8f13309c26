/*
 * Searches the device table, loading every device of one owner together with its message field
 * dictionary row.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for DeviceSearchDAOSQL.
	/// </summary>
	public abstract class DeviceSearchDAOSQL: DAOSearch
	{
		public DeviceSearchDAOSQL() : base("device")
		{
		}

		public virtual void LoadByUserID(int iUserID)
		{
			// LEFT JOIN keeps devices lacking a dictionary match, with null dictionary columns.
			string strSQL = "SELECT * FROM device d LEFT JOIN msg_field_dictionary mfd ON mfd.msg_field_dict_id = d.msg_field_dict_id WHERE d.owner_id =" + iUserID;
			Fill(strSQL);
		}

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
