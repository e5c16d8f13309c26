/*
 * Maps one row of the onewire table to typed properties that read and write through the DAOItem
 * base. The row is identified by device, device definition and variable name. Rows are loaded only
 * through LoadByDevIdDevDefIDVariableName, which fills the item with a query on all three columns.
 * LoadByID throws NotSupportedException. BOType always returns null and ignores assignments.
 */
using System;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	internal abstract class OneWireWriterDAOSQL  : Privitix.DAO.DAOItem
	{
		private const string m_strTableName = "onewire";

		public OneWireWriterDAOSQL() : base(m_strTableName)
		{
		}
		
		public override void LoadByID(int iID)
		{
			throw new NotSupportedException("OneWire table cannot be loaded by an ID");
		}
		
		public override string BOType
		{
			get { return null; }
			set { }
		}
		
		
		internal void LoadByDevIdDevDefIDVariableName(int iDeviceID,int iDeviceDefinitionID,string strVariableName)
		{
			string strSQL = "SELECT * FROM " + m_strTableName + 
							" WHERE device_id = " + iDeviceID + 
							" AND device_definition_id = " + iDeviceDefinitionID + 
							" AND variable_name = '" + EscapeLikeString(strVariableName) + "'";
			Fill(strSQL);
		}
		
		
		
		#region Properties
			
		internal int DeviceID
		{
			get { return GetInteger("device_id"); }
			set { SetInteger("device_id", value); }
		}	
			
		internal int DeviceDefinitionID
		{
			get { return GetInteger("device_definition_id"); }
			set { SetInteger("device_definition_id", value); }
		}	
			
		internal string VariableName
		{
			get { return GetString("variable_name"); }
			set { SetString("variable_name", value); }
		}	
		
		internal string OneWireID
		{
			get { return GetString("one_wire_id"); }
			set { SetString("one_wire_id", value); }
		}

		
		

		#endregion
		
		#region Event Methods
		
		/// <summary>
		/// Overridden with an empty body and no base call, so an inserted row triggers no handling
		/// from this class or from the base version.
		/// </summary>
		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
		}
		#endregion
	}
}
