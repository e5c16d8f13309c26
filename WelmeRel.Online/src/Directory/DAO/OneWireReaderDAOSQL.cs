using System.Collections.Generic;
using System.Data;

namespace WelmeRel.Online.Directory.DAO
{
	internal abstract class OneWireReaderDAOSQL  : Privitix.DAO.DAOReaderBase
	{
		private const string m_strTableName = "onewire";

		/// <summary>
		/// Returns the one wire mappings of a device. The rows are read one at a time while enumerating,
		/// so a large result does not have to be held in memory.
		/// </summary>
		public IEnumerable<OneWireBag> GetDeviceOneWireMappings(int iDeviceID)
		{
			// This body runs only when the result is enumerated, so the query text is set at the
			// first MoveNext and not when the method is called.
			m_strSQL = "SELECT * FROM onewire WHERE device_id = " + iDeviceID;
			
			foreach (IDataReader row in Execute())
			{
				yield return m_toBag(row);
			}
		}
		
		public IEnumerable<OneWireBag> GetDeviceAndDeviceDefinitionOneWireMappings(int iDeviceID,int iDeviceDefinitionID)
		{
			m_strSQL = "SELECT * FROM onewire WHERE device_id = " + iDeviceID + 
						" AND device_definition_id = " + iDeviceDefinitionID;
			
			foreach (IDataReader row in Execute())
			{
				yield return m_toBag(row);
			}
		}

		#region private methods

		/// <summary>
		/// Maps one row of the onewire table to a bag. The row must carry device_id,
		/// device_definition_id, variable_name and one_wire_id columns.
		/// </summary>
		private OneWireBag m_toBag(IDataReader row)
		{
			int iDeviceId = GetInteger(row, "device_id");
			int iDeviceDefinitionId = GetInteger(row, "device_definition_id");
			string strVariableName = GetString(row, "variable_name");
			string strOneWireId = GetString(row, "one_wire_id");
			
			OneWireBag bag = new OneWireBag();
			bag.DeviceID = iDeviceId;
			bag.DeviceDefinitionID = iDeviceDefinitionId;
			bag.VariableName = strVariableName;
			bag.OneWireID = strOneWireId;
			return bag;
		}
		#endregion
		
		private string m_strSQL = null;

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
	}
}
