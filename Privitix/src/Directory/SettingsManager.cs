/*
 * Keeps process-wide static caches of settings collections for the site, per application, per user
 * and per user-and-application pair, each filled on first request and guarded by its own lock
 * object. Getters check the cache without locking, then ensure a DAO connection, take the lock and
 * check again before loading a new collection for WelmeRelServerNamespace, locking its namespace
 * and storing it, so contending threads build only one collection per key. Reset methods drop
 * entries so the next getter reloads from the store. The nested mirrorer turns reset requests into
 * named operations and replays them through the same static reset methods when a change arrives,
 * and ICache.Clear empties every cache.
 */
using System;
using System.Collections.Generic;
using Privitix.Threading;
using Privitix.DAO;
using System.Collections;
using Privitix.Directory.DAO;
using Privitix.Nmea.Command;
using Privitix.ObjectEvent;
using Privitix.DomainEvent;

using NLog;

namespace Privitix.Directory
{
    public class SettingsManager : ICache, IPublisher
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Key prefixes that have IDs appended: application 5, for example, is stored under
        /// "APP_SETT_CACHE_KEY5".
        /// </summary>
        private const string APP_SETT_CACHE_KEY = "APP_SETT_CACHE_KEY";
        private const string SITE_SETT_CACHE_KEY = "SITE_SETT_CACHE_KEY";
        private const string USER_SETT_CACHE_KEY = "USER_SETT_CACHE_KEY";
        private const string USERANDAPP_SETT_CACHE_KEY = "USERANDAPP_SETT_CACHE_KEY";

        //A mention for reason for not using thread statics. Sharing of settings 
        //could be done with thread statics IF the thread which was used to create/modify the settings is used for all
        //read operations. This is not the case in a asp.net applicatino as not all binaries reside in remoting context.
        //The binaries in none-magnty processes would thus retrieve settings with the default values (unless DAO_KEY is set in site settings, e.g. configuration,)
        //and the binaries in magnety process with the specific settings.

        private static Object APP_SETT_LOCK = new Object();
        /// <summary>
        /// Each cache has its own lock object, so loading or resetting one kind of settings never
        /// waits on another kind.
        /// </summary>
        private static Object SITE_SETT_LOCK = new Object();
        private static Object USER_SETT_LOCK = new Object();
        private static Object USERANDAPP_SETT_LOCK = new Object();

        /// <summary>
        /// Static Hashtables shared by every SettingsManager instance. Hashtable permits many
        /// readers alongside one writer, which the unlocked first lookup in each getter relies on,
        /// while every write happens under the matching lock.
        /// </summary>
        private static Hashtable _siteSettingsCache = new Hashtable();
        private static Hashtable _appSettingsCache = new Hashtable();
        private static Hashtable _userSettingsCache = new Hashtable();
        private static Hashtable _userAppSettingsCache = new Hashtable();

        #region ICache Members

        public void Clear()
        {
            // Clears all four caches; removing a single key through ICache is not supported.
            ResetAllCaches();
        }

        public void Remove(string strKey)
        {
            throw new NotImplementedException("The method or operation is not implemented. Use ICache.Clear()");
        }

        public int ID
        {
            get { return -1; }
        }

        #endregion

        #region Application-Settings

        /// <summary>
        /// A reset request travels as a MirroredMutatedArgument whose "operation" argument names
        /// the reset and whose other arguments carry the IDs; HasMutated reads them back by those
        /// same names.
        /// </summary>
        public class SettingsManagerMirrorer : IMirrored
        {
            public bool EnableMirroring { get; set; }

            #region IMirrored Members

            private Mirrorer _mirrorer;
            public SettingsManagerMirrorer()
            {
                // Created with this instance as its target; the Mirrorer setter below can replace
                // it.
                _mirrorer = new RPCMirrorer(this);
                EnableMirroring = true;
            }


            public Mirrorer Mirrorer
            {
                get { return _mirrorer; }
                set { _mirrorer = value; }
            }

            #endregion

