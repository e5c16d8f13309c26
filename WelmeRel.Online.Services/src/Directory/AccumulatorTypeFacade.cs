/*
 * Exposes accumulator-type operations to a web service under the session ID passed to the
 * constructor, which the GetSessionID override hands back to the base class. GetAccumulatorClasses
 * scans the assemblies already loaded for subclasses of Accumulator and creates one instance of
 * each to read its locale key, defined settings and editability. The listing methods wrap stored
 * types in view bags lazily. AddOrModifyAccumulatorType validates an existing type, copies its
 * type-level settings and saves it, then sends a disconnect command for that type's users.
 * DeleteAccumulatorType removes every accumulator of the type through commands before it removes
 * the type itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Nmea;
using Privitix.Web.Services;

using NLog;


namespace WelmeRel.Online.Services.Directory
{
    public class AccumulatorTypeFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Fixed at construction; every GetSession call below resolves against this ID through the
        /// base class.
        /// </summary>
        private readonly int _iSessionID;

        public AccumulatorTypeFacade (int iSessionID)
        {
            _iSessionID = iSessionID;
        }

        protected override int GetSessionID
        {
            get
            {
                return _iSessionID;
            }
        }

        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Get all subclasses of the specified class.
        /// </summary>
        /// <param name="superClass">The super class</param>
        /// <returns>Enumeration of all sub classes</returns>
        private IEnumerable<Type> GetSubclassesOf (Type superClass)
        {
            // Only assemblies already loaded into the current AppDomain are scanned, so a subclass
            // in an assembly that has not been loaded yet is not found.
            Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            
            foreach (var asm in allAssemblies)
            {
                Type[] allTypes; 
                
                try
                {
                    allTypes = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException typeLoadEx)
                {
                    m_nlog.Debug (string.Format("Failed to load some types from assembly {0}:", asm.FullName));
                    
                    Exception[] lstExceptions = typeLoadEx.LoaderExceptions;
                    
                    foreach (var exIter in lstExceptions)
                    {
                        m_nlog.Debug (exIter.Message);
                    }
                
                    // When some types fail to load, the exception's Types array still holds the
                    // types that did load, with null entries for the failures; the null check
                    // below skips those entries.
                    allTypes = typeLoadEx.Types;
                }

                foreach (var typeIter in allTypes)
                {
                    // IsSubclassOf is false for superClass itself and true for indirect
                    // subclasses, so the base Accumulator is never yielded but deeper descendants
                    // are.
                    if (typeIter != null && typeIter.IsSubclassOf(superClass))
                        yield return typeIter;
                }
            }
        }

        /// <summary>
        /// Get a list of all Accumulator types
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public IDictionary<string, WelmeRel.Online.Directory.ViewBags.AccumulatorClassBag> GetAccumulatorClasses (int iApplicationID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            Dictionary<string, WelmeRel.Online.Directory.ViewBags.AccumulatorClassBag> dctTypes =
                new Dictionary<string, WelmeRel.Online.Directory.ViewBags.AccumulatorClassBag>();

            foreach (Type typeIter in GetSubclassesOf(typeof (WelmeRel.Online.Accumulator.Accumulator)))
            {
                // The instance exists only so its metadata properties can be read, and
                // CreateInstance by full name needs a public parameterless constructor on the
                // subclass.
                WelmeRel.Online.Accumulator.Accumulator accInstance = (WelmeRel.Online.Accumulator.Accumulator) typeIter.Assembly.CreateInstance(typeIter.FullName);

                var typeBag = new WelmeRel.Online.Directory.ViewBags.AccumulatorClassBag();
                typeBag.TypeName = typeIter.FullName;
                typeBag.LocaleKey = accInstance.ClassNameLocaleKey;
                typeBag.DefinedSettings = accInstance.DefinedSettings;
                typeBag.UserEditable = accInstance.UserEditable;

                // Keys are full type names, and the indexer assignment means a later type with the
                // same full name replaces the earlier entry instead of throwing.
                dctTypes[typeIter.FullName] = typeBag;
            }

            return dctTypes;
        }

        /// <summary>
        /// Get list of all Accumulator Types
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public IEnumerable<WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag> GetAccumulatorTypes (int iApplicationID)
        {            
            // Because this method is an iterator, GetSession and the readers run only when the
            // caller starts enumerating, not when the method is called.
            Privitix.Directory.Session session = GetSession(iApplicationID);
            
            // Types stored under application 0 are yielded first, followed by those of the
            // requested application.
            foreach (var typeIter in new WelmeRel.Online.Accumulator.AccumulatorTypeReader().GetByApplication(0))
            {
                yield return new WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag(typeIter);
            }

            foreach (var typeIter in new WelmeRel.Online.Accumulator.AccumulatorTypeReader().GetByApplication(iApplicationID))
            {
                yield return new WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag(typeIter);
            }
        }

        public IEnumerable<WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag> GetAccumulatorTypesForUsersInApp (int appId)
        {
            Privitix.Directory.Session session = GetSession(appId);

            foreach (var typeIter in new WelmeRel.Online.Accumulator.AccumulatorTypeReader().GetAccumulatorTypesForUsersInApp(appId))
            {
                yield return new WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag(typeIter);
            }            
        }

        public int AddOrModifyAccumulatorType (int iApplicationID, WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag bag)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditAccumulatorType");

            // An ID of 0 marks a new type, and any other ID loads the stored row that the checks
            // below validate.
            bool bNew = bag.ID == 0;
            var accType = new WelmeRel.Online.Accumulator.AccumulatorType();

            if (!bNew)
            {
                accType.LoadByID(bag.ID);

                // All three checks run before any field of accType is overwritten, so a rejected
                // bag leaves the stored type unchanged.
                if (accType.ApplicationID != iApplicationID)
                {
                    string strError = "trying to modify an AccumulatorType in application " + accType.ApplicationID +
                                      " from application " + iApplicationID;
                    m_nlog.Error(strError);
                    throw new AuthorizationException(strError);
                }

                if (accType.Name != bag.Name)
                {
                    string strError = "renaming AccumulatorTypes is not allowed";
                    m_nlog.Error(strError);
                    throw new ArgumentException(strError, "Name");
                }

                if (accType.TypeName != bag.TypeName)
                {
                    string strError =
                        "changing the Accumulator subclass of an AccumulatorType is not allowed";
                    m_nlog.Error(strError);
                    throw new ArgumentException(strError, "TypeName");
                }
            }

            // For an existing type, Name and TypeName already equal the stored values and
            // ApplicationID was just checked, so only Description and the settings can change.
            accType.Name = bag.Name;
            accType.Description = bag.Description;
            accType.ApplicationID = iApplicationID;
            accType.TypeName = bag.TypeName;

            // Find all Accumulator Settinggs, and save them too
            var accInstance = accType.CreateAccumulator();

            foreach (var settingIter in accInstance.DefinedSettings)
            {
                if (settingIter.PerUser)
                {
                    // These cannot be added at type level
                    continue;
                }

                WelmeRel.Online.Directory.ViewBags.AccumulatorTypeBag.Setting bagSettings = null;

                if (bag.Settings != null)
                {
                    // A setting that is missing from the bag leaves accType.Settings untouched for
                    // that name, so an existing stored value is kept.
                    bag.Settings.TryGetValue(settingIter.Name, out bagSettings);
                }

                if (bagSettings != null)
                {
                    // The target type comes from the runtime type of the setting's default, so a
                    // default of 0.0 turns the bag value "12.5" into the double 12.5 under the
                    // invariant culture.
                    Type type = settingIter.DefaultValue.GetType();

                    if (type == typeof (DateTime))
                    {
                        // Convert to universal time
                        accType.Settings[settingIter.Name] =
                            ((DateTime) Convert.ChangeType(bagSettings.Value, type, CultureInfo.InvariantCulture)).ToUniversalTime();
                    }
                    else
                    {
                        accType.Settings[settingIter.Name] = Convert.ChangeType(bagSettings.Value,
                            type, CultureInfo.InvariantCulture);
                    }
                }
            }

            // The type is saved before its users are looked up by accType.ID below.
            accType.Update();

            // Disconnect the devices of all users of this type so that the change takes effect
            var lstUsers = new List<int>(new WelmeRel.Online.Accumulator.AccumulatorTypeReader().GetUserIDsByType(accType.ID));

            // The disconnect command is sent only when at least one user has this type, and a
            // single command carries all of their IDs.
            if (lstUsers.Count > 0)
            {
                WelmeRel.Online.Net.Direct.WelmeRelClientDirect.Execute (
                                    new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder (
                                        lstUsers.ToArray(), 
                                        Privitix.Nmea.Command.DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));                
            }

            return accType.ID;
        }

        /// <summary>
        /// Deletes the Accumulator TYpe
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iAccumulatorTypeID"></param>
        public void DeleteAccumulatorType (int iApplicationID, int iAccumulatorTypeID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditAccumulatorType");

            var accType = new WelmeRel.Online.Accumulator.AccumulatorType();
            accType.LoadByID(iAccumulatorTypeID);

            // The ownership check comes before any accumulator is touched, so a request from
            // another application removes nothing.
            if (accType.ApplicationID != iApplicationID)
            {
                string strError = "trying to delete an AccumulatorType in application " + accType.ApplicationID +
                                    " from application " + iApplicationID;
                m_nlog.Error(strError);
                throw new AuthorizationException(strError);
            }

            // Remove all accumulators of this type
            var reader = new WelmeRel.Online.Accumulator.AccumulatorReader();

            // Each accumulator of the type is removed by its own command before the type row is
            // removed.
            foreach (var accIter in reader.GetByAccumulatorType(accType.ID))
            {
                WelmeRel.Online.Net.Direct.WelmeRelClientDirect.Execute (new WelmeRel.Online.Accumulator.Command.RemoveAccumulatorCmdBuilder (accIter.ID));                
            }

            accType.Remove();

            // Save the BOItem too
            accType.Update();

            return;
        }
    }
}
