/*
 * Tells which storage generation, Old, V5 or V6, a track info id or track point id belongs to,
 * using thresholds saved in site settings when each upgrade was recorded. GetTrackVersion and
 * GetPointVersion delegate to an IStorageState that GetCurrent builds once from the server
 * settings and keeps in a static field. Reset, SetCurrent and the switch methods replace or clear
 * that field under one lock. GetCurrent throws until a v6 record exists, which SwitchToStorageV6
 * writes, taking the threshold from a table's next auto-increment value.
 */
using System;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Threading;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Track.DAO;
using WelmeRel.Tracks.v5.DAO;

namespace WelmeRel.Tracks.v5
{
    /// <summary>
    /// Used through its static members; SetCurrent is the only instance member.
    /// </summary>
    public class TrackStorageInfo
    {
        #region protected classes

        /// <summary>
        /// Maps ids to a storage generation. StorageState is the implementation built from
        /// settings, and SetCurrent lets another one be installed.
        /// </summary>
        protected interface IStorageState
        {
            TrackVersion GetVersionByInfo(int iTrackInfoID);
            TrackVersion GetVersionByData(long lTrackDataID);
        }

        /// <summary>
        /// Immutable v5 upgrade record: the first track info id and the first track point id stored
        /// in v5, plus the upgrade time. Get and Insert map it to three site setting keys.
        /// </summary>
        protected class TrackStorageSettingsV5
        {
            #region members

            internal static readonly string TRACKV5_INFO_STARTS_FROM = "TrackV5InfoStartsFrom";
            internal static readonly string TRACKV5_DATA_STARTS_FROM = "TrackV5DataStartsFrom";
            internal static readonly string TRACKV5_UPGRADE = "TrackV5Upgrade";

            public readonly int MinTrackInfo;
            public readonly long MinTrackData;
            private readonly DateTime UpgradeTime;

            #endregion members

            #region constructors

            public TrackStorageSettingsV5(int minTrackInfo, long minTrackData, DateTime upgradeTime)
            {
                MinTrackInfo = minTrackInfo;
                MinTrackData = minTrackData;
                UpgradeTime = upgradeTime;
            }

            #endregion constructors

            #region public methods

            /************************************
			 * Methods for database serialization/deserialization.
			 */

            public static TrackStorageSettingsV5 Get(SiteSettings settings)
            {
                // A missing upgrade key reads as DateTime.MinValue, which means there is no v5
                // record, so Get returns null. Missing id keys read as 1, which matches Insert
                // leaving thresholds of 1 unwritten.
                DateTime dtUpgrade = (DateTime)settings.GetValue(TRACKV5_UPGRADE, null, null, DateTime.MinValue);
                if (dtUpgrade > DateTime.MinValue)
                {
                    return new TrackStorageSettingsV5(
                        Convert.ToInt32(settings.GetValue(TRACKV5_INFO_STARTS_FROM, null, null, 1)),
                        Convert.ToInt64(settings.GetValue(TRACKV5_DATA_STARTS_FROM, null, null, 1)),
                        dtUpgrade);
                }
                else
                    return null;
            }

            /// <summary>
            /// Write-once: throws when an upgrade time is already stored, so thresholds can't be
            /// changed through this method.
            /// </summary>
            public void Insert(Settings settings)
            {
                DateTime dtUpgrade = (DateTime)settings.GetValue(TRACKV5_UPGRADE, null, null, DateTime.MinValue);

                if (dtUpgrade == DateTime.MinValue)
                {
                    if (MinTrackInfo > 1)
                        settings.SetValue(TRACKV5_INFO_STARTS_FROM, MinTrackInfo);
                    if (MinTrackData > 1)
                        settings.SetValue(TRACKV5_DATA_STARTS_FROM, MinTrackData);

                    settings.SetValue(TRACKV5_UPGRADE, UpgradeTime);
                    settings.Update();
                }
                else
                {
                    throw new InvalidOperationException("Update not supported");
                }
            }

            #endregion public methods
        }

        /// <summary>
        /// v6 upgrade record with only a track info threshold. v6 point ids are recognised by their
        /// key form instead (see GetVersionByData).
        /// </summary>
        protected class TrackStorageSettingsV6
        {
            #region members

