/*
 * Provides the abstract base for business objects that wrap a data-access object, plus a
 * process-wide registry that maps full type names to concrete classes deriving from BOType. The
 * registry fills lazily: the first CreateObject call scans the application's DLLs under a writer
 * lock, and later lookups take a reader lock. RegisterBOType adds entries by hand, and
 * ClearRegisteredTypes empties the registry and re-arms the scan. Instance members such as Update,
 * ToDataSet, ConcurrencyOption and QueryUtcTimeStamp forward to the DAOBase given through
 * SetDaoObject or SetDaoObjectInternal, so one of those must be called before they are used.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Data;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Threading;
using Privitix.Threading;

#region Json
using Jayrock.Json;
using Jayrock.Json.Conversion;
#endregion

namespace Privitix.DAO
{
    /// <summary>
    /// This is the Base class for a BO object
    /// </summary>
    
    public abstract class BOBase : BOType, IXmlSerializable, IJsonExportable, IDisposable
    {
        #region Private Variables
        
        /// <summary>
        /// Wrapped data-access object, null until a SetDaoObject call. The forwarding members
        /// dereference it without a check, unlike Dispose.
        /// </summary>
        private DAOBase m_daoBaseObject = null;

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Registry keyed by Type.FullName and shared by all threads, guarded by m_rwLockTypes. The
        /// first registration of a name wins, and later types with the same FullName are ignored.
        /// </summary>
        private static Dictionary<string, Type> m_dicRegisteredBOTypes = new Dictionary<string, Type>();
        private static ReaderWriterLock m_rwLockTypes = new ReaderWriterLock();
        /// <summary>
        /// Set once the assembly scan finishes and reset by ClearRegisteredTypes, so the next
        /// CreateObject scans again. CreateObject reads it without the lock, which is why
        /// m_ScanTypes tests it again under the writer lock.
        /// </summary>
        private static bool m_bScanDone = false;
        #endregion

        #region Public Properties
        /// <summary>
        /// Default concurrency management option chosen for the default Update() method.
        /// </summary>
        public static readonly ConcurrencyOption DefaultConcurrencyOption = ConcurrencyOption.LastUpdateWins;

        /// <summary>
        /// Update update into database and all data buffered in the object.
        /// Throws PrivitixConcurrencyException if a concurrency conflict is encountered.
        /// Any other exception might cause data inconsistency.
        /// ConcurrencyOption.LastUpdateWins is used implicitly.
        /// </summary>
        public virtual void Update()
        {
            this.DaoBaseObject.Update();
        }
        
        /// <summary>
        /// BeginTransaction
        /// </summary>
        /// <returns>Transaction oject</returns>
        [Obsolete("Use Transaction.BeginTransaction() instead")]
        public virtual Transaction BeginTransaction()
        {
            return Transaction.BeginTransaction();
        }

        private static void m_ScanTypes()
        {
            // Several threads can pass the unlocked test in CreateObject at once, but only the
            // first to get the writer lock scans; the others find m_bScanDone already true and
            // return.
            using (TimedReaderWriterLock.WriterLock(m_rwLockTypes, 5000, "BOBase.m_ScanTypes"))
            {
                if (!m_bScanDone)
                {
                    // When the domain has a private probing path, only that folder (combined with
                    // the base directory) is scanned instead of the base directory itself.
                    if (AppDomain.CurrentDomain.RelativeSearchPath != null)
                    {
                        m_FindBoTypes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath));
                    }
                    else
                    {
                        m_FindBoTypes(AppDomain.CurrentDomain.BaseDirectory);
                    }
                    m_bScanDone = true;
                }
            }
        }

        /// <summary>
        /// Loads each *.dll directly in the folder, without subfolders because recursion is off. It
        /// registers every non-abstract class that has BOType among its ancestors. A failure on one
        /// file is logged and the loop moves on to the next file. When GetTypes throws, no type
        /// from that assembly is registered.
        /// </summary>
        private static void m_FindBoTypes(string strSearchPath)
        {
            foreach (var file in m_FindFiles(strSearchPath, "*.dll", false))
            {
                try
                {
                    try
                    {
                        Assembly assemblyByStream = Assembly.LoadFrom(file); // Load
                        assemblyByStream = Assembly.Load(assemblyByStream.GetName().Name);  // make sure all dependent assemblies are Loaded too (They can be added to the GAC after the above call, but before the GetTypes, and they fail)

                        foreach (Type objType in assemblyByStream.GetTypes())
                        {
                            if (objType.IsClass && !objType.IsAbstract)
                            {
                                Type baseType = objType;

                                // Walks up the base-class chain. The loop stops on BOType, leaving
                                // baseType non-null, or runs past System.Object to null. Example:
                                // Foo : BOItem : BOBase : BOType stops at BOType, so Foo is
                                // registered; a plain class ends with null and is skipped.
                                while ((baseType = baseType.BaseType) != null)
                                {
                                    if (typeof(BOType).Equals(baseType))
                                    {
                                        break;
                                    }
                                }

                                if (baseType != null)
                                {
                                    if (!m_dicRegisteredBOTypes.ContainsKey(objType.FullName))
                                    {
                                        m_dicRegisteredBOTypes.Add(objType.FullName, objType);
                                    }
                                }
                            }
                        }
                    }
                    catch (ReflectionTypeLoadException rteex)
                    {
                        m_nlog.ErrorException(rteex.GetType().ToString(), rteex);
                        // LoaderExceptions holds one entry per type that failed to load, so each
                        // message is logged separately before the file name.
                        foreach (Exception ex in rteex.LoaderExceptions)
                        {
                            m_nlog.Error("TypeLoadException Message = {0}", ex.Message);
                        }
                        m_nlog.Error("Exception Finding ILoadables trying to load = {0}", file);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(string.Format("Exception Finding ILoadables trying to load = {0}", file), ex);
                    }
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Depth-first walk with an explicit stack that yields full file paths lazily. Because it
        /// is an iterator, the directory reads happen while the caller enumerates, and any IO
        /// exception surfaces at that point.
        /// </summary>
        private static IEnumerable<string> m_FindFiles(string dir, string match, bool bRecursive)
        {
            Stack<DirectoryInfo> workingDirectories = new Stack<DirectoryInfo>();

            workingDirectories.Push(new DirectoryInfo(dir));

            while (workingDirectories.Count > 0)
            {
                DirectoryInfo currentDir = workingDirectories.Pop();

                foreach (FileInfo fileInfo in currentDir.GetFiles(match))
                {
                    yield return fileInfo.FullName;
                }

                if (bRecursive)
                {
                    foreach (DirectoryInfo directoryInfo in currentDir.GetDirectories())
                    {
                        workingDirectories.Push(directoryInfo);
                    }
                }
            }
        }

        public static BOType CreateObject(string strBOType)
        {
            return CreateObject(strBOType, null);
        }

        /// <summary>
        /// Resolves a registered name and builds an instance, choosing the constructor that matches
        /// arrArguments; null selects the parameterless one. An unknown name raises
        /// NotFoundException, and a failed first scan still marks the scan as done.
        /// </summary>
        public static BOType CreateObject(string strBOType, Object[] arrArguments)
        {
            BOType retVal = null;

            if (!m_bScanDone) m_ScanTypes();

            Type type = null;
            using (TimedReaderWriterLock.ReaderLock(m_rwLockTypes, "BOBase.CreateObject"))
            {
                try
                {
                    // A closed generic name such as "Ns.Box`1[[System.Int32, ...]]" is looked up
                    // by the text before the first '[', here "Ns.Box`1", which is the FullName the
                    // scan stored for the open generic class.
                    if (strBOType.Contains("`") && strBOType.Contains("[")) // Probably a generic type
                    {
                        string strTypeToLookup = strBOType.Substring(0, strBOType.IndexOf('['));
                        type = m_dicRegisteredBOTypes[strTypeToLookup];
                    }
                    else
                    {
                        type = m_dicRegisteredBOTypes[strBOType];
                    }
                }
                catch (KeyNotFoundException)
                {
                    throw new NotFoundException(String.Format("bo_type {0} is not registered and cannot be created", strBOType));
                }
            }
            
            // The registry holds only the open generic definition, so the full name with type
            // arguments is handed to the owning assembly to build the closed type, together with
            // the same constructor arguments.
            if (type.IsGenericType)
            {
                retVal = (BOType)type.Assembly.CreateInstance(strBOType, false, BindingFlags.Default, null, arrArguments, null, null);
            }
            else
            {
                retVal = (BOType)Activator.CreateInstance(type, arrArguments);
            }
            return retVal;
        }

        /// <summary>
        /// Does not set m_bScanDone, so a later first CreateObject still scans; the hand-registered
        /// entry survives because the scan skips names that are already present.
        /// </summary>
        public static void RegisterBOType(Type BOType)
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLockTypes, "BOBase.RegisterBOType"))
            {
                if (!m_dicRegisteredBOTypes.ContainsKey(BOType.FullName))
                {
                    m_dicRegisteredBOTypes.Add(BOType.FullName, BOType);
                }
            }
        }

        public static bool IsRegistered(Type BOType)
        {
            using (TimedReaderWriterLock.ReaderLock(m_rwLockTypes, "BOBase.IsRegistered"))
            {
                return (m_dicRegisteredBOTypes.ContainsKey(BOType.FullName));
            }
        }

        public static bool IsRegistered(string strBOType)
        {
            using (TimedReaderWriterLock.ReaderLock(m_rwLockTypes, "BOBase.IsRegistered"))
            {
                return (m_dicRegisteredBOTypes.ContainsKey(strBOType));
            }
        }

        /// <summary>
        /// Also resets m_bScanDone, so the next CreateObject rescans the DLLs and adds discovered
        /// types back alongside any registered afterwards.
        /// </summary>
        public static void ClearRegisteredTypes()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLockTypes, "BOBase.ClearRegisteredTypes"))
            {
                m_dicRegisteredBOTypes.Clear();
                m_bScanDone = false;
            }
        }

        public virtual DataSet ToDataSet()
        {
            return this.DaoBaseObject.DataSet;
        }
        

        /// <summary>
        /// Used by BOList and others to read the current ConcurrenceOption from the underlying DaoBaseObject.
        /// </summary>
        public ConcurrencyOption ConcurrencyOption
        {
            // Reads the field directly rather than the virtual DaoBaseObject, so a subclass
            // override of DaoBaseObject is not consulted here or in QueryUtcTimeStamp.
            get
            {
                return m_daoBaseObject.ConcurrencyOption;
            }
        }
        #endregion

        #region Special Kind of NO Public Properties
        protected virtual DAOBase DaoBaseObject
        {
            get { return m_daoBaseObject; }
        }

        /// <summary>
        /// Virtual so subclasses can act when the DAO is attached; BOList uses it to stamp its type
        /// on the DAOList.
        /// </summary>
        protected virtual void SetDaoObject(DAOBase daoObject)
        {
            m_daoBaseObject = daoObject;
        }

        /// <summary>
        /// Sets the field without virtual dispatch; BOList's indexer uses it to attach each list
        /// row to a new item wrapper, so no subclass override of SetDaoObject runs.
        /// </summary>
        internal void SetDaoObjectInternal(DAOBase daoObject)
        {
            m_daoBaseObject = daoObject;
        }

        #endregion
        #region Protected Properties
        /// <summary>
        /// This is the UTC Date and Time the object was loaded.
        /// Others can make changes while this object is loaded.
        /// Returned as UTC.
        /// </summary>
        [Privitix.Serialization.Serialize("queryTimeStamp")]
        public virtual DateTime QueryUtcTimeStamp
        {
            get
            {
                return m_daoBaseObject.QueryTimeStamp;
            }
        }
        #endregion

        #region Public Overwriten Methods
        public XmlSchema GetSchema()
        {
            // Documented on MSDN to return null.
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        public virtual void WriteXml(XmlWriter writer)
        {
            Privitix.Serialization.Xml.Serialize(this, writer);
        }

        #region Json

        /// <summary>
        /// Exports this specific object as a Json string.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        public void Export(ExportContext context, JsonWriter writer)
        {
            // Jayrock calls this interface method; it routes to the overridable ExportJSON so
            // subclasses can change the output.
            ExportJSON(context, writer);
        }

        /// <summary>
        /// Exports this specific object as a Json string.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        protected virtual void ExportJSON(ExportContext context, JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes only the wrapped DAO, and only when one was set; the object itself keeps its
        /// reference afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_daoBaseObject != null)
                m_daoBaseObject.Dispose();
        }

        #endregion
        #endregion
    }
}
