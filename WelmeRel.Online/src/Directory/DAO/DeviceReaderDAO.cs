/*
 * Declares MySQL and MSSQL reader classes that add nothing beyond their DeviceReaderDAOSQL base.
 */
namespace WelmeRel.Online.Directory.DAO
{
    using Privitix.Reflection.DAO;

	public class DeviceReaderDAOMySQL : DeviceReaderDAOSQL
	{
		public DeviceReaderDAOMySQL() : base() { }
	}

	public class DeviceReaderDAOMSSQL : DeviceReaderDAOSQL
    {
        public DeviceReaderDAOMSSQL()
            : base()
        { }

    }

}
