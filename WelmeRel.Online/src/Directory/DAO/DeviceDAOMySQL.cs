namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Implementation of MySQL DAO for device 
    /// </summary>
    public class DeviceDAOMySQL : DeviceDAOSQL
    {
    }
}
