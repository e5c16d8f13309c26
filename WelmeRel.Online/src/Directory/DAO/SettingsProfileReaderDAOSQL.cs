/*
 * Reads device settings profiles from the device_settings_profile table, either as
 * SettingsProfileBag objects or as lists of ids. Each public method first stores its query in
 * m_strSql, which GetSqlCommand hands to the base Execute, and then reads the rows. The list
 * methods read every row into a list before returning. Because of that, a later call cannot
 * replace the query before it runs.
 */
using Privitix.DAO;
using System.Data;
using System.Collections.Generic;

namespace WelmeRel.Online.Directory.DAO
{
	public class SettingsProfileReaderDAOSQL : DAOReaderBase
	{
		private string m_strSql;
		

		protected override string GetSqlCommand()
		{
			return m_strSql;
		}

		public IEnumerable<SettingsProfileBag> GetAllForDeviceDefinition(int iDeviceDefinitionId)
		{
			m_strSql = "select * from device_settings_profile where dev_def_id = " + iDeviceDefinitionId;
			
			List<SettingsProfileBag> lResult = new List<SettingsProfileBag>();
			
			foreach (IDataReader row in Execute())
			{
				lResult.Add(new SettingsProfileBag()
				{
					Id = GetInteger(row, "device_settings_profile_id"),
					Name = GetString(row, "name"),
					Template = GetString(row, "template"),
					Transport = GetString(row, "transport"),
					DeviceDefinitionId = GetInteger(row, "dev_def_id")
				});
				
			}
			
			return lResult;
		}
		
		public IEnumerable<int> GetAllIdsForDeviceDefinition(int iDeviceDefinitionId)
		{
			m_strSql = "select device_settings_profile_id from device_settings_profile where dev_def_id = " + iDeviceDefinitionId;
			
			List<int> lResult = new List<int>();
			
			foreach (IDataReader row in Execute())
			{
				lResult.Add(GetInteger(row, "device_settings_profile_id"));
			}
			
			return lResult;
		}
		
		
		public SettingsProfileBag GetById(int id)
		{
			m_strSql = "select * from device_settings_profile where device_settings_profile_id = " + id;
			foreach (IDataReader row in Execute())
			{
				// Returns on the first row, so if several rows share the id only the first is
				// used. With no rows the loop ends and null is returned.
				return (new SettingsProfileBag()
				{
					Id = GetInteger(row, "device_settings_profile_id"),
					Name = GetString(row, "name"),
					Template = GetString(row, "template"),
					Transport = GetString(row, "transport"),
					DeviceDefinitionId = GetInteger(row, "dev_def_id")
				});
			}
			
			return null;
		}
	}
}
