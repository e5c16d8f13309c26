using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Privitix.Reflection;

using WelmeRel.Online.Directory.DAO;

using WelmeRel.Online.DAO;

using Privitix.Serialization;


namespace WelmeRel.Online.Directory
{
    /// <summary>
	/// Reads device definitions from the database.
	/// </summary>
    [Serialize()]
    public class DeviceDefinitionReader : TypeInstanceReader
    {
        /// <summary>
        /// Constructor. Populates database object.
        /// </summary>
        public DeviceDefinitionReader()
        {
            // The cast to DAOReaderBase lets the base reader drive loading; the DAO property below
            // later casts the same object to DeviceDefinitionReaderDAOSQL, so the factory must
            // return that type or every query throws InvalidCastException.
            this.DaoBaseObject = (Privitix.DAO.DAOReaderBase)GateDAOFactory.GetDAOFactory().GetDeviceDefinitionReaderDAO();
        }

        /// <summary>
        /// Gets device definition by ID.
        /// </summary>
        /// <param name="iDeviceDefinitionID">Device definition ID to search for.</param>
        /// <returns>Device definition or null.</returns>
        public virtual DeviceDefinition GetByID(int iDeviceDefinitionID)
        {
            DeviceDefinition deviceDefinition = null;

            // The DAO call fills LoadableInstances as a side effect; the loop must run after it,
            // or it reads the results of the previous query.
            this.DAO.GetByID(iDeviceDefinitionID);

            // If several rows match, the last one wins; if none match, null is returned.
            foreach (ILoadable loadable in LoadableInstances)
            {
                deviceDefinition = (DeviceDefinition)loadable;
            }

            return deviceDefinition;
        }

        public DeviceDefinition GetByGuid(Guid guid)
        {
            DeviceDefinition deviceDefinition = null;

            // Same pattern as GetByID: null when no row matches, the last instance when several
            // do.
            this.DAO.GetByGuid(guid);

            foreach (ILoadable loadable in LoadableInstances)
            {
                deviceDefinition = (DeviceDefinition)loadable;
            }

            return deviceDefinition;
        }
        /// <summary>
        /// Gets device definition by name and namespace.
        /// </summary>
        /// <param name="strName">Device definition name to search for.</param>
        /// <param name="strNamespaceName">Namespace name.</param>
        /// <returns>Device definition or null.</returns>
        public virtual DeviceDefinition LoadByNameAndNamespace(string strName, string strNamespaceName)
        {
            DeviceDefinition deviceDefinition = null;

            this.DAO.LoadByNameAndNamespace(strName, strNamespaceName);

            foreach (ILoadable loadable in LoadableInstances)
            {
                deviceDefinition = (DeviceDefinition)loadable;
            }

            return deviceDefinition;
        }

        /// <summary>
        /// Gets device definitions with specified protocol.
        /// </summary>
        /// <param name="strProtocol">Name of protocol to find.</param>
        /// <returns>IEnumerable (that can be used in foreach).</returns>
        public virtual IEnumerable<DeviceDefinition> LoadByProtocol(string strProtocol)
        {
            // This is an iterator, so the query runs only when enumeration starts, not when the
            // method is called. Enumerating twice runs it twice.
            this.DAO.LoadByProtocol(strProtocol);

            foreach (ILoadable loadable in LoadableInstances)
            {
                yield return (DeviceDefinition)loadable;
            }

            yield break;
        }

        /// <summary>
        /// Loads all device definitions in the database.
        /// </summary>
        /// <returns>IEnumerable with device definition objects</returns>
        public virtual IEnumerable<DeviceDefinition> LoadAll()
        {
            this.DAO.LoadAll();

            foreach (ILoadable loadable in LoadableInstances)
            {
                yield return (DeviceDefinition)loadable;
            }

            yield break;
        }

        /// <summary>
        /// Loads device definitions for protocols.
        /// </summary>
        /// <returns>IEnumerable with device definition objects</returns>
        public virtual IEnumerable<DeviceDefinition> LoadAllForProtocols()
        {
            this.DAO.LoadAllForProtocols();

            foreach (ILoadable loadable in LoadableInstances)
            {
                yield return (DeviceDefinition)loadable;
            }

            yield break;
        }
    

        /// <summary>
        /// Loads DeviceDefinitions in whose MsgFieldDictionary these message field dictionaries
        /// are used.
        /// </summary>
        /// <param name="iMessageFieldDictionaryIDs">IDs of message field dictionaries.</param>
        /// <returns>IEnumerable with device definition objects</returns>
        public virtual IEnumerable<DeviceDefinition> LoadByMessageFieldDictionaries(int[] iMessageFieldDictionaryIDs)
        {
            // The IDs are passed straight to the DAO; how an empty or null array is handled
            // depends on the DAO.
            this.DAO.LoadByMessageFieldDictionaries(iMessageFieldDictionaryIDs);

            foreach (ILoadable loadable in LoadableInstances)
            {
                yield return (DeviceDefinition)loadable;
            }

            yield break;
        }

        public virtual IEnumerable<DeviceDefinition> LoadByType(string strType)
        {
            this.DAO.LoadByType(strType);

            foreach (ILoadable loadable in LoadableInstances)
            {
                yield return (DeviceDefinition)loadable;
            }

            yield break;
        }

        /// <summary>
        /// Deferred like LoadByProtocol. Because all readers share one LoadableInstances list,
        /// starting another query on this reader while enumerating can change or break the running
        /// loop.
        /// </summary>
        public virtual IEnumerable<DeviceDefinition> LoadByTypes(string[] arrTypes)
        {
            this.DAO.LoadByTypes(arrTypes);

            foreach (ILoadable loadable in LoadableInstances)
            {
                yield return (DeviceDefinition)loadable;
            }

            yield break;
        }
    	
        /// <summary>
        /// Property that gets the strongly typed DAO object.
        /// </summary>
        protected virtual DeviceDefinitionReaderDAOSQL DAO
        {
            // Throws InvalidCastException if DaoBaseObject was replaced with another DAO type.
            get { return (DeviceDefinitionReaderDAOSQL)this.DaoBaseObject; }
        }

        /// <summary>
        /// Gets instance ID from the loaded arguments.
        /// </summary>
        protected override int GetInstanceID(Dictionary<string, object> dicArguments)
        {
            // Every row loaded by this reader must carry an int "dev_def_id" column; a missing key
            // throws KeyNotFoundException and a boxed non-int value throws InvalidCastException.
            return (int)dicArguments["dev_def_id"];
        }

    }
}
