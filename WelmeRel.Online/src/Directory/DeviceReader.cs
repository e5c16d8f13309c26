using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Logging;
using WelmeRel.Online.DAO;
namespace WelmeRel.Online.Directory
{
    public class DeviceReader : BOReaderBase
    {
        /// <summary>
        /// Constructs a DeviceReader instance.
        /// </summary>
        public DeviceReader()
        {
            // The DAO comes from the factory; m_DAO casts it to DeviceReaderDAOSQL, so any other
            // DAO type fails at the first call.
            this.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetDeviceReaderDAO();
        }

        /// <summary>
        /// Returns an enumerable of DeviceUsageBags. The bag class contains information about work time and driving time
        /// for a device between the given start date and end date.
        /// </summary>
        /// <param name="dtStart">The start date. Will not be converted to UTC.</param>
        /// <param name="dtEnd">Then end date. Will not be converted to UTC.</param>
        /// <returns>Returns an enumerable of DeviceUsageBag. </returns>
        public IEnumerable<DeviceUsageBag> GetUsage(DateTime dtStart, DateTime dtEnd)
        {
            return m_DAO.GetUsage(dtStart, dtEnd); 
        }

        /// <summary>
        /// Returns all devices belonging to an user by the user id. 
        /// </summary>
        public IEnumerable<DeviceBag> GetByOwnerID(int iUserID)
        {
            return m_DAO.GetByOwnerID(iUserID);
        }

        /// <summary>
        /// Retrieves all devices for the passed user Ids. 
        /// </summary>
        /// <param name="UserIDs">Collection of all user Ids to look for. </param>
        /// <returns>An IEnumerable of all devices for the Ids. </returns>
        public IEnumerable<DeviceBag> GetByOwnerIDs(IEnumerable<int> UserIDs)
        {
            return m_DAO.GetByOwnerIDs(UserIDs);
        }

        /// <summary>
        /// Gets all devices based on roleID.
        /// </summary>
        public IEnumerable<DeviceBag> GetByRoleID(int iRoleID)
        {
            return m_DAO.GetByRoleID(iRoleID);
        }

        /// <summary>
        /// Reads all Device bags based on which message field dictionary they use.
        /// </summary>
        /// <param name="iMsgFieldDictID">The msg field dictionary id.</param>
        /// <returns>IEnumerable:<DeviceBag></returns>
        public IEnumerable<DeviceBag> GetByMessageFieldDictionary(int iMsgFieldDictID)
        {
            return m_DAO.GetByMessageFieldDictionary(iMsgFieldDictID);
        }

        /// <summary>
        /// Returns all devices by device type. 
        /// </summary>
        public IEnumerable<DeviceBag> GetByDeviceDefinition(int iDeviceDefinitionID)
        {
            return m_DAO.GetByDeviceDefinition(iDeviceDefinitionID);
        }

        /// <summary>
        /// Returns all devices that are connected to an Tags and have a special device type.
        /// </summary>
        public IEnumerable<DeviceBag> GetByDeviceTypeInTags(int iDeviceDefinitionID, IEnumerable<int> TagsIDs)
        {
            return m_DAO.GetByDeviceTypeInTags(iDeviceDefinitionID, TagsIDs);
        }

        /// <summary>
        /// Gets a list of full device bags, that match both the the specified device type and are members of 
        /// any of the specified tags Ids. 
        /// </summary>
        /// <param name="iDeviceDefinitionID">The device type ID to select.</param>
        /// <param name="TagsIDs">The collection of tags contain given ids have in common.</param>
        /// <returns>A full device bags.</returns>
        public IEnumerable<DeviceBag> GetFullByDevicetypeInTags(int iDeviceDefinitionID, IEnumerable<int> TagsIDs)
        {
            return m_DAO.GetFullByDevicetypeInTags(iDeviceDefinitionID, TagsIDs);
        }

        /// <summary>
        /// Returns all devices that are connected to Tags and one of the device types. 
        /// </summary>
        public IEnumerable<DeviceBag> GetByDeviceTypesInTags(int[] arrDeviceDefinitionIDs, IEnumerable<int> TagsIDs)
        {
            return m_DAO.GetByDeviceTypesInTags(arrDeviceDefinitionIDs, TagsIDs);
        }

