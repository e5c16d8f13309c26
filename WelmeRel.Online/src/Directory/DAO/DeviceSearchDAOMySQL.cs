namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for DeviceSearchDAOMySQL.
	/// </summary>
	public class DeviceSearchDAOMySQL : DeviceSearchDAOSQL
	{
		/// <summary>
		/// Adds nothing of its own; all MySQL behaviour comes from DeviceSearchDAOSQL.
		/// </summary>
		public DeviceSearchDAOMySQL()
		{
		}
	}
}
