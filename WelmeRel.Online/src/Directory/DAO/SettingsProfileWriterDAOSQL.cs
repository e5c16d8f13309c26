/*
 * Reads and writes one row of device_settings_profile through the DAOItem base, with each property
 * mapped to one column. LoadByID fills the item by device_settings_profile_id. IsNew treats an ID
 * of 0 as a row that has not been stored yet.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
	public class SettingsProfileWriterDAOSQL : DAOItem
	{
		public SettingsProfileWriterDAOSQL() 
			: base("device_settings_profile")
		{
		}
		
		public bool IsNew
		{
			get { return this.ID == 0; }
		}
		
		public override void LoadByID(int iID)
		{
			Fill("select * from device_settings_profile where device_settings_profile_id = " + iID);
		}
		

		public string Name
		{
			get { return GetString("name"); }
			set { SetString("name", value); }
		}
		
		public string Template
		{
			get { return GetString("template"); }
			set { SetString("template", value); }
		}
		
		public string Transport
		{
			get { return GetString("transport"); }
			set { SetString("transport", value); }
		}
		
		public int DeviceDefinitionId
		{
			get { return GetInteger("dev_def_id"); }
			set { SetInteger("dev_def_id", value); }
		}	
	}
}
