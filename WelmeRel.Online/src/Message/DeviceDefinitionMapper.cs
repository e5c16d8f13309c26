using System;

using WelmeRel.Online.DAO;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.DAO;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Mapping between MessageFieldDictionary and Device.
    /// </summary>
    [Serialize("messageFieldDictionary")]
    public class DeviceDefinitionMapper : MessageFieldDictionary
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="DeviceDefinitionMapper"/>.
        /// </summary>
        public DeviceDefinitionMapper()
        {
            // Every instance gets its own DeviceDefinitionMapperDAO, which the property below
            // casts to.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetDeviceDefinitionMapperDAO());
        }

        /// <summary>
        /// Gets or sets Device Definition Id.
        /// </summary>
        [Serialize]
        public Int32 DeviceDefinitionId
        {
            get
            {
                return ((DeviceDefinitionMapperDAO)DaoBaseObject).DeviceDefinitionId;
            }

            set
            {
                ((DeviceDefinitionMapperDAO)DaoBaseObject).DeviceDefinitionId = value;
            }
        }
    }

    /// <summary>
    /// Supplementary DeviceDefinitionMapper class to display device definition
    /// in Fleet Admin.
    /// </summary>
    public class DeviceDefinitionMapperBag
    {
        #region Variables...
        Int32 m_iMessageFieldDictID = 0;
        String m_strName = String.Empty;
        String m_strApplicationName = String.Empty;
        #endregion

        #region public Constructors...
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="DeviceDefinitionMapperBag"/> class.
        /// </summary>
        /// <param name="iMessageFieldDictID">
        /// Primary key for DeviceDefinitionMapper or MessageFieldDictionary.
        /// </param>
        /// <param name="strName">
        /// Name specified for DeviceDefinitionMapper.
        /// </param>
        /// <param name="strApplicationName">
        /// Name of the application specified for DeviceDefinitionMapper.
        /// </param>
        public DeviceDefinitionMapperBag(Int32 iMessageFieldDictID, String strName, String strApplicationName)
        {
            m_iMessageFieldDictID = iMessageFieldDictID;
            m_strName = strName;
            m_strApplicationName = strApplicationName;
        }
        #endregion

        #region Public Properties...
        /// <summary>
        /// Gets the PK of MessageDictionary via DeviceDefinitionMapper.
        /// </summary>
        public Int32 MessageFieldDictID
        {
            get
            {
                return m_iMessageFieldDictID;
            }
        }

        /// <summary>
        /// Gets the name of the mapper.
        /// Examples: DEFAULT, AVL2000, Ulbotech UL.
        /// </summary>
        public String Name
        {
            get
            {
                return m_strName;
            }
        }

        /// <summary>
        /// Get the Application name of the mapper.
        /// Examples: MobileResourceManagement
        /// </summary>
        public String ApplicationName
        {
            get
            {
                return m_strApplicationName;
            }
        }

        /// <summary>
        /// Gets the formated name for UI presentation.
        /// Combination of "application name" and "name" with a "/" stripe.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return ToString();
            }
        }
        #endregion

        #region Public Methods...
        /// <summary>
        /// Collects application name and name of the mapper in a string.
        /// Example: MobileResourceManagement / AVL2000
        /// </summary>
        public override string ToString()
        {
            // For example, "MobileResourceManagement" and "AVL2000" give "MobileResourceManagement
            // / AVL2000". A null part shows as empty.
            return ApplicationName + " / " + Name;
        }
        #endregion
    }
}
