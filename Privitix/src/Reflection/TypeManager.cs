using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.IO;

using NLog;

using Privitix.Threading;
using Privitix.DAO;

namespace Privitix.Reflection
{
    /// <summary>
    /// Singleton class that loads assemblies and instantiate the ILoadable objects
    /// </summary>
    public static class TypeManager
    {
        //NLOG
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Loads an ILoadable object
        /// </summary>
        /// <remarks>
        /// Use this method to load the ILoadable object for the Load classification.
        /// </remarks>
        /// <param name="typeInfo">A LoadableType object that contains the TypeName and AssemblyName of the ILoadable object to load</param>
        /// <returns>The desired loaded ILoadable object</returns>
        public static ILoadable Load(LoadableType typeInfo, bool bCallLoad)
        {
            // Any failure, including a type that is not found or is not ILoadable, leaves this
            // path through the catch as a LoadException.
            ILoadable objReturn;
            try
            {
                //Create the ILoadable object
                objReturn = CreateInstance(typeInfo.AssemblyName, typeInfo.TypeName) as ILoadable;
                //Set the LoadableType object in TypeInstance objects. Do it before calling load in case instnace Load method calls base load method
                TypeInstance objTypeInstance = objReturn as TypeInstance;
                // CreateInstance returns null for an unknown type name; the "as" casts then leave
                // both references null and the Load call below throws, which is rethrown as
                // LoadException.
                if (objTypeInstance != null)
                {
                    objTypeInstance.SetLoadableType(typeInfo);
                }

                //Call the ILoadable's Load
                if (bCallLoad)
                {
                    // Sets the LoadableType a second time before Load, which is harmless because
                    // the same typeInfo is passed.
                    TypeManager.Load(objReturn, typeInfo);
                }
            }
            catch (Exception e)
            {
                string strMessage = String.Format("Could not load ILoadable. AssemblyName = {0} TypeName = {1}", typeInfo.AssemblyName, typeInfo.TypeName);
                m_nlog.ErrorException(strMessage, e);
                throw new LoadException(strMessage, e);
            }

            return objReturn;
        }

        /// <summary>
        /// Calls the load on the ILoadable object
        /// </summary>
        /// <remarks>
        /// Call this method to call load on an ILoadable object that had its constructed called.
        /// </remarks>
        /// <param name="loadable">The ILoadable object to call load on</param>
        /// <param name="typeInfo">Passed from the database to load the object</param>
        public static ILoadable Load(ILoadable loadable, LoadableType typeInfo)
        {
            // Callers may pass an object built elsewhere, so the LoadableType is set here as well
            // and not only in the creating overload.
            try
            {
                //Set the LoadableType object in TypeInstance objects. Do it before calling load in case instnace Load method calls base load method
                TypeInstance objTypeInstance = loadable as TypeInstance;
                if (objTypeInstance != null)
                {
                    objTypeInstance.SetLoadableType(typeInfo);
                }

                loadable.Load(typeInfo);
            }
            catch (Exception e)
            {
                string strMessage = String.Format("Could not load ILoadable. AssemblyName = {0} TypeName = {1}", typeInfo.AssemblyName, typeInfo.TypeName);
                m_nlog.ErrorException(strMessage, e);
                throw new LoadException(strMessage, e);
            }

            return loadable;
        }

        /// <summary>
        /// Creates an instance of a type from the named assembly
        /// </summary>
        /// <remarks>
        /// Call this method to create an ILoadable object without calling its load
        /// </remarks>
        /// <param name="strAssemblyName">The loaded ILoadable's assembly name</param>
        /// <param name="strTypeName">The loaded ILoadable's type name</param>
        /// <returns>The created object or null if not found</returns>
        public static object CreateInstance(string strAssemblyName, string strTypeName)
        {
            // The name may be a bare simple name, as the rescan stores it, or a full display name.
            AssemblyName assemblyName = new AssemblyName(strAssemblyName);
            Assembly appAssembly = AssemblyLoader.GetAssemblyLoader().Load(assemblyName);
            BindingFlags iFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // NonPublic is included so types with non-public constructors can be created;
            // ignoreCase is false, so the type name must match exactly.
            return appAssembly.CreateInstance(strTypeName, false, iFlags, null, null, null, null);
        }

