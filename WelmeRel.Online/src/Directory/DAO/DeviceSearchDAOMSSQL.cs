namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for DeviceSearchDAOMSSQL.
	/// </summary>
	public class DeviceSearchDAOMSSQL : DeviceSearchDAOSQL
	{
		/// <summary>
		/// Adds nothing of its own; all SQL Server behaviour comes from DeviceSearchDAOSQL.
		/// </summary>
		public DeviceSearchDAOMSSQL()
		{
		}
	}
}