            public void TriggerResetSiteSettingsCache()
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                    .AddArgument("operation", "ResetSiteSettingsCache"));
            }

            public void TriggerResetApplicationCache(int iApplicationID)
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                    .AddArgument("operation", "ResetApplicationCache")
                    .AddArgument("iApplicationID", iApplicationID));
            }

            public void TriggerResetUserSettingsCache(int iUserID)
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                    .AddArgument("operation", "ResetUserSettingsCache")
                    .AddArgument("iUserID", iUserID));
            }

            /// <summary>
            /// Takes the application ID first, while ResetUserAndAppSettingsCache takes the user ID
            /// first; the IDs travel as named arguments, so HasMutated restores the right order.
            /// </summary>
            public void TriggerResetUserAndAppSettingsCache(int iApplicationID, int iUserID)
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                    .AddArgument("operation", "ResetUserAndAppSettingsCache")
                    .AddArgument("iUserID", iUserID)
                    .AddArgument("iApplicationID", iApplicationID));
            }

            public void TriggerResetAllSettingsCache()
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                    .AddArgument("operation", "ResetAllSettingsCache"));
            }

            /// <summary>
            /// Dispatches on the exact operation string; any other value, null included, matches no
            /// branch and does nothing. Each branch calls the matching static reset, so it empties
            /// the caches of the process that receives the change.
            /// </summary>
            public void HasMutated(MirroredMutatedArgument change)
            {
                string strOperation = change.GetArgument<string>("operation");
                if (strOperation == "ResetSiteSettingsCache")
                {
                    ResetSiteSettingsCache();
                }
                else if (strOperation == "ResetApplicationCache")
                {
                    int iApplicationID = change.GetArgument<int>("iApplicationID");
                    // On this path ResetApplicationCache also signals an
                    // ApplicationSettingsUpdateDomainEvent, which no other reset does.
                    ResetApplicationCache(iApplicationID);
                }
                else if (strOperation == "ResetUserSettingsCache")
                {
                    int iUserID = change.GetArgument<int>("iUserID");
                    ResetUserSettingsCache(iUserID);
                }
                else if (strOperation == "ResetUserAndAppSettingsCache")
                {
                    int iApplicationID = change.GetArgument<int>("iApplicationID");
                    int iUserID = change.GetArgument<int>("iUserID");
                    ResetUserAndAppSettingsCache(iUserID, iApplicationID);
                }
                else if (strOperation == "ResetAllSettingsCache")
                {
                    ResetAllCaches();
                }

            }
        }

        /// <summary>
        /// Double-checked load: the first lookup is lock-free, and on a miss the connection is
        /// ensured, the lock taken and the cache read again, so two threads that miss together
        /// build one collection. GetApplicationSettings(5) then returns the same object until
        /// ResetApplicationCache(5) or ResetAllCaches removes it.
        /// </summary>
        public static ApplicationSettings GetApplicationSettings(int iAppId)
        {
            string strKey = APP_SETT_CACHE_KEY + iAppId.ToString();
            ApplicationSettings aSettings = _appSettingsCache[strKey] as ApplicationSettings;
            if (aSettings == null)
            {
                DAOFactory.EnsureConnection();

                using (TimedLock.Lock(APP_SETT_LOCK))
                {
                    aSettings = _appSettingsCache[strKey] as ApplicationSettings;
                    if (aSettings == null)
                    {
                        aSettings = new ApplicationSettings();

                        // Loaded and namespace-locked before it is stored, so other threads never
                        // find a cached collection that could still be reloaded for another
                        // namespace.
                        aSettings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, iAppId);
                        aSettings.LockNamespace();

                        _appSettingsCache[strKey] = aSettings;
                    }
                }
            }

            return aSettings;
        }

        /// <summary>
        /// Updates the application settings cache on this particular server instance. 
        /// Should be done through a mirrrored DomainEvent.
        /// </summary>
        public static void ResetApplicationCache(int iAppId)
        {
            // Removal and the domain-event signal run under the same lock, so a concurrent
            // GetApplicationSettings waits until Signal returns. The event carries only the
            // application ID, and a fresh SettingsManager is passed as its sender.
            using (TimedLock.Lock(APP_SETT_LOCK,"SettingsManager.ResetApplicationCache"))
            {
                _appSettingsCache.Remove(APP_SETT_CACHE_KEY + iAppId.ToString());

                DomainEventManager.Instance.Signal<SettingsManager, ApplicationSettingsUpdateDomainEvent>(new SettingsManager(), new ApplicationSettingsUpdateDomainEvent(iAppId));
            }
        }

        /// <summary>
        /// Event payload naming the application whose cached settings were dropped; the ID is set
        /// once, in the constructor.
        /// </summary>
        public sealed class ApplicationSettingsUpdateDomainEvent : DomainEventBase
        {
            public int ApplicationID { get; private set; }
            public ApplicationSettingsUpdateDomainEvent(int iApplicationID)
            {
                ApplicationID = iApplicationID;
            }
        }
        #endregion

        #region Site-settings

        /// <summary>
        /// Site settings have a single cache entry under the bare prefix. They are loaded through
        /// LoadByNamespace, so the locked collection still accepts reloads of
        /// WelmeRelServerNamespace and refuses every other namespace.
        /// </summary>
        public static SiteSettings GetSiteSettings()
        {
            string strKey = SITE_SETT_CACHE_KEY;
            SiteSettings aSettings = _siteSettingsCache[strKey] as SiteSettings;
            if (aSettings == null)
            {
                DAOFactory.EnsureConnection();
                using (TimedLock.Lock(SITE_SETT_LOCK,"SettingsManager.GetSiteSettings"))
                {
                    aSettings = _siteSettingsCache[strKey] as SiteSettings;
                    if (aSettings == null)
                    {
                        aSettings = new SiteSettings();
                        aSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                        aSettings.LockNamespace();

                        _siteSettingsCache[strKey] = aSettings;
                    }
                }
            }

            return aSettings;
        }

        public static void ResetSiteSettingsCache()
        {
            using (TimedLock.Lock(SITE_SETT_LOCK,"SettingsManager.ResetSiteSettingsCache"))
            {
                // Only drops the entry; unlike ResetApplicationCache, it signals no domain event.
                _siteSettingsCache.Remove(SITE_SETT_CACHE_KEY);
            }
        }
        #endregion

        #region User-Settings
        public static UserSettings GetUserSettings(int iUserID)
        {
            // Keyed by user ID: user 12, for example, becomes "USER_SETT_CACHE_KEY12".
            string strKey = USER_SETT_CACHE_KEY + iUserID.ToString();
            UserSettings aSettings = _userSettingsCache[strKey] as UserSettings;
            if (aSettings == null)
            {
                DAOFactory.EnsureConnection();
                using (TimedLock.Lock(USER_SETT_LOCK))
                {
                    aSettings = _userSettingsCache[strKey] as UserSettings;
                    if (aSettings == null)
                    {
                        aSettings = new UserSettings();
                        aSettings.LoadByNamespaceAndUserID(Settings.WelmeRelServerNamespace, iUserID);
                        aSettings.LockNamespace();

                        _userSettingsCache[strKey] = aSettings;
                    }
                }
            }

            return aSettings;
        }

        public static void ResetUserSettingsCache(int iUserID)
        {
            using (TimedLock.Lock(USER_SETT_LOCK))
            {
                // A positive ID drops one user's entry, while zero or a negative ID clears every
                // cached user, so ResetUserSettingsCache(0) empties the whole user cache.
                if (iUserID > 0)
                {
                    _userSettingsCache.Remove(USER_SETT_CACHE_KEY + iUserID.ToString());
                }
                else
                {
                    _userSettingsCache.Clear();
                }
            }
        }
        #endregion

        #region User-Application-Settings
        public static UserAndAppSettings GetUserAndAppSettings(int iUserID,int iApplicationID)
        {
            // The underscore keeps apart pairs that would otherwise share a key: user 1 with
            // application 23 ends in "1_23", and user 12 with application 3 ends in "12_3".
            string strKey = USERANDAPP_SETT_CACHE_KEY + iUserID.ToString() + "_" + iApplicationID.ToString();
            UserAndAppSettings aSettings = _userAppSettingsCache[strKey] as UserAndAppSettings;
            if (aSettings == null)
            {
                DAOFactory.EnsureConnection();
                using (TimedLock.Lock(USERANDAPP_SETT_LOCK))
                {
                    aSettings = _userAppSettingsCache[strKey] as UserAndAppSettings;
                    if (aSettings == null)
                    {
                        aSettings = new UserAndAppSettings();

                        aSettings.LoadByUserAndApp(Settings.WelmeRelServerNamespace,iUserID,iApplicationID);
                        aSettings.LockNamespace();

                        _userAppSettingsCache[strKey] = aSettings;
                    }
                }
            }

            return aSettings;
        }

        public static void ResetUserAndAppSettingsCache(int iUserID, int iApplicationID)
        {
            using (TimedLock.Lock(USERANDAPP_SETT_LOCK))
            {
                // The key must be built exactly as GetUserAndAppSettings builds it, user ID first;
                // swapping the IDs removes a different entry or none.
                _userAppSettingsCache.Remove(USERANDAPP_SETT_CACHE_KEY + iUserID.ToString() + "_" + iApplicationID.ToString());
            }
        }
        #endregion

        public static void ResetAllCaches()
        {
            // Takes the four locks one after another, never two at once, so the caches are emptied
            // in sequence rather than together, and a reader can find the site cache empty while
            // the user caches still hold entries. No domain event is raised.
            using (TimedLock.Lock(SITE_SETT_LOCK))
            {
                _siteSettingsCache.Clear();
            }
            using (TimedLock.Lock(APP_SETT_LOCK))
            {
                _appSettingsCache.Clear();
            }
            using (TimedLock.Lock(USER_SETT_LOCK))
            {
                _userSettingsCache.Clear();
            }
            using (TimedLock.Lock(USERANDAPP_SETT_LOCK))
            {
                _userAppSettingsCache.Clear();
            }
        }


    }
}