        /// <summary>
        /// Returns all devices that are connected to an Application and have a special device type.
        /// </summary>
        public IEnumerable<DeviceBag> GetByDeviceTypeInApplication(int iDeviceDefinitionID, IEnumerable<int> ApplicationIDs)
        {
            return m_DAO.GetByDeviceTypeInApplication(iDeviceDefinitionID, ApplicationIDs);
        }

        /// <summary>
        /// Returns all devices connected to a Tags. 
        /// </summary>
        public IEnumerable<DeviceBag> GetByTags(IEnumerable<int> TagIDs)
        {
            return m_DAO.GetByTags(TagIDs);
        }

        /// <summary>
        /// Returns all devices belonging to an application
        /// </summary>
        public IEnumerable<DeviceBag> GetByApplication(int iApplicationID)
        {
            return m_DAO.GetByApplication(iApplicationID);
        }

        /// <summary>
        /// Gets a list of simple device bags, that match the given query string.
        /// </summary>
        /// <param name="strQuery">The query string to use.</param>
        /// <returns>A list of bags. </returns>
        public IEnumerable<DeviceBag> GetByQuery(string strQuery)
        {
            return m_DAO.GetByQuery(strQuery);
        }

        /// <summary>
        /// Gets a list of simple device bags, that match the given query string and are in state of active 
        /// contact.
        /// </summary>
        /// <param name="strQuery">The query string to use.</param>
        /// <returns>A list of bags. </returns>
        public IEnumerable<DeviceBag> GetActiveByQuery(string strQuery)
        {
            return m_DAO.GetActiveByQuery(strQuery);
        }

        /// <summary>
        /// Returns all devices belonging to a user with a specific command
        /// </summary>
        public IEnumerable<DeviceBag> GetByOwnerIDAndCommand(int iUserID, string strCommandName)
        {
            return m_DAO.GetByOwnerIDAndCommand(iUserID, strCommandName);
        }

        /// <summary>
        /// Gets all the devices in the database.
        /// </summary>
        /// <returns>Returns an <see cref="IEnumerable&lt;DeviceBag&gt;"/> collection that contains all the devices.</returns>
        public IEnumerable<DeviceBag> GetAll()
        {
            return m_DAO.GetAll();
        }

        /// <summary>
        /// Gets a slave device of a master device.
        /// </summary>
        /// <param name="iUserID"> The owner of the device.</param>
        /// <returns>The slave device.</returns>
        public DeviceBag GetSlaveByOwnerID(int iUserID)
        {
            // Loads every device of the owner and then each device's definition until a slave is
            // found, so this makes one extra load per device checked.
            List<DeviceBag> lsDevices = new List<DeviceBag>(GetByOwnerID(iUserID));
            DeviceBag slaveDevice = lsDevices.Find(delegate(DeviceBag db) {

                Device dev = new Device();
                dev.LoadByID(db.ID);

                // A device with no definition does not count as a slave.
                return (dev.DeviceDefinition != null ? dev.DeviceDefinition.IsSlave : false);
            });

            // Returns null when the owner has no slave device, and the first one in DAO order when
            // there are several.
            return slaveDevice;
        }

        /// <summary>
        /// Gets the initial date of the earliest tracked position for a given application. The time zone is UTC.
        /// </summary>
        /// <param name="iApplicationId">The application id.</param>
        /// <returns>The date.</returns>
        public DateTime GetInitialDate(int iApplicationId)
        {
            return m_DAO.GetInitialDate(iApplicationId); 
        }
        
        /// <summary>
        /// Checks if a device is considered active. 
        /// </summary>
        /// <returns>True if the device is in active contact state or false else.</returns>
        public bool CheckDeviceActivity(int iDeviceId, DateTime dtCurrent)
        {
            return m_DAO.CheckDeviceActivity(iDeviceId, dtCurrent);
        }

        /// <summary>
        /// Gets the Data Access Object.
        /// </summary>
        private WelmeRel.Online.Directory.DAO.DeviceReaderDAOSQL m_DAO
        {
            get
            {
                // Throws InvalidCastException if DaoBaseObject is not a DeviceReaderDAOSQL.
                return (WelmeRel.Online.Directory.DAO.DeviceReaderDAOSQL)DaoBaseObject;
            }
        }
    }
}
