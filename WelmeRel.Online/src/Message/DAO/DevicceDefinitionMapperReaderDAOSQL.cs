using Privitix.DAO;

namespace WelmeRel.Online.Message.DAO
{
    /// <summary>
    /// DAO for DeviceDefinitionMapper, works with MySQL
    /// </summary>
    public class DeviceDefinitionMapperReaderDAOMySQL : DeviceDefinitionMapperReaderDAOSQL
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionMapperReaderDAOMySQL()
            : base()
        {
        }
    }
    /// <summary>
    /// DAO for DeviceDefinitionMapper, works with Microsoft SQL
    /// </summary>
    public class DeviceDefinitionMapperReaderDAOMSSQL : DeviceDefinitionMapperReaderDAOSQL
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionMapperReaderDAOMSSQL()
            : base()
        {
        }
    }
}
