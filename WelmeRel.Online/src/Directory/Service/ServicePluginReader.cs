using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.Service.DAO;
using Privitix.Reflection;

namespace WelmeRel.Online.Directory.Service
{
    /// <summary>
    /// An instance reader to load ServicePlugin objects
    /// </summary>
    public class ServicePluginReader : TypeInstanceReader
    {
        #region accessors
        private ServicePluginReaderDAO m_DAO
        {
            get
            {
                return (ServicePluginReaderDAO)DaoBaseObject;
            }
        }
        #endregion

        /// <summary>
        /// Instantiates a new ServicePluginReader
        /// </summary>
        public ServicePluginReader()
            : base()
        {
            // The cast throws if the factory returns something other than a DAOReaderBase. m_DAO
            // relies on this instance being a ServicePluginReaderDAO.
            DaoBaseObject = (DAOReaderBase)GateDAOFactory.GetDAOFactory().GetServicePluginReaderDAO();
        }

        /// <summary>
        /// Load the service plugin instances that are enabled or disabled
        /// </summary>
        /// <param name="bEnabled">When true all service plugins with enabled set
        /// to true are retreived, when false all service plugins with enabled set
        /// to false are set.</param>
        public void LoadEnabled(bool bEnabled)
        {
            // Filters on the enabled state only. Passing false returns the disabled plugins.
            this.m_DAO.LoadEnabled(bEnabled);
        }

        /// <summary>
        /// Each result row must contain service_plugin_id as a boxed int. The unboxing cast throws
        /// InvalidCastException for other numeric types, and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        protected override int GetInstanceID(Dictionary<string, object> dicArguments)
        {
            return (int)dicArguments["service_plugin_id"];
        }

    }
}