        /// <summary>
        /// Loads ILoadable types from the CDP database
        /// </summary>
        /// <remarks>
        /// Call this method to load an ILoadable object from the CDP database
        /// </remarks>
        /// <param name="typeInfo">Passed from the database to load the object</param>
        /// <returns>The loaded ILoadable object or null if not found</returns>
        public static ILoadable Load(LoadableType typeInfo)
        {
            // Creates the instance and also calls its Load; installers pass false to skip Load
            // before Install or Upgrade.
            return TypeManager.Load(typeInfo, true);
        }
        /// <summary>
        /// Scans the application domain for changes in ILoadable objects in the database
        /// </summary>
        /// <remarks>
        /// Call this method to check for changes in the database ILoadable objects.
        /// </remarks>
        public static void RescanLoadableTypes()
        {
            string appDomainPath = AppDomain.CurrentDomain.BaseDirectory;
            RescanLoadableTypes(appDomainPath);
        }

        /// <summary>
        /// Scans the application domain for changes in ILoadable objects in the database in a specific file path
        /// </summary>
        /// <remarks>
        /// Call this method to check for changes in the database ILoadable objects.
        /// </remarks>
        /// <param name="strFilePath">The file location to search for ILoadables</param>
        public static void RescanLoadableTypes(string strFilePath)
        {
            // Each rescan phase opens its own transactions, so one already active on the thread
            // would break the per-type commit and rollback done here.
            if (Transaction.GetThreadTransaction() != null)
            {
                throw new InvalidOperationException("Cannot be called when transaction started in thread");
            }
            // Serializes rescans across threads in this process; the timeout of 0 is passed as
            // given to TimedLock.
            using (TimedLock.Lock(typeof(TypeManager), 0))
            {
                try
                {
                    m_nlog.Info("Scanning for new/removed ILoadables in Path = {0}", strFilePath);
                    TypeCollection collLoadableTypes = new TypeCollection();
                    Dictionary<LoadableType, LoadableAttribute> dicILoadables = null;

                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        // Removal and renaming are done in one transaction, so a failure rolls
                        // back every change in this first phase together.
                        collLoadableTypes.LoadAll();
                        //Get all ILoadable objects in the directory and sub directories
                        dicILoadables = m_FindILoadables(strFilePath);
                        //look for removed ILoadables
                        foreach (LoadableType objLoadableType in collLoadableTypes)
                        {
                            // Comparison relies on LoadableType equality; a type already marked
                            // deleted is not removed again and takes the rename path instead.
                            if (!dicILoadables.ContainsKey(objLoadableType) && !collLoadableTypes.IsDeleted(objLoadableType))
                            {
                                m_nlog.Info("Missing Loadable TypeInfo AssemblyName = {0}, TypeName = {1}", objLoadableType.AssemblyName, objLoadableType.TypeName);
                                collLoadableTypes.RemoveTypeInfo(objLoadableType);
                            }
                            else //assume its just an asembly name change
                            {
                                // Matches by type name alone, so a type moved to another assembly
                                // is renamed instead of being removed and installed again.
                                foreach (LoadableType objTypeFound in dicILoadables.Keys)
                                {
                                    if (objTypeFound.TypeName == objLoadableType.TypeName)
                                    {
                                        if (objTypeFound.AssemblyName != objLoadableType.AssemblyName)
                                        {
                                            collLoadableTypes.UpdateAssemblyName(objLoadableType, objTypeFound);
                                        }
                                        break;
                                    }
                                }
                                foreach (LoadableType objTypeFound in dicILoadables.Keys)
                                {
                                    if (objTypeFound.TypeName == objLoadableType.TypeName)
                                    {
                                        if (objTypeFound.BaseType != objLoadableType.BaseType)
                                        {
                                            collLoadableTypes.UpdateBaseTypeName(objLoadableType, objTypeFound);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // Commit comes after the removals and renames are written, and
                        // collLoadableTypes keeps its state for the later phases.
                        collLoadableTypes.Update();
                        transaction.Commit();
                    }

                    //look for new ILoadables
                    List<LoadableType> lstNewLoadable = new List<LoadableType>();
                    List<LoadableType> lstNewNonInstallable = new List<LoadableType>();
                    List<LoadableType> lstExistingLoadable = new List<LoadableType>();
                    List<LoadableType> lstUpgradeLoadable = new List<LoadableType>();

                    foreach (KeyValuePair<LoadableType, LoadableAttribute> objFoundPair in dicILoadables)
                    {
                        if (!collLoadableTypes.ContainsTypeInfo(objFoundPair.Key))
                        {
                            m_nlog.Info("Found new Loadable TypeInfo AssemblyName = {0}, TypeName = {1}", objFoundPair.Key.AssemblyName, objFoundPair.Key.TypeName);
                            if (objFoundPair.Value.Installable)
                            {
                                lstNewLoadable.Add(objFoundPair.Key);
                            }
                            else
                            {
                                lstNewNonInstallable.Add(objFoundPair.Key);
                            }
                        }
                        else if (collLoadableTypes.IsDeleted(objFoundPair.Key))
                        {
                            lstExistingLoadable.Add(objFoundPair.Key);
                        }

                        // Deleted types go through this check as well, so an undeleted type with a
                        // new file version also gets upgraded.
                        if (collLoadableTypes.ContainsTypeInfo(objFoundPair.Key))
                        {
                            Version objVersion = null;
                            if (!collLoadableTypes.ContainsTypeInfoVersion(objFoundPair.Key, out objVersion))
                            {
                                LoadableType objUpgradedLoadableType = objFoundPair.Key;
                                // When the version differs the out value is taken as the stored
                                // version; it is assumed non-null here.
                                objUpgradedLoadableType.OldVersion = objVersion.ToString();
                                // The found LoadableType has no database ID, so the one from the
                                // stored row is copied onto it before Upgrade.
                                objUpgradedLoadableType.ID = collLoadableTypes.GetTypeInfoDatabaseID(objUpgradedLoadableType);
                                lstUpgradeLoadable.Add(objUpgradedLoadableType);
                            }
                        }
                    }

                    //do inserts with non-installables in seperate transactions so they don't blow up the transactions for the others
                    foreach (LoadableType objLoadableType in lstNewNonInstallable)
                    {
                        // Each non-installable type has its own transaction, so one bad insert
                        // does not undo the others.
                        try
                        {
                            //strory already there, add it to database
                            using (AutoTransaction transaction = new AutoTransaction())
                            {
                                collLoadableTypes.AddTypeInfo(objLoadableType);
                                collLoadableTypes.Update();
                                transaction.Commit();
                            }
                        }
                        catch (Exception e)
                        {
                            m_nlog.ErrorException(String.Format("Error installing type {0}", objLoadableType), e);
                        }
                    }

                    //2nd pass through existing types in case of store and forward insert problems
                    foreach (LoadableType objLoadableType in lstExistingLoadable)
                    {
                        try
                        {
                            //strory already there, add it to database
                            using (AutoTransaction transaction = new AutoTransaction())
                            {
                                // A type found again on disk after being marked deleted is
                                // restored rather than inserted a second time.
                                collLoadableTypes.Undelete(objLoadableType);
                                collLoadableTypes.Update();
                                transaction.Commit();
                            }
                        }
                        catch (Exception e)
                        {
                            m_nlog.ErrorException(String.Format("Error installing type {0}", objLoadableType), e);
                        }
                    }
                    //do install with a dependency resolver do to installable ILoadables
                    foreach (LoadableType objLoadableType in DependencyResolver.ResolveInstallOrder(lstNewLoadable))
                    {
                        try
                        {
                            using (AutoTransaction transaction = new AutoTransaction())
                            {
                                collLoadableTypes.AddTypeInfo(objLoadableType);
                                collLoadableTypes.Update();
                                // Uses the inserted row so Install receives the database ID; Load
                                // is not called before Install.
                                LoadableType objNewLoadable = collLoadableTypes.LastInserted.Value;
                                ILoadable objLoadable = TypeManager.Load(objNewLoadable, false);
                                m_nlog.Info("Calling Install on {0}", objNewLoadable);
                                // Install runs inside the insert's transaction, so a failed
                                // Install also rolls back the type's registration.
                                objLoadable.Install(objNewLoadable);
                                transaction.Commit();
                            }
                        }
                        catch (Exception e)
                        {
                            m_nlog.ErrorException(String.Format("Error installing type {0}", objLoadableType), e);
                        }
                    }
                    //do upgrade with a dependency resolver do to upgraded ILoadables
                    foreach (LoadableType objLoadableType in DependencyResolver.ResolveInstallOrder(lstUpgradeLoadable))
                    {
                        try
                        {
                            //update version of LoadableType to new version
                            ILoadable objLoadable = TypeManager.Load(objLoadableType, false);
                            Transaction objTransaction = null;

                            // An ILoadableExtras can choose manual transaction mode and run
                            // Upgrade without the transaction opened here.
                            if (!(objLoadable is ILoadableExtras) || ((ILoadableExtras)objLoadable).UpgradeTransactionMode != TransactionMode.Manual)
                            {
                                objTransaction = Transaction.BeginTransaction();
                            }
                            try
                            {
                                objLoadable.Upgrade(objLoadableType);
                                // The stored version changes only after Upgrade succeeds, so a
                                // failed upgrade is attempted again on the next rescan.
                                collLoadableTypes.UpdateVersion(objLoadableType);
                                collLoadableTypes.UpdateDescription(objLoadableType);
                                collLoadableTypes.Update();

                                if (objTransaction != null)
                                {
                                    objTransaction.Commit();
                                }
                                m_nlog.Info("Loadable {0} upgraded to version = {1}", objLoadableType, objLoadableType.Version);
                            }
                            catch (Exception e)
                            {
                                m_nlog.ErrorException(String.Format("Error upgrade type {0}", objLoadableType), e);
                                if (objTransaction != null)
                                    objTransaction.Rollback(e);
                            }
                            finally
                            {
                                objTransaction = null;
                            }
                        }
                        catch (Exception e)
                        {
                            m_nlog.ErrorException("Error opening or closing transaction during Upgrade ILoadable", e);
                            m_nlog.Error("Error upgrade type {0}", objLoadableType);
                        }
                    }
                    //remember that if you wrap an ILoadable in a transaction, and the
                    //constructor of that ILoadable changes the state in the database,
                    //it will roll back when you do add type info
                }
                catch (Exception e)
                {
                    // All errors are logged and swallowed, so callers cannot tell whether the
                    // rescan succeeded.
                    m_nlog.ErrorException("Exception Rescanning for new/removed ILoadables in Path = " + strFilePath, e);
                }
            }
        }
        //generate a collection of ILoadable object to LoadableType objects for the current directory (for manual install)
        /// <summary>
        /// Finds all ILoadable types in the current appdomain
        /// </summary>
        /// <returns>A collection of ILoadable to LoadableType objects found</returns>
        public static IDictionary<LoadableType, LoadableAttribute> FindILoadables()
        {
            string appDomainPath = AppDomain.CurrentDomain.BaseDirectory;
            return m_FindILoadables(appDomainPath);
        }

        private static Dictionary<LoadableType, LoadableAttribute> m_FindILoadables(string strSearchPath)
        {
            Dictionary<LoadableType, LoadableAttribute> dicReturn = new Dictionary<LoadableType, LoadableAttribute>();
            // FindInterfaces keeps only interfaces equal to the criteria, so a result of length 1
            // means ILoadable is implemented.
            TypeFilter objFilter = delegate(System.Type typeObj, object criteriaObj)
                {
                    return typeObj.Equals(criteriaObj);
                };
            // Recursion is off, so only DLLs directly in the folder are scanned, despite the
            // comment above.
            foreach (string strDllFileName in m_FindFiles(strSearchPath, "*.dll", false))
            {
                m_nlog.Debug("{0}", strDllFileName);
                try
                {
                    // If one DLL fails, it is logged and scanning goes on with the rest; its types
                    // then look missing and are marked removed.
                    Assembly objAssembly = Assembly.LoadFrom(strDllFileName);
                    foreach (Type objType in objAssembly.GetTypes())
                    {
                        if (objType.IsClass && !objType.IsAbstract)
                        {
                            //Get all the interfaces that the type supports; see if ILoadable interface is implemented
                            Type[] types = objType.FindInterfaces(objFilter, typeof(ILoadable));
                            if (types.Length == 1) //filter returns only ones that match, so count of1 is what we are loking for
                            {
                                //Get LoadableAttribute from the assembly to extract the local description
                                LoadableAttribute[] attributes = (LoadableAttribute[])(objType.GetCustomAttributes(typeof(LoadableAttribute), false));
                                // Types without a LoadableAttribute are ignored even when they
                                // implement ILoadable.
                                if (attributes.Length == 1)
                                {
                                    string strDescription = attributes[0].Description;
                                    KeyValuePair<BaseTypeAttribute, Type>? objpairBaseTypeClass = m_findBaseTypeClass(objType);
                                    string strBaseType = null;
                                    string strBaseTypeDescription = null;

                                    if (objpairBaseTypeClass != null)
                                    {
                                        strBaseType = objpairBaseTypeClass.Value.Value.FullName;
                                        strBaseTypeDescription = objpairBaseTypeClass.Value.Key.Description;
                                    }
                                    FileVersionInfo objFileVersionInfo = FileVersionInfo.GetVersionInfo(strDllFileName);
                                    Version objFileVersion = new Version(objFileVersionInfo.FileVersion);
                                    Version objAssemblyVersion = objType.Assembly.GetName().Version;

                                    if (objFileVersion < objAssemblyVersion)
                                    {
                                        throw new TypeLoadException(String.Format("The file version {0} of the found assembly was lower than the assembly version {1}", objFileVersionInfo.FileVersion, objAssemblyVersion.ToString()));
                                    }

                                    LoadableType typeInfo = new LoadableType(objType.Assembly.GetName().Name, objType.FullName, strDescription, strBaseType, strBaseTypeDescription, objFileVersionInfo.FileVersion.ToString());
                                    // Dictionary.Add throws on a duplicate key, which discards the
                                    // remaining types of that DLL through the catch below.
                                    dicReturn.Add(typeInfo, attributes[0]);
                                }
                            }
                        }
                    }
                }
                catch (ReflectionTypeLoadException e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    foreach (Exception loadException in e.LoaderExceptions)
                    {
                        m_nlog.Error("TypeLoadException Message = " + loadException.Message);
                    }
                    m_nlog.Error("Exception Finding ILoadables trying to load = " + strDllFileName);
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    m_nlog.Error("Exception Finding ILoadables trying to load = " + strDllFileName);
                }
            }
            return dicReturn;
        }
        
        
        
        /// <summary>
        /// Walks up the inheritance chain and stops at the nearest class carrying
        /// BaseTypeAttribute, starting with the type itself; returns null if none has one.
        /// </summary>
        private static KeyValuePair<BaseTypeAttribute, Type>? m_findBaseTypeClass(Type iLoadable)
        {
            //Use depth first search to find most derived class that has a BaseType attribute
            KeyValuePair<BaseTypeAttribute, Type>? objpairReturn = null;
            Stack<Type> objStack = new Stack<Type>();
            objStack.Push(iLoadable);
            while (objStack.Count > 0)
            {
                Type objType = objStack.Pop();
                //Get BaseTypeAttribute from the type to extract the base type description
                BaseTypeAttribute[] attributes = (BaseTypeAttribute[])(objType.GetCustomAttributes(typeof(BaseTypeAttribute), false));
                if (attributes.Length == 1)
                {
                    objpairReturn = new KeyValuePair<BaseTypeAttribute, Type>(attributes[0], objType);
                    break;
                }
                else if (objType.BaseType != null)
                {
                    objStack.Push(objType.BaseType);
                }
            }

            return objpairReturn;
        }
        //This method returns a list of file names found in the dirctory and sub directories
        private static IEnumerable<string> m_FindFiles(string dir, string match, bool bRecursive)
        {
            // A stack is used so that directories are searched without recursion when bRecursive
            // is set.
            Stack<DirectoryInfo> objStack = new Stack<DirectoryInfo>();
            objStack.Push(new DirectoryInfo(dir));
            while (objStack.Count > 0)
            {
                DirectoryInfo objDi = objStack.Pop();
                foreach (FileInfo fi in objDi.GetFiles(match))
                {
                    string strFoundFile = fi.FullName;
                    yield return strFoundFile;
                }
                if (bRecursive)
                {
                    foreach (DirectoryInfo diChild in  objDi.GetDirectories())
                    {
                        objStack.Push(diChild);
                    }
                }
            }
        }
    }
}