            internal static readonly string TRACKV6_INFO_STARTS_FROM = "TrackV6InfoStartsFrom";
            internal static readonly string TRACKV6_UPGRADE = "TrackV6Upgrade";

            public readonly int MinTrackInfo;
            private readonly DateTime UpgradeTime;

            #endregion members

            #region constructors

            public TrackStorageSettingsV6(int minTrackInfo, DateTime upgradeTime)
            {
                MinTrackInfo = minTrackInfo;
                UpgradeTime = upgradeTime;
            }

            #endregion constructors

            #region public methods

            /************************************
			 * Methods for database serialization/deserialization.
			 */

            public static TrackStorageSettingsV6 Get(SiteSettings settings)
            {
                DateTime dtUpgrade = (DateTime)settings.GetValue(TRACKV6_UPGRADE, null, null, DateTime.MinValue);
                if (dtUpgrade > DateTime.MinValue)
                {
                    return new TrackStorageSettingsV6(
                        Convert.ToInt32(settings.GetValue(TRACKV6_INFO_STARTS_FROM, null, null, 1)),
                        dtUpgrade);
                }
                else
                    return null;
            }

            public void Insert(SiteSettings settings)
            {
                // Same write-once rule as the v5 record; a threshold of 1 is left to the default
                // in Get.
                DateTime dtUpgrade = (DateTime)settings.GetValue(TRACKV6_UPGRADE, null, null, DateTime.MinValue);

                if (dtUpgrade == DateTime.MinValue)
                {
                    if (MinTrackInfo > 1)
                        settings.SetValue(TRACKV6_INFO_STARTS_FROM, MinTrackInfo);

                    settings.SetValue(TRACKV6_UPGRADE, UpgradeTime);
                    settings.Update();
                }
                else
                {
                    throw new InvalidOperationException("Update not supported");
                }
            }

            #endregion public methods
        }

        /// <summary>
        /// Classifies ids from the two records. The v6 record is required; the v5 record may be
        /// null, and then nothing is classed as V5.
        /// </summary>
        private class StorageState : IStorageState
        {
            private readonly TrackStorageInfo.TrackStorageSettingsV5 SettingsV5;
            private readonly TrackStorageInfo.TrackStorageSettingsV6 SettingsV6;

            public StorageState(TrackStorageSettingsV5 settingsV5, TrackStorageSettingsV6 settingsV6)
            {
                if (settingsV6 == null)
                    throw new ArgumentNullException("settingsV6");

                SettingsV6 = settingsV6;
                SettingsV5 = settingsV5;
            }

            #region Implementation of IStorageState

            public TrackVersion GetVersionByInfo(int iTrackInfoID)
            {
                // Ids of zero or less are classed as V6 instead of being rejected.
                if (iTrackInfoID <= 0)
                    return TrackVersion.V6;

                // Checks the newest range first. With a v5 threshold of 1000 and a v6 threshold of
                // 5000, id 6000 gives V6, 3000 gives V5 and 500 gives Old.
                if (iTrackInfoID >= SettingsV6.MinTrackInfo)
                    return TrackVersion.V6;
                if (SettingsV5 != null && iTrackInfoID >= SettingsV5.MinTrackInfo)
                    return TrackVersion.V5;

                return TrackVersion.Old;
            }

            public TrackVersion GetVersionByData(long lTrackDataID)
            {
                // Unlike track info ids, point ids must be positive.
                if (lTrackDataID <= 0)
                {
                    throw new ArgumentException("lTrackDataID must be greater than 0.");
                }

                // V6 points are told apart by TPKeyV6.IsV6Key on the id itself; only the v5 range
                // uses a stored threshold.
                if (TPKeyV6.IsV6Key(lTrackDataID))
                    return TrackVersion.V6;

                if (SettingsV5 != null && lTrackDataID >= SettingsV5.MinTrackData)
                    return TrackVersion.V5;

                return TrackVersion.Old;
            }

            #endregion
        }

        #endregion protected classes

        #region members

