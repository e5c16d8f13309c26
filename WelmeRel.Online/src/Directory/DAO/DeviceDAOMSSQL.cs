namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Implementation of MSSQL DAO for device 
    /// </summary>
    public class DeviceDAOMSSQL : DeviceDAOSQL
    {
    }
}
