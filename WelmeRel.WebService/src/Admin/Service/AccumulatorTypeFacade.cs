using System;
using System.Collections.Generic;
using WelmeRel.Online.Accumulator;
using System.Reflection;
using Privitix.Directory.Security;
using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.Online.Accumulator.Command;

namespace WelmeRel.Admin.Service
{
    /// <summary>
    /// Methods for manipulating AccumulatorTypes
    /// </summary>
    /// <remarks>
    /// This is one part of the web service, with the task
    /// of manipulating AccumulatorTypes.
    /// It is a part of the AdministrationFacade class and has
    /// it's own documentation file
    /// </remarks>
    public abstract class AccumulatorTypeFacade : AdministrationFacade
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Helpers

        /// <summary>
        /// Find all loaded subclasses of the specified superclass.
        /// </summary>
        /// <param name="superClass">Superclass to find subclasses of.</param>
        /// <returns>All found subclasses.</returns>
        IEnumerable<Type> GetSubclassesOf(Type superClass)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] allTypes;
                try
                {
                    allTypes = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    m_nlog.Debug(String.Format("Failed to load some types from assembly {0}:", assembly.FullName));
                    foreach (Exception loaderEx in ex.LoaderExceptions)
                        m_nlog.Debug(loaderEx.Message);
                    allTypes = ex.Types;
                }
                foreach (Type t in allTypes)
                    if (t != null && t.IsSubclassOf(superClass))
                        yield return t;
            }
        }

        #endregion

        #region GetAccumulatorClasses

        /// <summary>
        /// Gets all loaded Accumulator subclasses and
        /// returns a AccumulatorClassBag for every one of them.
        /// </summary>
        /// <param name="iApplicationID">ApplicationID to check for privilege.</param>
        /// <returns>Class information bags</returns>
        /// <exception cref="AuthorizationException">Session token doesn't have correct privileges.</exception>
        /// <exception cref="RpcInvalidSessionException">No session with that token exists.</exception>
        public IDictionary<string, AccumulatorClassBag> GetAccumulatorClasses(int iApplicationID)
        {
            // Throws exceptions if the session is invalid
            var session = GetSession(iApplicationID);

            var ret = new Dictionary<string,AccumulatorClassBag>();
            foreach (var type in GetSubclassesOf(typeof(Accumulator)))
            {
                var accumInstance = (Accumulator)type.Assembly.CreateInstance(type.FullName);

                AccumulatorClassBag bag = new AccumulatorClassBag();
                bag.TypeName = type.FullName;
                bag.LocaleKey = accumInstance.ClassNameLocaleKey;
                bag.DefinedSettings = accumInstance.DefinedSettings;
                bag.UserEditable = accumInstance.UserEditable;
                ret[type.FullName] = bag;
            }

            return ret;
        }

        #endregion

        #region GetAccumulatorTypes

        /// <summary>
        /// Lists all available AccumulatorTypes for the specified application.
        /// </summary>
        /// <param name="iApplicationID">ApplicationID under which creating the type.</param>
        /// <returns>All available AccumulatorTypeBags</returns>
        /// <exception cref="AuthorizationException">
        /// Session token doesn't have correct privileges.
        /// or
        /// Session token doesn't have access to the wanted application.
        /// </exception>
        /// <exception cref="RpcInvalidSessionException">No session with that token exists.</exception>
        public IEnumerable<AccumulatorTypeBag> GetAccumulatorTypes(int iApplicationID)
        {
            // Check permission and resolve session
            var session = GetSession(iApplicationID);

            // Loop through global accumulator types
            foreach (var type in new AccumulatorTypeReader().GetByApplication(0))
                yield return new AccumulatorTypeBag(type);

            // Then local application types (possibly overriding global types)
            foreach (var type in new AccumulatorTypeReader().GetByApplication(iApplicationID))
                yield return new AccumulatorTypeBag(type);
        }

        /// <summary>
        /// Lists all available AccumulatorTypes for the specified application.
        /// </summary>
        /// <param name="appId">ApplicationId to search in.</param>
        /// <returns>All found AccumulatorTypeBags</returns>
        public IEnumerable<AccumulatorTypeBag> GetAccumulatorTypesForUsersInApp(int appId)
        {
            var session = GetSession(appId);

            //Bug B3749
            foreach (AccumulatorType type in new AccumulatorTypeReader().GetAccumulatorTypesForUsersInApp(appId))
                yield return new AccumulatorTypeBag(type);
        }

        #endregion

        #region AddOrModifyAccumulatorType
        /// <summary>
        /// Modify an AccumulatorType or create a new one.
        /// </summary>
        /// <param name="iApplicationID">ApplicationID under which creating the type.</param>
        /// <param name="bag">Info bag containing data about the new type.</param>
        /// <returns>ID of the new or modified AccumulatorType</returns>
        /// <exception cref="AuthorizationException">
        /// Session token doesn't have correct privileges.
        /// or
        /// Trying to modify AccumulatorType in another application than the token is valid for.
        /// </exception>
        /// <exception cref="ArgumentException">Renaming or changing the type for an existing AccumulatorType.</exception>
        /// <exception cref="RpcInvalidSessionException">No session with that token exists.</exception>
        public int AddOrModifyAccumulatorType(int iApplicationID, AccumulatorTypeBag bag)
        {
            // Resolve session
            var session = GetSession(iApplicationID);
            // Check permission
            session.AssertApplicationPrivileges("_EditAccumulatorType");

            bool bNew = (bag.ID == 0);

            AccumulatorType type = new AccumulatorType();
            if (!bNew)
            {
                type.LoadByID(bag.ID);
                if (type.ApplicationID != iApplicationID)
                {
                    string msg = String.Format("trying to modify an AccumulatorType in application {0} from application {1}", type.ApplicationID, iApplicationID);
                    m_nlog.Error(msg);
                    throw new AuthorizationException(msg);
                }

                if (type.Name != bag.Name)
                {
                    string msg = "renaming AccumulatorTypes is not allowed";
                    m_nlog.Error(msg);
                    throw new ArgumentException(msg, "Name");
                }
                if (type.TypeName != bag.TypeName)
                {
                    string msg = "changing the Accumulator subclass of an AccumulatorType is not allowed";
                    m_nlog.Error(msg);
                    throw new ArgumentException(msg, "TypeName");
                }
            }

            type.Name = bag.Name;
            type.Description = bag.Description;
            type.ApplicationID = iApplicationID;
            type.TypeName = bag.TypeName;
            Accumulator accTmp = type.CreateAccumulator();
            foreach (var definedSetting in accTmp.DefinedSettings)
            {
                if (definedSetting.PerUser)
                    continue;//Cannot set per user settings here

                AccumulatorTypeBag.Setting newSetting;
                if (bag.Settings != null)
                {
                    bag.Settings.TryGetValue(definedSetting.Name, out newSetting);
                    if (newSetting!=null)
                    {

                        var type1 = definedSetting.DefaultValue.GetType();//Convert to the correct type
                        //If it is a datetime, convert it first to utc
                        if (type1 == typeof(DateTime))
                            type.Settings[definedSetting.Name] = ((DateTime)Convert.ChangeType(newSetting.Value, type1, System.Globalization.CultureInfo.InvariantCulture)).ToUniversalTime();
                        else
                            type.Settings[definedSetting.Name] =
                        //Is a string so put it through the InvariantCulture to make it end up in a constistent format
                        Convert.ChangeType(newSetting.Value, type1, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            type.Update();

            List<int> userids= new List<int>();
            userids.AddRange(new AccumulatorTypeReader().GetUserIDsByType(type.ID));
            
            if (userids.Count > 0)
            {
                CmdToServer(new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder(userids.ToArray(), Privitix.Nmea.Command.DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
            }

            return type.ID;
        }
        #endregion
        
        #region DeleteAccumulatorType
        /// <summary>
        /// Deletes an AccumulatorType.
        /// </summary>
        /// <param name="iApplicationID">ApplicationID under which the type was created.</param>
        /// <param name="iAccumulatorTypeID">ID of the type to delete.</param>
        /// <exception cref="AuthorizationException">
        /// Session token doesn't have correct privileges.
        /// or
        /// Trying to delete AccumulatorType in another application than the token is valid for.
        /// </exception>
        /// <exception cref="RpcInvalidSessionException">No session with that token exists.</exception>
        public void DeleteAccumulatorType(int iApplicationID, int iAccumulatorTypeID)
        {
            // Resolve session
            var session = GetSession(iApplicationID);
            // Check permission
            session.AssertApplicationPrivileges("_EditAccumulatorType");
            
            AccumulatorType type = new AccumulatorType();
            type.LoadByID(iAccumulatorTypeID);
            if (type.ApplicationID != iApplicationID)
            {
                string msg = String.Format("trying to delete an AccumulatorType in application {0} from application {1}", type.ApplicationID, iApplicationID);
                m_nlog.Error(msg);
                throw new AuthorizationException(msg);
            }

            // Remove Accumulators on any connected devices
            AccumulatorReader accRead = new AccumulatorReader();
            foreach (Accumulator a in accRead.GetByAccumulatorType(type.ID))
                CmdToServer(new RemoveAccumulatorCmdBuilder(a.ID));

            type.Remove();
            type.Update();
        }
        #endregion


    }
}