        /// <summary>
        /// Guards every write of m_current and both switch methods.
        /// </summary>
        private static readonly object m_locker = new object();
        /// <summary>
        /// Declared volatile so the lock-free read in GetCurrent sees the latest value written
        /// under the lock.
        /// </summary>
        private static volatile IStorageState m_current;

        #endregion members

        #region public static methods

        /*************************
         * Convenience static methods.
         */

        public static WelmeRel.Online.Track.DAO.TrackVersion GetTrackVersion(int iTrackInfoID)
        {
            return GetCurrent().GetVersionByInfo(iTrackInfoID);
        }

        internal static WelmeRel.Online.Track.DAO.TrackVersion GetPointVersion(long lTrackDataID)
        {
            return GetCurrent().GetVersionByData(lTrackDataID);
        }

        #endregion public static methods

        #region internal static methods

        /**************
         * Create new TrackStorageInfo object for current TrackStorageInfo settings.
         */

        private static IStorageState GetCurrent()
        {
            // Fast path: read the field once without locking. Only callers that find null take the
            // lock, and the second null check inside it keeps two waiting threads from building
            // the state twice.
            IStorageState storageState = m_current;

            if (storageState != null)
                return storageState;

            // Synchronize.
            using (TimedLock l = TimedLock.Lock(m_locker))
            {
                if (m_current == null)
                {
                    SiteSettings siteSettings = new SiteSettings();
                    // Loads a fresh SiteSettings for the server namespace rather than the copy
                    // cached by SettingsManager.
                    siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);

                    TrackStorageSettingsV6 settingsV6 = TrackStorageSettingsV6.Get(siteSettings);

                    // Without a v6 record no id can be resolved. Nothing is cached in that case,
                    // so every later call retries the load.
                    if (settingsV6 == null)
                        throw new InvalidOperationException("Track storage upgrade is not complete (v6)");

                    // May be null on a site with no v5 record; StorageState accepts that.
                    TrackStorageSettingsV5 settingsV5 = TrackStorageSettingsV5.Get(siteSettings);

                    m_current = new StorageState(settingsV5, settingsV6);
                }
                return m_current;
            }
        }

        /// <summary>
        /// Clears the cached state so the next lookup reloads the settings.
        /// </summary>
        internal static void Reset()
        {
            using (TimedLock l = TimedLock.Lock(m_locker))
            {
                m_current = null;
            }
        }

        protected void SetCurrent(IStorageState storageState)
        {
            // Only code from the assembly named WelmeRel.Online.Test may install a state; any
            // other caller throws before the lock is taken.
            if (System.Reflection.Assembly.GetCallingAssembly().GetName().Name != "WelmeRel.Online.Test")
                throw new InvalidOperationException("Only allowed for tests.");
            // synchronize
            using (TimedLock l = TimedLock.Lock(m_locker))
            {
                m_current = storageState;
            }
        }

        /// <summary>
        /// Writes the v6 record once. Returns true only when this call created the record, and
        /// false when it already existed. All work runs under m_locker, so no other thread can
        /// build new state meanwhile.
        /// </summary>
        internal static bool SwitchToStorageV6()
        {
            bool bSwitch = false;

            using (TimedLock l = TimedLock.Lock(m_locker))
            {
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();

                TrackStorageSettingsV6 settingsV6 = TrackStorageSettingsV6.Get(siteSettings);

                TrackStorageInfoDAOSQL dao = TrackDAOFactory.GetDAOFactory().GetTrackStorageInfoDAO();

                if (settingsV6 == null)
                {
                    // With no v6 record yet, rows in track_data_v6 are treated as inconsistent and
                    // stop the upgrade.
                    if (!dao.IsTableEmpty("track_data_v6"))
                        throw new InvalidOperationException("Inconsistent state when upgrading track storage (v6).");

                    // The next auto-increment value of track_info becomes the v6 threshold. With
                    // 1200, ids from 1200 up are V6, and lower ones fall through to the v5 or Old
                    // checks.
                    int minTrackInfo = (int)dao.GetNextAutoIncrementValue("track_info");

                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        // must check it before on table reset 
                        if (minTrackInfo > 1)
                        {
                            // Inserts a dummy track info owned by the system user. It is created
                            // after the threshold was read, so its id is at or above it and it
                            // classes as V6. This step is skipped when the next value is 1.
                            m_MySQLAIResetFix_v6();
                        }

                        // The record is written through its own SiteSettings loaded from the
                        // server namespace, not the cached copy read above.
                        SiteSettings s = new SiteSettings();
                        s.LoadByNamespace(Settings.WelmeRelServerNamespace);

                        TrackStorageSettingsV6 settings = new TrackStorageSettingsV6(
                            minTrackInfo,
                            DateTime.UtcNow);

                        settings.Insert(s);

                        // Commit is reached only after both the dummy track and the settings
                        // record were written.
                        transaction.Commit();
                    }

                    // reset current track storage settings
                    m_current = null;

                    // Together with clearing m_current, dropping the settings cache makes the next
                    // lookup see the new record.
                    SettingsManager.ResetSiteSettingsCache();
                    bSwitch = true;
                }
            }

