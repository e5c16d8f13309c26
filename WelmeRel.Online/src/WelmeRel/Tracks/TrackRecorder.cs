/*
 * Decides which incoming GPS track points are stored for a user and groups the stored points into
 * track records. Each point goes through AddTrackPointEx. It rejects bad timestamps and decides
 * whether the current TrackInfo must end: by restart interval, time gap, distance jump or point
 * cap. It then applies time, distance, direction and speed filters and updates the TrackInfo
 * bounding box, end positions and total distance. Filter settings and the last valid and uncertain
 * points are stored in the recorder's DAO row. Points are buffered in a version-specific track
 * data DAO, and nothing is written until Update saves the TrackInfo, the points and the recorder,
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Timers;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Serialization;
using WelmeRel.Online;
using WelmeRel.Tracks.DAO;
using Privitix.Nmea;
using Privitix.ObjectEvent;
using WelmeRel.Online.Track.DAO;
using WelmeRel.Tracks.v5;
using WelmeRel.Tracks.v6.DAO;
using Privitix.Profiling;
using Ionic.Zlib;
using NLog;
using Privitix.Localization;
namespace WelmeRel.Tracks
{
    /// <summary>
    /// Persistent recorder for one owner and track category; it keeps one current TrackInfo plus a
    /// cache of TrackInfos that were left when the restart interval moved to another segment.
    /// </summary>
    [Serialize]
    public class TrackRecorder : BOItem
    {
        /// <summary>
        /// Class-wide logger, shared by the static setting readers and the instance methods.
        /// </summary>
        private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cap on points stored per TrackInfo. When a newer point reaches it, a new track is
        /// started. Out-of-order points at the cap are dropped, and so are points whose matching
        /// segment track is already full.
        /// </summary>
        private const int MAX_DIRTY_COUNT = 10000;

        /// <summary>
        /// All persisted recorder settings and the last valid and uncertain points are read from
        /// and written to this DAO. They are not kept in fields.
        /// </summary>
        protected virtual TrackRecorderDAOSQL m_DAO
        {
            get { return (TrackRecorderDAOSQL)DaoBaseObject; }
        }


        #region Member variables

        private GateUser _guOwner = null;

        /// <summary>
        /// Lazily created by the TrackInfo getter. It is replaced by the setter, by segment
        /// switches and by NewTrackInfo, and it is cleared whenever the DAO reloads.
        /// </summary>
        private TrackInfo _trackInfo = null;
        /// <summary>
        /// Point buffer matched to _trackInfo's storage version. Points added to it are only
        /// written when Update runs.
        /// </summary>
        private TrackDataListDAOSQL _trackDataDAO = null;

        /// <summary>
        /// Set once Recording is assigned, so that Update does not force Recording to true on a new
        /// recorder.
        /// </summary>
        private bool _bRecordingModified = false;
        /// <summary>
        /// Set when a point is saved. Update then saves the TrackInfo and the buffered points, and
        /// clears the flag afterwards.
        /// </summary>
        private bool _bTrackInfoDirty = false;

        /// <summary>
        /// Multiplier applied to the time, distance, direction and speed filters. The default 0.9
        /// makes a 60 s time filter trigger at 54 s.
        /// </summary>
        private double _dblTolerance = 0.9;

        /// <summary>
        /// NoDB mode: Update throws, and the TrackInfo setter and segment switches skip saving.
        /// </summary>
        private bool _bNoDB = false;

        /// <summary>
        /// When true, _CheckLimits returns values unchanged, without reading the owner's Min/Max
        /// settings.
        /// </summary>
        private bool _bDoNotCheckLimits = false;

        /// <summary>
        /// Cached site setting. It is read once and reset by ClearCache.
        /// </summary>
        private static bool _bUseTimeZoneTrackOffsetValue = false;
        private static bool _bUseTimeZoneTrackOffsetChecked = false;

        /// <summary>
        /// Timestamps at or before this instant count as wrong device time in IsValidDate.
        /// </summary>
        private static readonly DateTime _dtMillenium = new DateTime(2000, 01, 01, 00, 00, 00, DateTimeKind.Utc);

        /// <summary>
        /// Keyed by segment Interval. Holds the TrackInfo, data DAO and last points of segments
        /// left during restart-interval switching, so a point that returns to an earlier segment
        /// continues that track. NewTrackInfo clears it, and Dispose disposes the cached
        /// TrackInfos.
        /// </summary>
        private Dictionary<int, _SwitchTI> _dicSwitchCache = new Dictionary<int, _SwitchTI>();
        #endregion

        /// <summary>
        /// Takes the recorder DAO from the factory and listens for loads, so that cached track
        /// state follows the loaded row.
        /// </summary>
        public TrackRecorder()
        {
            SetDaoObject(TrackDAOFactory.GetDAOFactory().GetTrackRecorderDAO());
            m_DAO.Loaded += new DAOBase.LoadedHandler(_DAO_Loaded);
        }

        /// <summary>
        /// A reload may point to another TrackInfoID. Dropping both caches makes the next TrackInfo
        /// access load the matching record and data DAO.
        /// </summary>
        private void _DAO_Loaded(Privitix.DAO.DAOBase daoBase, string strTableName)
        {
            _trackInfo = null;
            _trackDataDAO = null;
        }

        private static bool _bDisableTrackFilterChecked = false;
        private static bool _bDisableTrackFilter = false;
        /// <summary>
        /// Read from appSettings on first use and cached for the process. Only the exact string
        /// "true" disables filtering, and then every point is saved as Force.
        /// </summary>
        private static bool _DisableTrackFilter
        {
            get
            {
                if (!_bDisableTrackFilterChecked)
                {
                    string strDisableTrackFilter = ConfigurationManager.AppSettings["DisableTrackFilter"];
                    if (strDisableTrackFilter != null)
                    {
                        _bDisableTrackFilter = strDisableTrackFilter == "true";
                    }
                    _bDisableTrackFilterChecked = true;
                }
                return _bDisableTrackFilter;
            }
        }

        public virtual bool DoNotCheckLimits
        {
            get { return _bDoNotCheckLimits; }
            set { _bDoNotCheckLimits = value; }
        }

        /// <summary>
        /// Exposed as the fraction subtracted from the filters. Setting 0.1 stores 0.9 internally,
        /// so the filters are scaled to 90%.
        /// </summary>
        public virtual double Tolerance
        {
            get { return 1 - _dblTolerance; }
            set { _dblTolerance = 1 - value; }
        }

        public virtual string Name
        {
            get { return m_DAO.Name; }
            set { m_DAO.Name = value; }
        }

        public virtual int OwnerID
        {
            get { return m_DAO.OwnerID; }
            set { m_DAO.OwnerID = value; }
        }

        /// <summary>
        /// Loaded by OwnerID on first access and cached. A later change of OwnerID does not reload
        /// it.
        /// </summary>
        public virtual GateUser Owner
        {
            get
            {
                if(_guOwner == null)
                {
                    _guOwner = new GateUser();
                    _guOwner.LoadByID(OwnerID);
                }
                return _guOwner;
            }
        }

        /// <summary>
        /// Lazily resolves the current track. ID 0 gives a new unsaved TrackInfo. A deleted or
        /// missing record also yields a new one, and a deleted record resets the stored ID to 0. In
        /// every case the data DAO is rebuilt for the resulting ID.
        /// </summary>
        public virtual TrackInfo TrackInfo
        {
            get
            {
                if (_trackInfo == null)
                {
                    _trackInfo = new TrackInfo();

                    if (m_DAO.TrackInfoID == 0)
                    {
                        //New track. Create new track info
                    }
                    else
                    {
                        try
                        {
                            _trackInfo.LoadByID(m_DAO.TrackInfoID);

                            if (_trackInfo.Deleted) {
                                _trackInfo = new TrackInfo();
                                m_DAO.TrackInfoID = 0;
                            }
                        }
                        catch(WelmeRel.Tracks.DAO.TrackInfoNotFoundException)
                        {
                            //Track info not found. Create new track info
                        }
                    }
                    // A new TrackInfo has ID 0 here, so the data DAO is chosen by the storage
                    // version reported for ID 0.
                    _trackDataDAO = _CreateTrackDataDAO(_trackInfo.ID);
                }
                return _trackInfo;
            }
            // Switching tracks first saves the outgoing one, unless in NoDB mode. It then clears
            // the last points, because they belong to the old track. Assigning null sets the
            // stored ID to 0, so the next get creates a fresh TrackInfo.
            set
            {
                if (_trackInfo != null && !_bNoDB)
                {
                    //Save the old TrackInfo
                    Update();
                }

                LastValidTrackPoint = null;
                LastUncertainTrackPoint = null;
                m_DAO.TrackInfoID = value != null ? value.ID : 0;
                _trackInfo = value;
                _trackDataDAO = _CreateTrackDataDAO(m_DAO.TrackInfoID);
            }
        }

        /// <summary>
        /// Called when the restart interval moves a point into a different segment. The outgoing
        /// state is cached under the last segment's Interval, unless that key is already present.
        /// If the current segment's Interval is cached, that state is restored and true is
        /// returned. A false result makes the caller look up or create a TrackInfo.
        /// </summary>
        private bool _SwitchTrackInfo(ITrackSegment currentSegment, ITrackSegment lastSegment)
        {
            bool b = false;
            _SwitchTI sw;
            if (_trackInfo != null && lastSegment != null && _trackDataDAO != null && !_dicSwitchCache.ContainsKey(lastSegment.Interval) )
            {
                _SwitchTI sw1 = new _SwitchTI();
                sw1.LastValidTrackPoint = LastValidTrackPoint;
                sw1.LastUncertainTrackPoint = LastUncertainTrackPoint;
                sw1.TInfo = _trackInfo;
                sw1.TDataDAO = _trackDataDAO;
                _dicSwitchCache[lastSegment.Interval] = sw1;
            }

            if (currentSegment != null && _dicSwitchCache.TryGetValue(currentSegment.Interval, out sw))
            {
                // The outgoing track is saved before its fields are overwritten with the cached
                // ones. Skipped in NoDB mode, because Update throws there.
                if (!_bNoDB) Update();
                LastValidTrackPoint = sw.LastValidTrackPoint;
                LastUncertainTrackPoint = sw.LastUncertainTrackPoint;
                m_DAO.TrackInfoID = sw.TInfo.ID;
                _trackInfo = sw.TInfo;
                _trackDataDAO = sw.TDataDAO;
                b = true; 
            }
            return b;
        }

        protected bool TrackInfoDirty
        {
            get { return _bTrackInfoDirty; }
            set { _bTrackInfoDirty = value; }
        }

        public virtual string TrackCategoryID
        {
            get { return m_DAO.TrackCategoryID; }
            set { m_DAO.TrackCategoryID = value; }
        }

        public virtual bool Recording
        {
            get { return m_DAO.Recording; }
            set
            {
                _bRecordingModified = true;
                m_DAO.Recording = value;
            }
        }

        public virtual TrackPoint LastValidTrackPoint
        {
            get {
                return NoTrackData ? null : m_DAO.LastValidTrackPoint;
            }
            set
            {
                if (!NoTrackData) m_DAO.LastValidTrackPoint = value;
            }
        }

        public virtual TrackPoint LastUncertainTrackPoint
        {
            get
            {
                return NoTrackData ? null : m_DAO.LastUncertainTrackPoint;
            }
            set
            {
                if (!NoTrackData) m_DAO.LastUncertainTrackPoint = value;
            }
        }


        /// <summary>
        /// The storage version recorded for the TrackInfo ID selects one of three DAO factories.
        /// Any other version throws InvalidOperationException.
        /// </summary>
        private TrackDataListDAOSQL _CreateTrackDataDAO(int iTrackInfoID)
        {
            TrackVersion tv = v5.TrackStorageInfo.GetTrackVersion(iTrackInfoID);
            if (tv == TrackVersion.V6) return TrackDAOFactoryV6.GetDAOFactory().GetTrackDataListDAO();
            else if (tv == TrackVersion.V5) return WelmeRel.Tracks.v5.DAO.TrackDAOFactory.GetDAOFactory().GetTrackDataListDAO();
            else if (tv == TrackVersion.Old) return WelmeRel.Tracks.DAO.TrackDAOFactory.GetDAOFactory().GetTrackDataListDAO();
            else throw new InvalidOperationException("Unknown track storage version" + tv);
        }

        /// <summary>
        /// Returns 0 until a data DAO exists.
        /// </summary>
        public virtual long LastAddedTrackDataID
        {
            get { return _trackDataDAO!=null ? _trackDataDAO.LastAddedTrackDataID : 0; }
        }

        /// <summary>
        /// Every value is parsed as an NMEA-style double before dispatch. Unknown keys are ignored.
        /// Motion becomes true only for a parsed value of exactly 1. Values go through the property
        /// setters, so the owner limits apply to all but Motion and RestartIntervalOffset.
        /// </summary>
        public virtual void SetParameters(Dictionary<string, string> dicParameters)
        {
            if (dicParameters != null)
            {
                foreach (string strKey in dicParameters.Keys)
                {
                    string strValue = dicParameters[strKey];
                    double dblValue = Parser.ParseNmeaDouble(strValue);

                    switch (strKey)
                    {
                        case "TimeFilter":
                            TimeFilter = dblValue;
                            break;
                        case "DistanceFilter":
                            DistanceFilter = dblValue;
                            break;
                        case "DirectionFilter":
                            DirectionFilter = dblValue;
                            break;
                        case "DirectionThreshold":
                            DirectionThreshold = dblValue;
                            break;
                        case "SpeedFilter":
                            SpeedFilter = dblValue;
                            break;
                        case "RestartTime":
                            RestartTime = dblValue;
                            break;
                        case "RestartDistance":
                            RestartDistance = dblValue;
                            break;
                        case "RestartInterval":
                            RestartInterval = dblValue;
                            break;
                        case "RestartIntervalOffset":
                            RestartIntervalOffset = dblValue;
                            break;
                        case "Motion":
                            Motion = dblValue == 1;
                            break;
						case "SmsTimeFilter":
							SmsTimeFilter = dblValue;
							break;
                    }
                }
            }
        }

        [Serialize]
        public virtual double SmsTimeFilter
        {
            get { return m_DAO.SmsTimeFilter; }
            set { m_DAO.SmsTimeFilter = _CheckLimits("SmsTimeFilter", value); }
        }

        [Serialize]
        public virtual bool Motion
        {
            get { return m_DAO.Motion; }
            set { m_DAO.Motion = value; }
        }

        [Serialize]
        public virtual double TimeFilter
        {
            get { return m_DAO.TimeFilter; }
            set { m_DAO.TimeFilter = _CheckLimits("TimeFilter", value); }
        }

        [Serialize]
        public virtual double DistanceFilter
        {

            get { return m_DAO.DistanceFilter; }
            set { m_DAO.DistanceFilter = _CheckLimits("DistanceFilter", value); }
        }

        [Serialize]
        public virtual double DirectionFilter
        {
            get { return m_DAO.DirectionFilter; }
            set { m_DAO.DirectionFilter = _CheckLimits("DirectionFilter", value); }
        }

        [Serialize]
        public virtual double DirectionThreshold
        {
            get { return m_DAO.DirectionThreshold; }
            set { m_DAO.DirectionThreshold = _CheckLimits("DirectionThreshold", value); }
        }

        [Serialize]
        public virtual double SpeedFilter
        {

            get { return m_DAO.SpeedFilter; }
            set { m_DAO.SpeedFilter = _CheckLimits("SpeedFilter", value); }
        }

        [Serialize]
        public virtual double RestartTime
        {
            get { return m_DAO.RestartTime; }
            set { m_DAO.RestartTime = _CheckLimits("RestartTime", value); }
        }

        [Serialize]
        public virtual double RestartDistance
        {

            get { return m_DAO.RestartDistance; }
            set { m_DAO.RestartDistance = _CheckLimits("RestartDistance", value); }
        }

        [Serialize]
        public virtual double RestartInterval
        {
            get { return m_DAO.RestartInterval; }
            set { m_DAO.RestartInterval = _CheckLimits("RestartInterval", value); }
        }

        /// <summary>
        /// The only numeric setting stored without _CheckLimits.
        /// </summary>
        [Serialize]
        public virtual double RestartIntervalOffset
        {
            get { return m_DAO.RestartIntervalOffset; }
            set { m_DAO.RestartIntervalOffset = value; }
        }


        /// <summary>
        /// Read once from the server site settings, defaulting to false, and cached until
        /// ClearCache. It makes a 86400-second restart interval follow local days.
        /// </summary>
        public static bool UseTimeZoneTrackOffset
        {
            get
            {
                //read once
                if (!_bUseTimeZoneTrackOffsetChecked)
                {
					SiteSettings s = new Privitix.Directory.SiteSettings();
					s.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
					_bUseTimeZoneTrackOffsetValue = (bool)s.GetValue("UseTimeZoneTrackOffset", null, typeof(bool), false);
                    _bUseTimeZoneTrackOffsetChecked = true;
                    
                }
                return _bUseTimeZoneTrackOffsetValue;
            }
        }

        /// <summary>
        /// Always false here. While false, the last-point properties use the DAO and points are
        /// written to the data DAO.
        /// </summary>
        public virtual bool NoTrackData
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Limits come from the owner's MinX and MaxX user settings, where 0 or missing means no
        /// bound. With no bounds at all, and for a value of 0, the value is kept as it is. Otherwise
        /// it is clamped: with Min 5 and Max 300, 2 gives 5 and 900 gives 300. A result below 0
        /// throws. Nothing is checked when DoNotCheckLimits is set.
        /// </summary>
        private double _CheckLimits(string strSettingKey, double dblValue)
        {
            //Check Limits
            double dblChecked = dblValue;
            // Each check loads the Min and Max user settings, which means two settings lookups for
            // every filter assignment.
            if (!_bDoNotCheckLimits)
            {
                UserSettings uset = new UserSettings();
                uset.LoadByKey(null, OwnerID, "Min" + strSettingKey);
                // A missing setting counts as 0, which means no bound on that side.
                double min = uset.Count>0 ? (double)uset.GetValue("Min" + strSettingKey, null, typeof(double)) : 0;
                uset.LoadByKey(null, OwnerID, "Max" + strSettingKey);
                double max = uset.Count>0?(double)uset.GetValue("Max" + strSettingKey, null, typeof(double)) : 0;
               
                if (max == 0 && min == 0)
                {
                    //No limits set
                }
                else if (dblChecked == 0)
                {
                    //Keep zero
                }
                else
                {
                    //Limits set
                    if (min != 0 && dblChecked < min)
                    {
                        dblChecked = min;
                    }
                    if (max != 0 && dblChecked > max)
                    {
                        dblChecked = max;
                    }
                }
                if (dblChecked != dblValue)
                {
                    _nlog.Info("Filter / interval calue changed from {0} to {1}", dblValue, dblChecked);
                }
                // A negative result throws, so a negative input with no limits set is rejected as
                // well.
                if (dblChecked < 0)
                    throw new ArgumentException("Interval / filter value cannot be negative");
            }
            return dblChecked;
        }


        /// <summary>
        /// Resets the cached time-zone and FarFuture settings, so the next access reads them again.
        /// </summary>
        public static void ClearCache()
        {
            _bUseTimeZoneTrackOffsetChecked = false;
            _bUseTimeZoneTrackOffsetValue = false;
            _bFarFutureChecked = false;
        }
        #region Copy methods

        /// <summary>
        /// Copies the filters like the overload below and then puts this recorder into NoDB mode,
        /// so a later Update throws.
        /// </summary>
        public void CopyFilter(TrackRecorder recTarget, bool bNoDB)
        {
            CopyFilter(recTarget);
            _bNoDB = true;
        }

        /// <summary>
        /// Copies from the argument into this recorder. Values pass through this recorder's own
        /// _CheckLimits, so the copied numbers may be clamped to this owner's limits.
        /// </summary>
        public void CopyFilter(TrackRecorder recTarget)
        {
            DistanceFilter = recTarget.DistanceFilter;
            TimeFilter = recTarget.TimeFilter;
            SpeedFilter = recTarget.SpeedFilter;
            DirectionFilter = recTarget.DirectionFilter;
            DirectionThreshold = recTarget.DirectionThreshold;
            SmsTimeFilter = recTarget.SmsTimeFilter;
            Motion = recTarget.Motion;
            Tolerance = recTarget.Tolerance;
            RestartDistance = recTarget.RestartDistance;
            RestartTime = recTarget.RestartTime;
            RestartInterval = recTarget.RestartInterval;
            RestartIntervalOffset = recTarget.RestartIntervalOffset;
        }

        #endregion
        #region Abbreviations

        public virtual void LoadLifeTrackRecorderByUserID(int iUserID)
        {
            m_DAO.LoadLifeTrackRecorderByUserID(iUserID);
        }

        public virtual void LoadByOwnerAndID(int iUserID, int iID)
        {
            m_DAO.LoadByOwnerAndID(iUserID, iID);
        }

        #endregion
        /// <summary>
        /// Reason reported by the most recent AddTrackPointEx call.
        /// </summary>
        private AddReason _lastReason = AddReason.Skip;

        /// <summary>
        /// Skip is the zero value, which the bool AddTrackPoint overloads treat as not saved.
        /// </summary>
        public enum AddReason { Skip, Force, Time, Distance, Direction, Speed, New, Other } 
        public AddReason LastReason
        {
            get
            {
                return _lastReason;
            }
        }

        /// <summary>
        /// An odometer of -1 means none: distance is then taken from GPS positions.
        /// </summary>
        public virtual bool AddTrackPoint(TrackPoint tpAdd)
        {
            return AddTrackPoint(tpAdd, false, -1);
        }

        public virtual bool AddTrackPoint(TrackPoint tpAdd, bool bSaveAlways)
        {
            return AddTrackPoint(tpAdd, bSaveAlways, -1);
        }

        public virtual bool AddTrackPoint(TrackPoint tpAdd, bool bSaveAlways, double dblOdometer)
        {
            return (int)AddTrackPointEx(tpAdd, bSaveAlways, dblOdometer)!=0;
        }

        /// <summary>
        /// Returns why the point was stored, or Skip. First come the forced and first-point cases.
        /// Then the track restart checks: deleted, interval segment, point cap, time gap, distance
        /// jump. Then the filters run, each only while nothing has chosen to save yet. A saved
        /// point is buffered, and TrackInfo bounds, positions, distance and last points are
        /// updated. A saved point that started a new track is reported as Other.
        /// </summary>
        public virtual AddReason AddTrackPointEx(TrackPoint tpAdd, bool bSaveAlways, double dblOdometer)
        {
            AddReason reason = AddReason.Skip;

            if (tpAdd == null)
            {
                _nlog.Info("Null trackpoint");
                return AddReason.Skip;
            } else if (!IsValidDate(tpAdd.UTC) || IsFarFuture(tpAdd.UTC))
            {
                _nlog.Info("Track point ignored. Wrong device time. {0}", tpAdd);
                return AddReason.Skip;
            }

            // Local copies, because the restart steps below may replace or reset the stored last
            // points.
            TrackPoint tpLastValid = LastValidTrackPoint;
            TrackPoint tpLastUncertain = LastUncertainTrackPoint;

            bool bSave = false;
            bool isNewSegment = false;
            bool bUpdateBBOnly = false;

            bool bRestartTime = false;
            

            // With TimeFilter 60 and the default 0.9 factor, points are kept once 54 s have
            // passed.
            double dblTimeFilter = TimeFilter * _dblTolerance;
            double dblDistanceFilter = DistanceFilter * _dblTolerance;
            double dblDirectionFilter = DirectionFilter * _dblTolerance;
            double dblDirectionThreshold = DirectionThreshold;
            double dblSpeedFilter = SpeedFilter * _dblTolerance;

            //Force or New Track
            if (bSaveAlways || _DisableTrackFilter)
            {
                bSave = true;
                reason = AddReason.Force;
            }

            // An empty bounding box means no point has been stored in this track yet, so the first
            // one is always kept.
            if (TrackInfo.BoundingBox.IsEmpty())
            {
                //Save first point
                bSave = true;
                reason = AddReason.New;
            }
            else if (tpLastUncertain == null && !NoTrackData)
            {
                bSave = true;
                reason = AddReason.Other;
            }

            //Has the track been deleted?
            if (!isNewSegment && TrackInfo.Deleted)
            {
                NewTrackInfo();
                bSave = true;
                isNewSegment = true;
                reason = AddReason.New;
                _nlog.Info("New track {0} TrackInfo.Deleted", this);
            }

            // Restart values are read once per call. The interval and offset are truncated to
            // whole numbers.
            double restartTime = RestartTime;
            double restartDistance = RestartDistance;
            int restartInterval = (int)RestartInterval;
            int restartIntervalOffset = (int)RestartIntervalOffset;

            if (!isNewSegment && restartInterval != 0)
            {
                ITrackSegment current, last;
                // Segments are compared rather than raw times. A new track is needed only when the
                // point falls in a different segment from the last stored point.
                CalculateSegments(tpAdd, tpLastUncertain, restartInterval, restartIntervalOffset, out current, out last);

                bool switchTI = !current.Equals(last);

                // A cached segment restores its own last points, which the filters below must use
                // instead of the old track's.
                if (switchTI && _SwitchTrackInfo(current, last))
                {
                    switchTI = false;
                    //refresh cached track points
                    tpLastValid = LastValidTrackPoint;
                    tpLastUncertain = LastUncertainTrackPoint;
                }
                
                if (switchTI)
                {
                    //change track info
                    bSave = true;
                    reason = AddReason.New;

                    //See if there is a track info that matches
                    //See if there is already a track info with this (track and user is) in the the interval 
                    TrackInfoReader ti_reader = new TrackInfoReader();
                    int trackinfoID = 0;
                    DateTime max = DateTime.MinValue;
                    // Looks for the owner's "_main" tracks between the segment's Start and End. A
                    // track whose time range contains the point wins at once, but if that track is
                    // already at the cap the point is skipped. Otherwise the track with the latest
                    // MaxTime is chosen.
                    foreach (var info in ti_reader.GetTrackInfoByUser(OwnerID, current.Start, current.End))
                    {
                        if (info.TrackCategoryID == "_main")
                        {
                            if (tpAdd.UTC >= info.BoundingBox.MinTime && tpAdd.UTC <= info.BoundingBox.MaxTime)
                            {
                                if (info.DirtyCount >= MAX_DIRTY_COUNT) return AddReason.Skip;
                                trackinfoID = info.ID;
                                break;
                            }
                            else if (info.BoundingBox.MaxTime > max)
                            {
                                trackinfoID = info.ID;
                                max = info.BoundingBox.MaxTime;
                            }
                        }
                    }

                    //Reload track info
                    if (trackinfoID != 0)
                    {
                        TrackInfo ti = new TrackInfo();
                        ti.LoadByID(trackinfoID);
                        _nlog.Info("TrackInfo reloaded: {0}", ti);
                        // The setter saves the outgoing track and clears the last points before
                        // they are read again from the new one.
                        TrackInfo = ti;
                        tpLastValid = LastValidTrackPoint;
                        tpLastUncertain = LastUncertainTrackPoint;
                    }
                    else
                    {
                        //No track info yet, we need a new one
                        NewTrackInfo();
                        isNewSegment = true;
                        _nlog.Info("New track {0} RestartInterval {1}, RestartIntervalOffset {2}, TrackPoint.UTC {3}", this, restartInterval, restartIntervalOffset, tpAdd.UTC);
                    }
                }
            }

            // Only points newer than the track end can trigger the cap, time and distance
            // restarts. A point equal to the end changes nothing here. Older points are marked so
            // that they widen the bounds but add no distance.
            if (tpAdd.UTC > TrackInfo.BoundingBox.MaxTime )
            {
                // The new TrackInfo starts empty, so the point becomes its first entry.
                if (!isNewSegment && TrackInfo.DirtyCount >= MAX_DIRTY_COUNT)
                {
                    ProfilerManager.ProfileErrorWithFileLog(string.Format("User {0} track {1} exceeded {2} points",Owner, TrackInfo, MAX_DIRTY_COUNT));
                    NewTrackInfo();
                    bSave = true;
                    reason = AddReason.New;
                    isNewSegment = true;
                }

                if (!isNewSegment && restartTime != 0)
                {
                    // A track with a MinValue start is treated as new without a call to
                    // NewTrackInfo.
                    if (TrackInfo.BoundingBox.MinTime == DateTime.MinValue)
                    {
                        //Bug with empty track info
                        isNewSegment = true;
                    }
                    else
                    {
                        // The window extends restartTime seconds on both sides of the track. With
                        // restartTime 600 and a track from 10:00 to 11:00, a point at 11:15 falls
                        // outside the 09:50 to 11:10 window and starts a new track.
                        DateTime dtMinTimeWindow = TrackInfo.BoundingBox.MinTime - new TimeSpan(0, 0, (int)restartTime);
                        DateTime dtMaxTimeWindow = TrackInfo.BoundingBox.MaxTime + new TimeSpan(0, 0, (int)restartTime);
                        bRestartTime = tpAdd.UTC >= dtMinTimeWindow && tpAdd.UTC <= dtMaxTimeWindow;
                        if (!bRestartTime)
                        {
                            NewTrackInfo();
                            bSave = true;
                            reason = AddReason.New;
                            isNewSegment = true;
                        }
                    }
                }

                if (tpAdd.Valid && !isNewSegment && restartDistance != 0)
                {
                    double dDistance = 0;

                    // The distance stays 0 with no previous valid point, so no distance restart
                    // happens.
                    if (tpLastValid == null)
                    {
                    }
                    else if (tpLastValid.UTC == TrackInfo.BoundingBox.MaxTime)
                    {
                        dDistance = tpLastValid.Position.Distance(tpAdd.Position);
                    }
                    else
                    {
                        dDistance = Owner.TrackPoint.Position.Distance(tpAdd.Position);
                    }

                    if (dDistance >= restartDistance)
                    {
                        NewTrackInfo();
                        bSave = true;
                        reason = AddReason.New;
                        isNewSegment = true;
                    }
                }

                if (isNewSegment) _nlog.Info("New track {0} RestartTime {1}", this, restartTime);
            }
            else if (tpAdd.UTC == TrackInfo.BoundingBox.MaxTime)
            {
                //Do nothing
            }
            else
            {
                //Out of sequens
                bUpdateBBOnly = true;
            }


            //Is there a valid position?
            if (!bSave && (tpAdd.Valid || NoTrackData) && (tpLastValid == null || !tpLastUncertain.Valid)) //Only if last valid was invalid.
            {
                bSave = true;
                reason = AddReason.Other;
            }


            if (!bSave && dblTimeFilter != 0)
            {
                // With no previous uncertain point the span is TimeSpan.MaxValue, which passes any
                // time filter. The absolute value lets earlier points also trigger.
                TimeSpan ts = tpLastUncertain!=null ? tpAdd.UTC - tpLastUncertain.UTC : TimeSpan.MaxValue;
                
                double dTimeSpan = ts.TotalMilliseconds / 1000;
                dTimeSpan = Math.Abs(dTimeSpan);

                if (dTimeSpan >= dblTimeFilter)
                {
                    bSave = true;
                    reason = AddReason.Time;
                }
            }

            if (!bSave && tpAdd.Valid && dblDistanceFilter != 0)
            {
                double dblDistance = tpLastValid.Position.Distance(tpAdd.Position);

                if (dblDistance >= dblDistanceFilter)
                {
                    bSave = true;
                    reason = AddReason.Distance;
                }
            }

            // The heading change counts only after the unscaled DirectionThreshold distance has
            // been covered, and only when both points carry velocity.
            if (!bSave && tpAdd.Valid && dblDirectionFilter != 0)
            {
                double dblDistance = tpLastValid.Position.Distance(tpAdd.Position);

                //If the distance is smaller than dblDirectionThreshold and you walk straight south then north. 
                //The direction change is high, so the distance filter misses the end of the track.
                //WelmeRel bug 1195
                if (dblDistance >= DirectionThreshold)
                {
                    if (tpLastValid.Velocity != null && tpAdd.Velocity != null)
                    {
                        if(Privitix.Geo.Velocity.HeadingDiff(tpLastValid.Velocity.Heading, tpAdd.Velocity.Heading) >= dblDirectionFilter)
                        {
                            bSave = true;
                            reason = AddReason.Direction;
                        }
                    }
                }
            }

            // Uses the absolute ground speed difference, which must strictly exceed the scaled
            // filter.
            if (!bSave && tpAdd.Valid && dblSpeedFilter != 0)
            {
                if (tpLastValid.Velocity != null && tpAdd.Velocity != null)
                {
                    if (Math.Abs(tpLastValid.Velocity.GroundSpeed - tpAdd.Velocity.GroundSpeed) > dblSpeedFilter)
                    {
                        bSave = true;
                        reason = AddReason.Speed;
                    }
                }
            }

            // On a new track the previous points are forgotten, so no distance from the old track
            // is added to the new one.
            if (isNewSegment)
            {
                tpLastValid = null;
                tpLastUncertain = null;
            }

            // The cap check comes after all filters and overrides them, dropping the point with
            // reason Skip.
            if(TrackInfo.DirtyCount >= MAX_DIRTY_COUNT)
            {
                bSave = false;
                reason = AddReason.Skip;                
                _nlog.Info("Position not saved to track, to many track points in track");            
            }
            else if (bSave && TrackCategoryID == "_buffered" && tpAdd.UTC >= TrackInfo.BoundingBox.MinTime && tpAdd.UTC <= TrackInfo.BoundingBox.MaxTime)
            {
                //WelmeRel bug #1208, skip _buffered positions already in the main track
                bSave = false;
                _nlog.Info("_buffered Position not saved to track {0}", tpAdd);
            }
            else if (bSave)
            {
                // The point's sequence number is the track's new dirty count. With DirtyCount 4
                // the point is added as 5.
                if (!NoTrackData) _trackDataDAO.Add(tpAdd, TrackInfo.DirtyCount + 1);
                
                TrackInfo.DirtyCount++;
                TrackInfo.DirtyTimeStamp = DateTime.UtcNow;

                //Update TrackInfo
                if (TrackInfo.BoundingBox.IsEmpty())
                {
                    TrackInfo.BoundingBox = new BoundingBox(tpAdd);

                    if (tpAdd.Valid)
                    {
                        TrackInfo.StartPosition = tpAdd.Position;
                        TrackInfo.EndPosition = tpAdd.Position;
                    }
                }
                else
                {
                    //update boundingbox
                    if (tpAdd.Valid && (Position.IsNullOrEmpty(TrackInfo.StartPosition) || TrackInfo.BoundingBox.MinTime > tpAdd.UTC))
                    {
                        TrackInfo.StartPosition = tpAdd.Position;
                    }

                    if (tpAdd.Valid && (Position.IsNullOrEmpty(TrackInfo.EndPosition) || TrackInfo.BoundingBox.MaxTime < tpAdd.UTC))
                    {
                        TrackInfo.EndPosition = tpAdd.Position;
                    }

                    TrackInfo.BoundingBox = TrackInfo.BoundingBox.Expand(tpAdd);
                }
                //Update totaldistance
                //If odometer is available use that instead of GPS distance
                if (tpAdd.Valid)
                {
                    // GPS distance is added only when no odometer value is given, a previous valid
                    // point exists and the point is in sequence.
                    if (dblOdometer == -1 && tpLastValid != null && !bUpdateBBOnly)
                    {
                        //GPS odometer
                        TrackInfo.TotalDistance += tpLastValid.Position.Distance(tpAdd.Position);
                    }
                    LastValidTrackPoint = tpAdd;
                }

                LastUncertainTrackPoint = tpAdd;
                // An odometer value is added as-is to the track's total distance, also for points
                // without a fix.
                if (dblOdometer != -1 && !bUpdateBBOnly)
                {
                    TrackInfo.TotalDistance += dblOdometer;
                }
            }
            else
            {
                _nlog.Info("Position not saved to track {0}", tpAdd);
            }


            if (bSave)
            {
                _bTrackInfoDirty = true;
                // The flag makes Update save this track. A New reason is reported to callers as
                // Other.
                if (reason == AddReason.New) reason = AddReason.Other;
            }

            _lastReason = reason;
            return reason;
        }

        /// <summary>
        /// With the time-zone setting on and a 24-hour interval, segments follow local days from
        /// the session locale. The last segment then comes from the last uncertain point, or from
        /// TrackInfo.MaxTimeStamp. Otherwise fixed interval/offset segments are used, and the last
        /// one comes from the bounding box MaxTime.
        /// </summary>
        private void CalculateSegments(TrackPoint tpAdd, TrackPoint tpLastUncertain, int iRestartInterval, int iRestartIntervalOffset, out ITrackSegment currentSegment, out ITrackSegment lastSegment )
        {
            //Special handling of 24 hour interval (TZ Ofset)

            if (UseTimeZoneTrackOffset && iRestartInterval == 86400)
            {
                currentSegment = new TimeZoneBasedTrackSegment(tpAdd.UTC, GetLocale());
                DateTime dt = tpLastUncertain != null ? tpLastUncertain.UTC : TrackInfo.MaxTimeStamp;
                lastSegment = TimeZoneBasedTrackSegment.CreateMaybe(dt, GetLocale());
            }
            else
            {
                currentSegment = new LegacyTrackSegment(tpAdd.UTC, iRestartInterval, iRestartIntervalOffset);
                lastSegment = LegacyTrackSegment.CreateMaybe(TrackInfo.BoundingBox.MaxTime, iRestartInterval, iRestartIntervalOffset);
            }
        }

        private Locale _locale = null;
        /// <summary>
        /// Taken from the current session on first use and kept for this recorder's lifetime.
        /// </summary>
        private Locale GetLocale()
        {
            if (_locale == null)
            {
                _locale = Session.CurrentSession.Locale;
            }
            return _locale;
        }

        /// <summary>
        /// Signals TRACK_END for a saved current track. Assigning null then saves it through the
        /// setter, and the next TrackInfo access creates a fresh one. The switch cache is cleared,
        /// so old segments are not restored into the new track.
        /// </summary>
        protected virtual void NewTrackInfo()
        {
            //Publish old track info as done
            _nlog.Info("New track started. Old track: {0}",this);
            if (_trackInfo != null && _trackInfo.ID > 0)
            {
                new ObjectEventManager().Signal(new UserTrackEventPublisher(OwnerID), UserTrackEventPublisher.TRACK_END, TrackInfo.ToTrackInfoBag());
            }
            
            TrackInfo = null;
            _dicSwitchCache.Clear();
        }

        /// <summary>
        /// Saves in dependency order: a new TrackInfo gets the name, owner and category and is
        /// saved first. Its ID is then given to the recorder and the data DAO before the buffered
        /// points and the recorder row are written.
        /// </summary>
        public override void Update()
        {
            if (_bNoDB)
                throw new InvalidOperationException("TrackRecorder.Update() may not be called on NoDB mode");
            
            // A new recorder is saved as recording unless Recording was set explicitly.
            if(IsNew && !_bRecordingModified)
                m_DAO.Recording = true;

            if(_bTrackInfoDirty)
            {
                if(TrackInfo.IsNew)
                {
                    if(TrackInfo.Name == null)
                        TrackInfo.Name = Name;
                    TrackInfo.OwnerID = OwnerID;
                    TrackInfo.TrackCategoryID = TrackCategoryID;
                    TrackInfo.Update();
                    m_DAO.TrackInfoID = TrackInfo.ID;
                }
                else
                {
                    TrackInfo.Update();
                }
                if(_trackDataDAO!=null && !_bNoDB && !NoTrackData)
                {
                    _trackDataDAO.TrackInfoID = TrackInfo.ID;
                    _trackDataDAO.Update();
                }
                _bTrackInfoDirty = false;
            }
            else
            {

            }

            base.Update();
        }

        /// <summary>
        /// Cached segment TrackInfos are owned by this recorder and disposed along with the current
        /// one.
        /// </summary>
        public override void Dispose()
        {
            if (_trackInfo != null)
                _trackInfo.Dispose();
            foreach (_SwitchTI sw in _dicSwitchCache.Values)
            {
                sw.TInfo.Dispose();
            }
            base.Dispose();
        }

        #region Other

        public override string ToString()
        {
            return String.Format("{0} {1}", Name, _trackInfo);
        }

        /// <summary>
        /// Snapshot of one segment's track state, stored in _dicSwitchCache.
        /// </summary>
        private struct _SwitchTI
        {
            public TrackInfo TInfo;
            public TrackPoint LastValidTrackPoint;
            public TrackPoint LastUncertainTrackPoint;
            public TrackDataListDAOSQL TDataDAO;
        }

        #endregion
        #region configuration values:

        private static bool _bFarFutureChecked = false;
        private static double _dblFarFuture = 12 * 60 * 60; //12 houres in seconds
        private static readonly object _oFarFuturLock = new object();
        /// <summary>
        /// Strictly after 2000-01-01 UTC, so that exact instant is invalid.
        /// </summary>
        public static bool IsValidDate(DateTime dt)
        {
            return dt > _dtMillenium;
        }

        /// <summary>
        /// FarFuture seconds are read from site settings once. If reading fails, the error is
        /// logged and the default of 43200 seconds stays, because finally still marks the value as
        /// read. At 10:00 UTC, a point after 22:00 UTC is therefore too far in the future.
        /// </summary>
        public static bool IsFarFuture(DateTime dt)
        {
            if (!_bFarFutureChecked)
            {
                try
                {
                        SiteSettings s = new Privitix.Directory.SiteSettings();
                        s.LoadByValueNameAndNamespace("FarFuture", Privitix.Directory.Settings.WelmeRelServerNamespace);
                        _dblFarFuture = (double)s.GetValue("FarFuture", null, typeof(double), 12 * 60 * 60);
                }
                catch (Exception e)
                {
                    _nlog.ErrorException("Could not read FarFuture from settings table", e);
                }
                finally
                {
                    _bFarFutureChecked = true;
                }
            }
            bool b = false;
            DateTime dtLimit = DateTime.UtcNow.AddSeconds(_dblFarFuture);
            
            if (dt > dtLimit)
            {
                b = true;
            }
            return b;
        }
        #endregion
    }
}
