/*
 * Reads device-definition mapper rows (dictionary id, name and owning application name) from the
 * message field dictionary tables. Each public method writes its query into m_strSQL, then
 * enumerates Execute() and turns each row into a bag with ReaderToBag. Because the methods are
 * iterators, the query is assigned only when enumeration starts, so the most recently started
 * enumeration sets what GetSqlCommand returns.
 */
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Message.DAO
{
	public class DeviceDefinitionMapperReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Query text shared by every lookup method and overwritten each time one starts
		/// enumerating.
		/// </summary>
		string m_strSQL;

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		public IEnumerable<DeviceDefinitionMapperBag> GetByDeviceDefinition(int iDeviceDefinitionID)
		{
			// The id is joined in as text, so 7 gives "dd.dev_def_id = 7 ". Rows from applications
			// marked deleted are dropped, and results are sorted by name.
			m_strSQL = "SELECT mfd.*, a.name app_name FROM msg_field_dictionary mfd "
				+ "JOIN device_def_msg_field_dictionary dd ON dd.msg_field_dict_id = mfd.msg_field_dict_id "
				+ "JOIN groups g ON g.group_id = mfd.group_id "
				+ "JOIN applications a ON a.application_id = g.application_id "
				+ "WHERE mfd.bo_type = 'WelmeRel.Online.Message.DeviceDefinitionMapper' AND dd.dev_def_id = "
				+ iDeviceDefinitionID + " "
				+ "AND a.deleted <> 1 "
				+ "ORDER BY mfd.name ASC";

			foreach (IDataReader message in Execute())
			{
				yield return ReaderToBag(message);
			}
		}

		public IEnumerable<DeviceDefinitionMapperBag> GetByDeviceDefinitionAndApplication(int iDeviceDefinitionID, int iApplicationID)
		{
			// Unlike GetByDeviceDefinition, this keeps only one application's rows and does not
			// exclude deleted applications.
			m_strSQL = "SELECT mfd.*, a.name app_name FROM msg_field_dictionary mfd "
				+ "JOIN device_def_msg_field_dictionary dd ON dd.msg_field_dict_id = mfd.msg_field_dict_id "
				+ "JOIN groups g ON g.group_id = mfd.group_id "
				+ "JOIN applications a ON a.application_id = g.application_id "
				+ "WHERE mfd.bo_type = 'WelmeRel.Online.Message.DeviceDefinitionMapper' AND dd.dev_def_id = "
				+ iDeviceDefinitionID + " "
				+ "AND g.application_id = " + iApplicationID + " "
				+ "ORDER BY mfd.name ASC";

			foreach (IDataReader message in Execute())
			{
				yield return ReaderToBag(message);
			}
		}

		public IEnumerable<DeviceDefinitionMapperBag> GetByOutFieldID(int iOutFieldID)
		{
			// Finds dictionaries that use the output field in either an entry or a script. UNION
			// removes duplicate rows, and no order is imposed.
			m_strSQL = "SELECT mfd.msg_field_dict_id, mfd.name, a.name app_name "
				+ "FROM msg_field_dictionary mfd "
				+ "JOIN msg_field_dictionary_entry mfde ON mfde.msg_field_dict_id = mfd.msg_field_dict_id "
				+ "JOIN groups g ON g.group_id = mfd.group_id "
				+ "JOIN applications a ON a.application_id = g.application_id "
				+ "WHERE mfde.out_msg_field_id = " + iOutFieldID + " "
				+ "UNION "
				+ "SELECT mfd.msg_field_dict_id, mfd.name, a.name app_name "
				+ "FROM msg_field_dictionary mfd "
				+ "JOIN msg_field_dictionary_script mfds ON mfds.msg_field_dict_id = mfd.msg_field_dict_id "
				+ "JOIN groups g ON g.group_id = mfd.group_id "
				+ "JOIN applications a ON a.application_id = g.application_id "
				+ "WHERE mfds.out_msg_field_id = " + iOutFieldID + " ";

			foreach (IDataReader message in Execute())
			{
				yield return ReaderToBag(message);
			}

		}

		private DeviceDefinitionMapperBag ReaderToBag( IDataReader reader )
		{
			// Reads only these three columns, which every query here selects.
			return new DeviceDefinitionMapperBag( GetInteger( reader, "msg_field_dict_id" ),
				GetString( reader, "name" ),
				GetString( reader, "app_name" ) );
		}

	}
}