            return bSwitch;
        }

        /// <summary>
        /// Creates the dummy track info on any database type; unlike the parameterless
        /// m_MySQLAIResetFix, it adds no track point.
        /// </summary>
        private static void m_MySQLAIResetFix_v6()
        {
            //fix of dead SQL-server on large AI value, is not actual any more on new data v6 storage

            /*
			 *  it will be triggered when reseting auto_increnent value with bigger than onbject 
			 *  right after it and if we dont have any more information
			 *  http://stackoverflow.com/questions/3473397/mysql-auto-increment-increments-by-more-than-1-every-dozen-records-i-insert
			 */


            SystemUser systemUser = new SystemUser();

            TrackInfo trackInfo = new TrackInfo();
            trackInfo.Name = "dummy";
            trackInfo.OwnerID = systemUser.ID;
            trackInfo.TrackCategoryID = "_main";
            trackInfo.Update();
        }

        /// <summary>
        /// Sets up v5 once, and only when neither a v5 nor a v6 record exists and track_data_v5 is
        /// empty. When a v5 record already exists, it re-applies the MySQL counter floor and
        /// returns false.
        /// </summary>
        [Obsolete("should be only used in tests from now on")]
        internal static bool SwitchToStorageV5()
        {
            bool bSwitch = false;

            using (TimedLock l = TimedLock.Lock(m_locker))
            {
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();

                TrackStorageSettingsV5 settingsV5 = TrackStorageSettingsV5.Get(siteSettings);
                TrackStorageSettingsV6 settingsV6 = TrackStorageSettingsV6.Get(siteSettings);

                TrackStorageInfoDAOSQL dao = TrackDAOFactory.GetDAOFactory().GetTrackStorageInfoDAO();

                if (settingsV5 == null)
                {
                    /*
                     * No entry in WelmeRelServer settings table, checking clear tables.
                     */

                    if (!dao.IsTableEmpty("track_data_v5") || settingsV6 != null)
                        throw new InvalidOperationException("Inconsistent state when upgrading track storage (v5).");

                    // Both thresholds are the next auto-increment values of the old tables, read
                    // before the transaction starts.
                    long minTrackData = dao.GetNextAutoIncrementValue("track_data");
                    int minTrackInfo = (int)dao.GetNextAutoIncrementValue("track_info");

                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        long lNewMinTD = 1;

                        // old v4 storage is not empty and has to be emulated
                        if (minTrackData > 1)
                        {
                            // lost TB of points during upgrade from v4, but this is ok since we increase range more than one per year
                            lNewMinTD = minTrackData + 10000000000; // v4 + 10000000000
                            // Example: an old track_data next value of 500 gives 10000000500 as
                            // the next id of track_data_v5, so v5 point ids lie above every old
                            // one. An empty old table keeps lNewMinTD at 1 and skips this step.
                            dao.SetNextAutoIncrementValue("track_data_v5", lNewMinTD);

                            // must check it before on table reset 
                            m_MySQLAIResetFix();
                        }

                        /*
                         * Create entry in SiteSettings table.
                         */


                        SiteSettings s = new SiteSettings();
                        s.LoadByNamespace(Settings.WelmeRelServerNamespace);

                        // The info threshold is the next value of track_info, so track infos
                        // created from now on class as V5 until a v6 record is written.
                        TrackStorageSettingsV5 settings = new TrackStorageSettingsV5(
                            minTrackInfo,
                            lNewMinTD,
                            DateTime.UtcNow);

                        settings.Insert(s);

                        transaction.Commit();
                    }

                    // reset current track storage settings
                    m_current = null;

                    // Clears the settings cache so the new record is read on the next lookup.
                    SettingsManager.ResetSiteSettingsCache();
                    bSwitch = true;
                }
                else
                {
                    // Already upgraded: only raise the MySQL counter again if it has fallen below
                    // the stored threshold.
                    m_MySQLAIResetFix(settingsV5, dao);
                }
            }

            return bSwitch;
        }

        /// <summary>
        /// Called right after the counter of track_data_v5 is set. On MySQL only, inserts a dummy
        /// track info and one point at position 0,0 with no velocity and the current UTC time,
        /// written through the track data list DAO.
        /// </summary>
        private static void m_MySQLAIResetFix()
        {
            if (string.Compare(DAOFactory.DatabaseType, "MySQL", true) == 0)
            {
                //fix of dead SQL-server on large AI value, works only on old data storage
                /*
				 *  it will be triggered when reseting auto_increnent value with bigger than onbject 
				 *  right after it and if we dont have any more information
				 *  http://stackoverflow.com/questions/3473397/mysql-auto-increment-increments-by-more-than-1-every-dozen-records-i-insert
				 */


                SystemUser systemUser = new SystemUser();

                TrackInfo trackInfo = new TrackInfo();
                trackInfo.Name = "dummy";
                trackInfo.OwnerID = systemUser.ID;
                trackInfo.TrackCategoryID = "_main";
                trackInfo.Update();

                WelmeRel.Tracks.DAO.TrackDataListDAOSQL dao = TrackDAOFactory.GetDAOFactory().GetTrackDataListDAO();
                // TrackInfoID is set before Add so that the point belongs to the dummy track.
                dao.TrackInfoID = trackInfo.ID;

                dao.Add(new Privitix.Geo.TrackPoint(
                            new Position(0d, 0d),
                            (Velocity)null,
                            DateTime.UtcNow),
                        -1);

                dao.Update();
            }
        }

        /// <summary>
        /// On MySQL, compares the stored v5 point threshold with the next value of track_data_v5
        /// and raises the counter only when that value is lower. A threshold of 10000000500 with
        /// next value 42 resets it to 10000000500; a higher next value is left as is.
        /// </summary>
        private static void m_MySQLAIResetFix(TrackStorageSettingsV5 settings, TrackStorageInfoDAOSQL dao)
        {
            if (string.Compare(DAOFactory.DatabaseType, "MySQL", true) == 0)
            {
                long minTrackData = settings.MinTrackData;

                if (minTrackData > dao.GetNextAutoIncrementValue("track_data_v5"))
                {
                    // The ALTER is issued directly because SetNextAutoIncrementValue throws once
                    // track_data_v5 holds rows.
                    DirectDAO ddao = new DirectDAO();
                    ddao.ExecuteNonQuery("ALTER TABLE track_data_v5 AUTO_INCREMENT = " + minTrackData + ";");
                }
            }
        }

        #endregion internal static methods

        #region public static methods

        [Obsolete("Do not use this for new stuff, just kept for old plugin version")]
        public static bool IsNewStorageByInfo(int iTrackInfo)
        {
            // Casts the version to int and treats anything above 0 as new storage, so the result
            // depends on the numeric values of TrackVersion.
            return (int)GetCurrent().GetVersionByInfo(iTrackInfo) > 0;
        }

        #endregion public static methods

        #region helper classes

        /// <summary>
        /// A DAOBase built with a null argument, used here for the raw ALTER statement.
        /// </summary>
        private class DirectDAO : DAOBase
        {
            public DirectDAO() : base(null) { }
        }

        #endregion helper classes
    }
}
