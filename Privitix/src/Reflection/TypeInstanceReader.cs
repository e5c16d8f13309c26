using System;
using System.Collections;
using System.Collections.Generic;
using NLog;

using Privitix.DAO;
using Privitix.Threading;
using Privitix.Reflection.DAO;

namespace Privitix.Reflection
{
    /// <summary>
    /// Pseudo super class for all the reader objects for loading instances of a specific TypeInstance object
    /// </summary>
    public abstract class TypeInstanceReader : BOReaderBase
    {
        //NLOG
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Casts the base DAO object on every access, so a derived reader that set a DAO of another
        /// type fails here with an invalid cast rather than yielding null.
        /// </summary>
        private TypeInstanceReaderDAOSQL m_DAO { 
            get {
                return (TypeInstanceReaderDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Returns all LoadableType objects for this TypeInstanceReader
        /// </summary>
        public virtual IEnumerable<LoadableType> LoadLoadableTypes
        {
            get
            {
                // Checked lazily on first enumeration, not when the property is read, because the
                // getter is an iterator.
                if (m_DAO == null)
                {
                    throw new InvalidOperationException("Derived class " + this.GetType() + " did not set DAO object");
                }
                // Each row dictionary from Execute is passed both to the LoadableType and to
                // GetInstanceID, so a derived reader reads its instance ID from the same row.
                foreach (Dictionary<string, object> dicExecuteData in m_DAO.Execute())
                {
                    LoadableType lType = new LoadableType(dicExecuteData, GetInstanceID(dicExecuteData));
                    yield return lType;
                }
            }
        }
        /// <summary>
        /// Returns the type with the instance ID parameter
        /// </summary>
        /// <param name="iInstanceID">The Instance ID of the type that should be returned</param>
        /// <returns>The LoadableType that has the specified instance ID</returns>
        public virtual LoadableType? GetLoadableType(int iInstanceID)
        {
            LoadableType? lTypeReturn = null;
            // Re-runs the DAO query on each call; the loop stops at the first match and returns
            // null when no row has this instance ID.
            foreach (LoadableType lType in this.LoadLoadableTypes)
            {
                if (lType.InstanceID == iInstanceID)
                {
                    lTypeReturn = lType;
                    break;
                }
            }
            return lTypeReturn;
        }

        /// <summary>
        /// Returns the type with the type name parameter
        /// </summary>
        /// <param name="strTypeName">The type name of the type that should be returned</param>
        /// <returns>The LoadableType that has the specified type name</returns>
        public virtual LoadableType? GetLoadableType(string strTypeName)
        {
            LoadableType? lTypeReturn = null;
            // Matches by exact, case-sensitive type name; the first row with that name wins when
            // several instances share a type.
            foreach (LoadableType lType in this.LoadLoadableTypes)
            {
                if (lType.TypeName == strTypeName)
                {
                    lTypeReturn = lType;
                    break;
                }
            }
            return lTypeReturn;
        }

        /// <summary>
        /// Returns the sub-class of T with this reader class
        /// </summary>
        public virtual IEnumerable<T> GetInstancesOf<T>() where T : ILoadable
        {
            foreach (LoadableType lType in LoadLoadableTypes)
            {
                // A type that throws LoadException stays null, and null is never an instance of T,
                // so failed loads are skipped without logging.
                ILoadable objLoadable = null;
                try
                {
                    objLoadable = TypeManager.Load(lType);
                }
                catch (LoadException)
                {
                    //swallow
                }
                // Loaded objects that are not of T are filtered out silently, so the count can be
                // lower than the number of registered types.
                if (objLoadable is T)
                {
                    yield return (T)objLoadable;
                }
            }
        }
        /// <summary>
        /// Returns all ILoadable objects for this TypeInstanceReader
        /// </summary>
        public virtual IEnumerable<ILoadable> LoadableInstances
        {
            get
            {
                foreach (LoadableType lType in LoadLoadableTypes)
                {
                    // Unlike GetInstancesOf, failures here are logged before being skipped, and
                    // the enumeration goes on with the next type.
                    ILoadable objReturn = null;
                    try
                    {
                        objReturn = TypeManager.Load(lType);
                    }
                    catch (LoadException e)
                    {
                        //Log exception and keep going
                        m_nlog.ErrorException(e.GetType().ToString(), e);
                        m_nlog.Error("Error in TypeInstanceReader.LoadableInstances loading LoadableType = {0}", lType);
                    }
                    if (objReturn != null)
                    {
                        yield return objReturn;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the Instance ID of the TypeInstance object using the parameterected to the derived Search method
        /// </summary>
        /// <param name="dicArguments">The same dictionary passed into the Execute method</param>
        protected abstract int GetInstanceID(Dictionary<string, object> dicArguments);

    }
}
