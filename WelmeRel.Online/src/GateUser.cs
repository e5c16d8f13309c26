/*
 * Extends the directory user with a live position, velocity and timestamp that are stored through
 * a gate-user DAO, plus access to the user's track recorders and devices. Position and Velocity
 * are built lazily from the DAO columns and cached. Their setters only mark the cache dirty, and
 * Update copies dirty values back to the DAO before the base save. A DAO Loaded event drops both
 * caches so that the next read picks up reloaded columns. Track recorders, track filter settings
 * and odometer type are looked up from the user's owned devices on first use and then cached per
 * instance. ConfigureEntities creates, adopts or removes the user's email and cell phone devices
 * and replaces the user's associated locations.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data;

using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Directory;
using Privitix.Link;

using Privitix.Directory.DAO;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Tracks.DAO;
using WelmeRel.Online.Message;

namespace WelmeRel.Online
{
    /// <summary>
    /// Enhanced User Business Object that has been extended by our core parts.
    /// </summary>
    [XmlRoot("GateUser", IsNullable = false), Serialize]
    public class GateUser : User, ILinkable
    {

        #region Private members

        /// <summary>
        /// Casts the shared base DAO on every access, so it relies on every constructor that uses
        /// the database installing a GateUserDAOSQL through SetDaoObject.
        /// </summary>
        private GateUserDAOSQL _gateUserDAO { get { return (GateUserDAOSQL)DaoBaseObject; } }

        // Stores the TrackRecorder to return from LifeTrackRecorder
        private WelmeRel.Tracks.TrackRecorderList _recorderList = null;
        /// <summary>
        /// Cached by LifeTrackRecorder and disposed in Dispose; reset to null when loading or
        /// creating it throws, so that the next access tries again.
        /// </summary>
        private WelmeRel.Tracks.TrackRecorder _recorderLifeTrack = null;

        /// <summary>
        /// Null means "not yet built from the DAO columns"; the Loaded handler sets it back to null
        /// after each reload.
        /// </summary>
        private Privitix.Geo.Position _position = null;
        /// <summary>
        /// Set by the Position setter and cleared by Update once longitude, latitude and altitude
        /// have been copied into the DAO.
        /// </summary>
        private bool _bPositionDirty = false;

        /// <summary>
        /// Lazily built from ground speed and heading in the DAO; cleared on reload just like the
        /// position cache.
        /// </summary>
        private Privitix.Geo.Velocity _velocity = null;
        private bool _bVelocityDirty = false;

        /// <summary>
        /// Set by Remove so that a later Update skips the ground speed check and the copying of
        /// dirty values, and only calls the base save.
        /// </summary>
        private bool _bMarkedForRemoval = false;

        /// <summary>
        /// Records that the device lookup has already run, so a null result in the field below is
        /// cached too and not searched again.
        /// </summary>
        private bool _bTrackFilterSettingsChecked = false;
        private PostProcessing.TrackFilterSettings _trackFilterSettings = null;

        /// <summary>
        /// Stays GpsDistance unless the OdometerType getter finds an odometer field in one of the
        /// user's device dictionaries.
        /// </summary>
        private OdometerType _odometerType = OdometerType.GpsDistance;
        /// <summary>
        /// One flag guards both cached odometer values, because the OdometerType getter sets the
        /// type and the fat-point trust flag together.
        /// </summary>
        private bool _bOdometerTypeChecked = false;
        private bool _bTrustOdometerInFatPoint = false;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Installs the DAO and subscribes to Loaded before LoadByID, so the load runs through the
        /// handler. The bag's Username, Name, Surname and Description then overwrite whatever was
        /// loaded. Email is copied only when the bag's value is non-empty, so an empty bag email
        /// keeps the stored address.
        /// </summary>
        public GateUser(GateUserBag bag)
            : base(null)
        {
            // The base is given a null DAO, so the gate-user DAO from the factory is put in place
            // here, before anything reads _gateUserDAO.
            SetDaoObject((DAOBase)GateDAOFactory.GetDAOFactory().GetGateUserDAO());
            _Init();
            // An Id of zero or less leaves the object unloaded, which builds a new user from the
            // bag's fields alone.
            if (bag.Id > 0)
            {
                LoadByID(bag.Id);
            }
            Username = bag.Username;
            Name = bag.Name;
            Surname = bag.Surname;
            Description = bag.Description;
            if (!String.IsNullOrEmpty(bag.Email))
            {
                Email = bag.Email;
            }
        }

        /// <summary>
        /// Same as for base class User, but initiates the Gate_Users table
        /// </summary>
		public GateUser() : base(null)
        {
            SetDaoObject((DAOBase)GateDAOFactory.GetDAOFactory().GetGateUserDAO());
            _Init();
        }


        /// <summary>
        /// Same as for base class User
        /// </summary>
        public GateUser(GateUserDAOSQL gateUserDAO)
            : base(gateUserDAO)
        {
            // Override the DAO object.. Bad style, i know
            this.SetDaoObject(gateUserDAO);

            // Do common init stuff
            _Init();
        }

        /// <summary>
        /// With bUseDB false, no gate-user DAO is installed and the Loaded handler is not
        /// subscribed.
        /// </summary>
        protected GateUser(bool bUseDB)
            : base(bUseDB)
        {
            if (bUseDB)
            {
                SetDaoObject((DAOBase)GateDAOFactory.GetDAOFactory().GetGateUserDAO());
                _Init();
            }
        }

        /// <summary>
        /// Hooks the handler that clears the position and velocity caches; every constructor that
        /// sets a gate-user DAO calls this once after SetDaoObject.
        /// </summary>
        private void _Init()
        {
            _gateUserDAO.Loaded += _gateUserDAO_Loaded;
        }

        #endregion Constructor

        /// <summary>
        /// Fills the DAO from an in-memory bag rather than from a query, one dictionary per table.
        /// Both dictionaries carry user_id, and the gate_user columns come from the bag's track
        /// point, device activity and calculated speed.
        /// </summary>
        public void LoadByUserDataBag(WelmeRel.Online.Directory.Net.UserDataBag uBag)
        {
            _gateUserDAO.LoadByDict("users", new Dictionary<string, object>()
                                                                    { 
                                                                      {"user_id",uBag.ID},
                                                                      {"username",uBag.Username},
                                                                      {"name",uBag.Name},
                                                                      {"surname",uBag.Surname},
                                                                      {"email",uBag.Email},
                                                                      {"description",uBag.Description},
                                                                      {"driver_id",uBag.DriverID} 
                                                                    }
                                  );
            _gateUserDAO.LoadByDict("gate_user", new Dictionary<string, object>()
                                                                    { 
                                                                      {"user_id",uBag.ID},
                                                                      {"longitude",uBag.TrackPoint.Position.Longitude},
                                                                      {"latitude",uBag.TrackPoint.Position.Latitude},
                                                                      {"ground_speed",uBag.TrackPoint.Velocity.GroundSpeed},
                                                                      {"altitude",uBag.TrackPoint.Position.Altitude},
                                                                      {"heading",uBag.TrackPoint.Velocity.Heading},
                                                                      {"time_stamp",uBag.TrackPoint.UTC},
                                                                      {"device_activity",uBag.DeviceActivity},
                                                                      {"calculated_speed", uBag.CalculatedSpeed}
                                                                    }
                                  );
        }

        /// <summary>
        /// Resolves the application in three steps and stops at the first that gives a positive ID.
        /// It tries the user template, then the message mappers of the user's owned devices, then
        /// the base implementation.
        /// </summary>
        public override int ResolveOriginalApplicationID()
        {
            int ret;
            // A template ID that does not load (ID stays 0) falls through to the device search
            // instead of returning.
            if (UserTemplateID > 0)
            {
                WelmeRel.Online.Directory.UserTemplate ut = new WelmeRel.Online.Directory.UserTemplate();
                ut.LoadByID(UserTemplateID);
                if (ut.ID > 0)
                {
                    return ut.ApplicationID;
                }
            }
            {
                var dr = new DeviceReader();
                List<DeviceBag> lstDevices = new List<DeviceBag>();
                lstDevices.AddRange(dr.GetByOwnerID(this.ID));
                // Sorting by ascending device ID makes the result stable: the lowest-ID device
                // whose mapper has a group with a positive ApplicationID wins. For example, if
                // devices 12 and 7 both qualify, device 7's application is returned.
                lstDevices.Sort((a, b) => a.ID - b.ID);

                foreach (DeviceBag device in lstDevices)
                {
                    var msgmapper = new DeviceDefinitionMapper();
                    msgmapper.LoadByID(device.MsgFieldDictionaryID);
                    // All three checks must pass: the mapper exists, it has a group, and that
                    // group names an application.
                    if (msgmapper.ID > 0 && msgmapper.GroupId > 0 && msgmapper.Group.ApplicationID > 0)
                    {
                        return msgmapper.Group.ApplicationID;
                    }

                }
            }
            // Reached only when neither the template nor any device gave an application.
            ret = base.ResolveOriginalApplicationID();
            return ret;
        }

        #region Gate specific properties

        #region User state

        /// <summary>
        /// Negative when UtcTimeStamp lies in the future. For a user that was never positioned it
        /// measures from DateTime.MinValue.
        /// </summary>
        public virtual TimeSpan TimeSinceLastPosition
        {
            get { return DateTime.UtcNow.Subtract(UtcTimeStamp); }
        }

        public virtual bool HasPosition
        {
            get
            {
                // A zero tick count is DateTime.MinValue, the default for a timestamp that was
                // never set, so any real fix counts as a position.
                return UtcTimeStamp.Ticks != 0;
            }
        }

        public virtual Privitix.Nmea.RMC RMC
        {
            get
            {
                // Built fresh from the current Position, Velocity and UtcTimeStamp on every read,
                // so changing the returned object does not change the user.
                return new Privitix.Nmea.RMC(Position, Velocity, UtcTimeStamp, true);
            }
            set
            {
                // An invalid sentence is ignored and leaves all three values unchanged.
                if (value.Valid)
                {
                    Position = value.Position;
                    Velocity = value.Velocity;
                    // This has to come after the Position assignment, because the Position setter
                    // stamps the current server time; assigning the sentence's UTC last keeps the
                    // device time.
                    UtcTimeStamp = value.UTC;
                }
            }
        }

        /// <summary>
        /// Represents a position with optional altitude.
        /// </summary>
        [Serialize]
        public virtual Privitix.Geo.Position Position
        {
            get
            {
                // Reads the three DAO columns only on first access after construction or after a
                // reload.
                if (_position == null)
                    _position = new Privitix.Geo.Position(_gateUserDAO.Longitude, _gateUserDAO.Latitude, _gateUserDAO.Altitude);
                return _position;
            }
            set
            {
                _position = value;
                // Only the cached object is changed here; the DAO columns are updated when Update
                // runs.
                _bPositionDirty = true;
                // Every position assignment overwrites the timestamp with the current UTC time.
                // Callers that hold a device time must set UtcTimeStamp after Position, as the RMC
                // and TrackPoint setters do.
                this.UtcTimeStamp = DateTime.UtcNow; // compatibility temp solution, if gatesocket is set to receive the unit utc.
            }
        }

        /// <summary>
        /// Represents a velocity with heading.
        /// </summary>
        [Serialize]
        public virtual Privitix.Geo.Velocity Velocity
        {
            get
            {
                // Lazily built from the DAO's ground speed and heading, in the same way as
                // Position.
                if (_velocity == null)
                    _velocity = new Privitix.Geo.Velocity(_gateUserDAO.GroundSpeed, _gateUserDAO.Heading);
                return _velocity;
            }
            set
            {
                _velocity = value;
                // Unlike Position, this setter does not touch UtcTimeStamp.
                _bVelocityDirty = true;
            }
        }

        public virtual DateTime UtcTimeStamp
        {
            // Read and written straight through the DAO with no caching, so a reload shows up here
            // at once.
            get { return _gateUserDAO.UtcTimeStamp; }
            set
            {
                _gateUserDAO.UtcTimeStamp = value;
            }
        }

        public virtual DateTime ServerUtcTimeStamp
        {
            get { return _gateUserDAO.ServerUtcTimeStamp; }
            set { _gateUserDAO.ServerUtcTimeStamp = value; }
        }

        public Privitix.Geo.TrackPoint TrackPoint
        {
            // A new composite on every read. Changing the returned point does not change the user;
            // assign it back through the setter instead.
            get { return new Privitix.Geo.TrackPoint(Position, Velocity, UtcTimeStamp); }
            set
            {
                Position = value.Position;
                Velocity = value.Velocity;
                // Set last for the same reason as in the RMC setter: the Position assignment just
                // before it replaced the timestamp with the server time.
                UtcTimeStamp = value.UTC;
            }
        }

        /// <summary>
        /// Pass-through to the DAO column, which LoadByUserDataBag fills from the bag's calculated
        /// speed.
        /// </summary>
        [Serialize]
        public double CalculatedSpeed
        {
            get { return _gateUserDAO.CalculatedSpeed; }
            set { _gateUserDAO.CalculatedSpeed = value; }
        }

        /// <summary>Time of last activity on the device. This field is used by the streaming protocol tool database maintanance</summary>
        public virtual DateTime DeviceActivity
        {
            get { return _gateUserDAO.DeviceActivity; }
            set { _gateUserDAO.DeviceActivity = value; }
        }
        /// <summary>Time offset in minutes between the device time and the server time</summary>
        public virtual int Delay
        {
            get { return _gateUserDAO.Delay; }
            set { _gateUserDAO.Delay = value; }
        }
        /// <summary>Last used transport </summary>
        public virtual string LastTransport
        {
            get { return _gateUserDAO.LastTransport; }
            set { _gateUserDAO.LastTransport = value; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Saves in two stages. Dirty cached values are pushed into the DAO columns, then
        /// base.Update saves the record. Both steps are skipped once Remove has marked the user.
        /// </summary>
        public override void Update()
        {
            //Just for backwards compatibility
            if (!_bMarkedForRemoval)
            {
                // Reading Velocity here builds it from the DAO if needed, so a stored negative
                // speed is rejected even when Velocity was never assigned. The exception is thrown
                // before any column is changed or saved.
                if (Velocity.GroundSpeed < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("GateUser.Velocity.GroundSpeed may not be a negative value {0}", Velocity.GroundSpeed));
                }
                // Only dirty values are copied, so a Position built lazily from the DAO is never
                // written back unchanged.
                if (_bPositionDirty)
                {
                    _gateUserDAO.Longitude = Position.Longitude;
                    _gateUserDAO.Latitude = Position.Latitude;
                    _gateUserDAO.Altitude = Position.Altitude;
                    _bPositionDirty = false;
                }
                if (_bVelocityDirty)
                {
                    _gateUserDAO.GroundSpeed = Velocity.GroundSpeed;
                    _gateUserDAO.Heading = Velocity.Heading;
                    _bVelocityDirty = false;
                }
            }

            // Runs for removed users as well, and then it is the only save step.
            base.Update();
        }

        /// <summary>
        /// Dropping the caches after any table load means the next Position or Velocity read is
        /// rebuilt from the new columns. Any unsaved dirty value is lost at the same time.
        /// </summary>
        private void _gateUserDAO_Loaded(DAOBase daoBase, string strTableName)
        {
            _position = null;
            _velocity = null;
        }

        #region Life track recorder

        /// <summary>
        /// Returns the life track recorder for this user 
        /// </summary>
        public virtual WelmeRel.Tracks.TrackRecorder LifeTrackRecorder
        {
            get
            {
                // Create life track
                if (_recorderLifeTrack == null)
                {
                    // The recorder is created before the load. If no life track exists for this
                    // user it is replaced by a newly created and saved one.
                    _recorderLifeTrack = new PostProcessing.PostProcTrackRecorder();
                    try
                    {
                        try
                        {
                            _recorderLifeTrack.LoadLifeTrackRecorderByUserID(ID);
                        }
                        catch (TrackRecorderNotFoundException)
                        {
                            // Only a TrackRecorderNotFoundException leads to creation; any other
                            // error goes to the outer handler.
                            _recorderLifeTrack = _CreateLifeTrackRecorder();
                        }
                    }
                    catch
                    {
                        // Failures from the load or from creation both clear the cache and are
                        // rethrown, so the error reaches this caller and the next access starts
                        // over.
                        _recorderLifeTrack = null; //Anoter try to retrieve the track will be made next time
                        throw;
                    }
                }
                return _recorderLifeTrack;
            }


        }
        #endregion

        /// <summary>
        /// Returns a recorder list of all track recorders for this user. This includes user created track recorders
        /// and the life track recorders. Automatically creates a default track recorder if no other can be found
        /// </summary>
        public virtual WelmeRel.Tracks.TrackRecorderList TrackRecorderList
        {
            get
            {
                if (_recorderList == null)
                {
                    // Loaded once per instance and cached; later changes in storage are not seen
                    // by this object.
                    _recorderList = new PostProcessing.PostProcTrackRecorderList();
                    _recorderList.LoadByRecordingAndOwner(this);
                    
                    // With no recorders at all, a life track recorder is created and saved, then
                    // the list is loaded again so that it shows up. The created recorder is not
                    // kept in _recorderLifeTrack.
                    if (_recorderList.Count == 0)
                    {
                        _CreateLifeTrackRecorder();
                        _recorderList.LoadByRecordingAndOwner(this);
                    }
                }
                return _recorderList;
            }
        }

        public WelmeRel.Online.PostProcessing.TrackFilterSettings GetTrackFilterSettings()
        {
            // Stays null unless some device definition names a settings GUID, and that null result
            // is cached as well.
            PostProcessing.TrackFilterSettings ret = null;
            // Settings are looked up only on the first call; later calls return the cached
            // result.
            if (!_bTrackFilterSettingsChecked)
            {
                _bTrackFilterSettingsChecked = true;
                // Every owned device is checked and no loop ends early, so when several device
                // definitions carry settings, the last one in reader order is the one kept.
                foreach (DeviceBag db in new DeviceReader().GetByOwnerID(ID))
                {
                    if (db.DeviceDefinitionID > 0)
                    {
                        Online.Directory.DeviceDefinition dd = new DeviceDefinitionReader().GetByID(db.DeviceDefinitionID);
                        // An empty GUID means this definition has no filter settings of its own.
                        if (dd.TrackFilterSettingsGuid != Guid.Empty)
                        {
                            PostProcessing.TrackFilterSettings tfs = new PostProcessing.TrackFilterSettings();
                            tfs.LoadByGuid(dd.TrackFilterSettingsGuid);
                            ret = tfs;
                        }
                    }
                }
                _trackFilterSettings = ret;
            }

            return _trackFilterSettings;
        }
        /// <summary>
        /// Builds, fills and saves a new main-category recorder for this user. Each filter value
        /// comes from the user's stored defaults, or from the fallback written in the call when no
        /// default is stored.
        /// </summary>
        private WelmeRel.Tracks.TrackRecorder _CreateLifeTrackRecorder()
        {
            WelmeRel.Tracks.TrackRecorder recorder = new PostProcessing.PostProcTrackRecorder();
            recorder.Name = Username + " track";
            recorder.OwnerID = ID;
            recorder.TrackCategoryID = "_main";

            // Lookup Track Recorder values that the user want's to use as default for new Lifetracks
            // This could be cached for performance
            Privitix.Directory.UserSettings settings = new Privitix.Directory.UserSettings();
            // Loads all the default keys in one call; each GetValue below then picks one key out
            // of this result.
            settings.LoadByKey(null, ID, new string[] { "DefaultTimeFilter", 
					                                                    "DefaultSmsTimeFilter", 
					                                                    "DefaultMotion", 
					                                                    "DefaultDistanceFilter", 
					                                                    "DefaultDirectionFilter", 
					                                                    "DefaultDirectionThreshold", 
					                                                    "DefaultSpeedFilter",
					                                                    "DefaultRestartTime",
                                                                        "DefaultRestartDistance",
                                                                        "DefaultRestartInterval",
                                                                        "DefaultRestartIntervalOffset" });

            // Set default for track recorder, if not found in database settings
            recorder.TimeFilter = (double)settings.GetValue("DefaultTimeFilter", null, typeof(double), 60.0);
            // The fallback is 15 times 60, which is 900.
            recorder.SmsTimeFilter = (double)settings.GetValue("DefaultSmsTimeFilter", null, typeof(double), 15 * 60.0);
            recorder.Motion = (bool)settings.GetValue("DefaultMotion", null, typeof(bool), false);
            recorder.DistanceFilter = (double)settings.GetValue("DefaultDistanceFilter", null, typeof(double), 500.0);
            recorder.DirectionFilter = (double)settings.GetValue("DefaultDirectionFilter", null, typeof(double), 30.0);
            recorder.DirectionThreshold = (double)settings.GetValue("DefaultDirectionThreshold", null, typeof(double), 10.0);
            recorder.SpeedFilter = (double)settings.GetValue("DefaultSpeedFilter", null, typeof(double), 0.0);
            // RestartTime and RestartInterval both fall back to 86400.0 when the user has no
            // stored default.
            recorder.RestartTime = (double)settings.GetValue("DefaultRestartTime", null, typeof(double), 86400.0);
            recorder.RestartDistance = (double)settings.GetValue("DefaultRestartDistance", null, typeof(double), 0.0);
            recorder.RestartInterval = (double)settings.GetValue("DefaultRestartInterval", null, typeof(double), 86400.0);

            #region Restart time is in clients timezone, so restart interval should too..
            var now = DateTime.Now;
            DateTime utcnow = now.ToUniversalTime();
            // Cutting the milliseconds keeps the difference below close to a whole number of
            // hours; the rounding removes the small remainder.
            utcnow = new DateTime(utcnow.Year, utcnow.Month, utcnow.Day, utcnow.Hour, utcnow.Minute, utcnow.Second); // Remove miliseconds

            // A static switch chooses the offset source: the current session's locale time zone,
            // or the server's local offset.
            if (WelmeRel.Tracks.TrackRecorder.UseTimeZoneTrackOffset)
            {
                var locale = Privitix.Directory.Session.CurrentSession.Locale;
                var utcoffset = locale.TimeZone.GetUTCOffset(DateTime.UtcNow);
                // The cast to int applies to utcoffset before the multiplication, so the stored
                // offset is the truncated UTC offset with its sign flipped.
                recorder.RestartIntervalOffset = (int)utcoffset * -1;
            }
            else
            {
                // DateTime subtraction ignores Kind, so this is the server's local UTC offset plus
                // the milliseconds cut above.
                TimeSpan span = (now - utcnow);
                // The unary minus applies before the multiplication, so the value is in seconds
                // with its sign flipped, not in hours. For example, a server at UTC+2 gives a span
                // of about 7200.4 seconds, 7200.4 / 3600 rounds to 2, and the result is -2 * 3600
                // = -7200.
                double hours = -(int)Math.Round(span.TotalSeconds / 3600.0) * 3600;

                // A stored DefaultRestartIntervalOffset takes precedence over the offset computed
                // from the server clock.
                recorder.RestartIntervalOffset = (double)settings.GetValue("DefaultRestartIntervalOffset", null, typeof(double), hours);
            }
            #endregion

            // Saved here, so callers always get back a recorder that has been written to storage.
            recorder.Update();
            return recorder;
        }

        /// <summary>
        /// Resolved once per instance. The search needs the default message namespace and at least
        /// one of the fields OdometerAcc or Odometer; otherwise the type stays GpsDistance and
        /// trust stays false.
        /// </summary>
        public OdometerType OdometerType
        {
            get
            {
                if (!_bOdometerTypeChecked)
                {
                    // The flag is set before the lookup, so if the lookup throws, later calls
                    // return the default type and do not search again.
                    _bOdometerTypeChecked = true;
                    MessageNamespace msgNsp = MessageNamespace.GetDefaultNamespace();
                    if (msgNsp != null)
                    {
                        MessageFieldReader mfReader = MessageFieldReader.GetReader();
                        MessageField? odometerAccField = mfReader.FindMessageField("OdometerAcc", msgNsp);
                        MessageField? odometerField = mfReader.FindMessageField("Odometer", msgNsp);
                        if (odometerAccField != null || odometerField != null)
                        {
                            DeviceReader deviceReader = new DeviceReader();
                            bool found = false;
                            // Devices are tried in reader order, and the first device whose
                            // dictionary maps an odometer field decides both cached values.
                            foreach (DeviceBag deviceBag in deviceReader.GetByOwnerID(ID))
                            {
                                MessageFieldDictionary mfd = new MessageFieldDictionary();
                                mfd.LoadByID(deviceBag.MsgFieldDictionaryID);
                                foreach (MessageFieldDictionaryEntry mfde in mfd.FieldEntries)
                                {
                                    // For each entry the OdometerAcc match is tested first. Across
                                    // a dictionary, whichever matching entry comes first decides:
                                    // an OdometerAcc entry gives OdometerAcc, and an Odometer
                                    // entry gives DeltaOdometer.
                                    if (odometerAccField != null && mfde.OutMessageField.ID == odometerAccField.Value.ID)
                                    {
                                        this._odometerType = OdometerType.OdometerAcc;
                                        found = true;
                                        break;
                                    }
                                    else if (odometerField != null && mfde.OutMessageField.ID == odometerField.Value.ID)
                                    {
                                        this._odometerType = OdometerType.DeltaOdometer;
                                        found = true;
                                        break;
                                    }
                                }
                                if (found == true)
                                {
                                    // The device is loaded in full only for the matching device,
                                    // to read the fat-point trust flag from its definition. A
                                    // missing definition counts as false.
                                    Device dev = new Device();
                                    dev.LoadByID(deviceBag.ID);
                                    var ddef = dev.DeviceDefinition;
                                    this._bTrustOdometerInFatPoint = ddef != null ? ddef.TrustOdometerInFatPoint : false;
                                    break;
                                }
                            }
                        }
                    }
                }
                return _odometerType;
            }
        }

        public bool TrustOdometerInFatPoint
        {
            get
            {
                // Going through the OdometerType getter guarantees that the trust flag has been
                // resolved before it is returned.
                if (!_bOdometerTypeChecked)
                {
                    // Load the OdometerType. This also sets the _bTrustOdometerInFatPoint.
                    var odct = OdometerType;
                }
                return _bTrustOdometerInFatPoint;
            }
        }

        /// <summary>
        /// No result is cached; every read queries the owned devices again. It returns the first
        /// device mapper, in reader order, that has a non-empty trip definition, or null if none
        /// does.
        /// </summary>
        public DeviceDefinitionMapper DeviceMapperWithTripDefinition
        {
            get
            {
                foreach (DeviceBag deviceBag in new DeviceReader().GetByOwnerID(ID))
                {
                    // Only devices with a device definition are considered, but the mapper itself
                    // is loaded through the device's message field dictionary ID.
                    if (deviceBag.DeviceDefinitionID > 0)
                    {
                        DeviceDefinitionMapper mapper = new DeviceDefinitionMapper();
                        mapper.LoadByID(deviceBag.MsgFieldDictionaryID);
                        if (mapper.TripDefinition.IsNullOrEmpty == false)
                        {
                            return mapper;
                        }
                    }
                }
                return null;
            }
        }

        public override void Remove()
        {
            // The flag is set before base.Remove so that the Update that follows skips validation
            // of the position and velocity data.
            _bMarkedForRemoval = true;
            base.Remove();
        }

        public GateUserBag ToBag()
        {
            // The track point passed in is built from the current Position, Velocity and
            // UtcTimeStamp.
            return new GateUserBag(ID, Username, Name, Surname, Description, LastTransport, Email, DeviceActivity, TrackPoint, null);
        }

        /// <summary>
        /// Brings the user's Email device, Cell Phone device and associated locations in line with
        /// the options, matching each device by its fixed name and this owner. An empty address or
        /// number removes the existing device. A non-empty one updates it, creates it, or takes
        /// over an external user's device that has the same address.
        /// </summary>
        public void ConfigureEntities(UserConfiguration options)
        {
            if (this.IsNew)
            {
                // base.Update is called directly, so the Position and Velocity copying in this
                // class's Update is skipped for this first save. Every device below uses this.ID
                // as owner.
                base.Update();
            }
            // Configure Email device.
            var dev_email = new Device();
            // A missing device is not an error here: the object stays unloaded with ID 0, and the
            // branches below treat that as "no device yet".
            try
            {
                dev_email.LoadByNameAndOwner("Email", this);
            }
            catch (DeviceNotFoundException) { }
            // Removal only happens when the option is empty and a device exists. When both the
            // option and the device are absent, nothing happens.
            if (string.IsNullOrEmpty(options.EmailDeviceAddress) && dev_email.ID > 0)
            {
                // Address is empty, remove device.
                dev_email.Remove();
                dev_email.Update();
            }
            else if (!string.IsNullOrEmpty(options.EmailDeviceAddress))
            {
                // No device of our own yet: if the address belongs to a device owned by the
                // external user, that device is loaded and then reconfigured below as this user's
                // Email device.
                if (dev_email.ID == 0)
                {
                    // Check if ExternalDevice exist with given email.
                    try
                    {
                        var tmpdev = new Device();
                        tmpdev.LoadByEmail(options.EmailDeviceAddress);
                        User tmpuser = new User();
                        tmpuser.LoadByID(tmpdev.DeviceOwnerID);
                        if (tmpuser.Username == User.EXTERNALUSER_USERNAME)
                        {
                            // Switch Reference to existing ExternalDevice.
                            dev_email.LoadByID(tmpdev.ID);
                        }
                    }
                    catch (DeviceNotFoundException) { }
                }
                else if (dev_email.Email != options.EmailDeviceAddress)
                {
                    // Check if ExternalDevice exist with given email.
                    try
                    {
                        var tmpdev = new Device();
                        tmpdev.LoadByEmail(options.EmailDeviceAddress);
                        User tmpuser = new User();
                        tmpuser.LoadByID(tmpdev.DeviceOwnerID);
                        // The address changed: a device owned by the external user that already
                        // has the new address is removed. Our own device keeps its ID and takes
                        // over the address below.
                        if (tmpuser.Username == User.EXTERNALUSER_USERNAME)
                        {
                            // Remove ExternalDevice, user has chosen to adopt into new Device. For ease of use.
                            var deviceToRemove = new Device();
                            deviceToRemove.LoadByID(tmpdev.ID);
                            deviceToRemove.Remove();
                            deviceToRemove.Update();
                        }
                    }
                    catch (DeviceNotFoundException) { }
                }

                // These assignments run for new, adopted and existing devices alike, so name,
                // definition, owner, protocol and address are always rewritten before saving.
                var dd_email = new WelmeRel.Online.Directory.Email.EmailDeviceDefinition();
                dd_email.Load();
                dev_email.DeviceName = "Email";
                dev_email.DeviceDefinitionID = dd_email.ID;
                dev_email.DeviceOwnerID = this.ID;
                dev_email.ProtocolID = "Plain";
                dev_email.Email = options.EmailDeviceAddress;
                dev_email.Update();
            }

            // Runs in every case, so an empty option clears the user's own Email as well as
            // removing the device.
            Email = options.EmailDeviceAddress;

            // Configure cell phone device.
            var dev_cellPhone = new Device();
            try
            {
                dev_cellPhone.LoadByNameAndOwner("Cell Phone", this);
            }
            catch (DeviceNotFoundException) { }
            // Follows the same remove, adopt or update rules as the Email device, except that a
            // changed number does not remove an external device that already holds it.
            if (options.CellPhoneDeviceNumber.IsEmpty() && dev_cellPhone.ID > 0)
            {
                // Phone nbr is empty, remove device.
                dev_cellPhone.Remove();
                dev_cellPhone.Update();
            }
            else if (!options.CellPhoneDeviceNumber.IsEmpty())
            {
                if (dev_cellPhone.ID == 0)
                {
                    // Check if ExternalDevice exist with given MSISDN.
                    try
                    {
                        var tmpdev = new Device();
                        tmpdev.LoadByMSISDN(options.CellPhoneDeviceNumber);
                        User tmpuser = new User();
                        tmpuser.LoadByID(tmpdev.DeviceOwnerID);
                        if (tmpuser.Username == User.EXTERNALUSER_USERNAME)
                        {
                            // SwitchReference to existing ExternalDevice.
                            dev_cellPhone.LoadByID(tmpdev.ID);
                        }
                    }
                    catch (DeviceNotFoundException) { }
                }

                var dd_sms = new WelmeRel.Online.Directory.Sms.CellPhoneDeviceDefinition();

                dd_sms.Load();

                var mappers = new List<DeviceDefinitionMapperBag>();
                // A mapper is looked up only when the device has none yet and the options name an
                // application, so an existing mapper assignment is never replaced.
                if (dev_cellPhone.DeviceMessageMapperID == 0 && options.ApplicationID > 0)
                {
                    var mapperReader = new DeviceDefinitionMapperReader();
                    mappers.AddRange(mapperReader.GetByDeviceDefinitionAndApplication(dd_sms.ID, options.ApplicationID));
                }

                dev_cellPhone.DeviceName = "Cell Phone";
                dev_cellPhone.DeviceDefinitionID = dd_sms.ID;
                if (mappers.Count > 0)
                    dev_cellPhone.DeviceMessageMapperID = mappers[0].MessageFieldDictID;
                dev_cellPhone.DeviceOwnerID = this.ID;
                dev_cellPhone.ProtocolID = "Plain";
                dev_cellPhone.MSISDN = options.CellPhoneDeviceNumber;
                dev_cellPhone.Update();
            }


            // Save locations.
            var lw = new LocationWriter();
            // Existing associations are always cleared, so options with no locations, or with no
            // category name, leave the user with none.
            lw.ClearAssociatedLocations(this.ID);
            try
            {
                // Any error while saving is passed on to the caller and may leave locations
                // partly saved.
                if (new List<Location>(options.Locations).Count > 0
                    && !string.IsNullOrEmpty(options.LocationCategoryName))
                {
                    var lcw = new LocationCategoryWriter();
                    lcw.LoadByName(options.LocationCategoryName);
                    foreach (var loc in options.Locations)
                    {
                        // Every location is saved under the named category and then linked to this
                        // user.
                        var newLoc = lw.Save(loc, lcw.ID);
                        lw.AssociateToUser(newLoc, this.ID);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds an external user email device, used for messaging and email commands. If the email already is in use, the existing device handling will be replaced.
        /// </summary>
        public static Device AddExternalUserEmailDevice(string strEmail)
        {
            // The external user's account owns every device made here, whatever user later adopts
            // it through ConfigureEntities.
            var ext_user = new GateUser();
            ext_user.LoadByUsername(User.EXTERNALUSER_USERNAME);
            var dev_email = new Device();
            try
            {
                dev_email.LoadByEmail(strEmail);
            }
            catch (DeviceNotFoundException) { }

            // An existing device is reused only when the external user already owns it. If another
            // user owns it, a fresh device is built and saved instead, and the existing one is
            // left as it is.
            if (dev_email.ID > 0 && dev_email.DeviceOwnerID != ext_user.ID)
            {
                // Wrongful device owner on existing email device. Message mapper escalation security problem.
                dev_email = new Device();
            }

            var dd_email = new WelmeRel.Online.Directory.Email.EmailDeviceDefinition();
            dd_email.Load();
            // A new unique name is made on every call, even when an existing external device is
            // reused.
            dev_email.DeviceName = Device.CreateUniqueDevicename("ExternalDevice");
            dev_email.DeviceDefinitionID = dd_email.ID;
            dev_email.DeviceOwnerID = ext_user.ID;
            dev_email.ProtocolID = "Plain";
            dev_email.Email = strEmail;
            dev_email.Update();
            return dev_email;
        }
        /// <summary>
        /// Return an administrator gateuser with the lowest possible userid. The administrator must have no parents (no application parent).
        /// </summary>
        /// <returns>The administrator gateuser with lowest possible ID.</returns>
        public static GateUser GetDefaultSiteAdminAdministrator()
        {
            // Stays null when there is no site admin application, or when no user holds its
            // administrator role tag.
            GateUser admin = null;
            ApplicationReader appReader = new ApplicationReader();
            List<ApplicationBag> lstSiteAdminApps = new List<ApplicationBag>(appReader.GetByBOType("WelmeRel.SiteAdminApplication.SiteAdminApplication"));
            if (lstSiteAdminApps.Count > 0)
            {
                // Only the first application of that business object type returned by the reader
                // is searched.
                var siteAdminAppBag = lstSiteAdminApps[0];
                // Assume only one siteadmin application on server.
                // GetUser 
                GateUserReader userReader = new GateUserReader();
                Application siteAdminApp = new Application();
                siteAdminApp.LoadByID(siteAdminAppBag.ID);
                Privitix.Directory.Security.RoleTagWriter roleTagAdmin = siteAdminApp.GetRoleTag("_Administrator");
                List<GateUserBag> users = new List<GateUserBag>(userReader.GetUsersByApplicationRoleTag(siteAdminApp.ID, new int[] { roleTagAdmin.ID }, null));
                if (users.Count > 0)
                {
                    // Ascending Id sort, so users[0] has the lowest ID. The bag constructor then
                    // loads that user by ID and copies the bag's fields over it.
                    users.Sort((a, b) => a.Id.CompareTo(b.Id));
                    admin = new GateUser(users[0]);
                }
            }
            return admin;

        }
        #region ILinkable Members

        public string StringID
        {
            // The link identifier is the driver ID, so loading and displaying links goes through
            // DriverID.
            get { return DriverID; }
            set { DriverID = value; }
        }

        public void LoadByStringID(string strLinkID)
        {
            LoadByDriverID(strLinkID);
        }

        public string FriendlyName
        {
            get { return Username; }
        }

        public ILinkable NewInstance()
        {
            // The parameterless constructor gives a database-backed instance ready for
            // LoadByStringID.
            return new GateUser();
        }
        #endregion

        public override void Dispose()
        {
            // Only the life track recorder is disposed here; the cached recorder list is not
            // touched.
            if (_recorderLifeTrack != null)
                _recorderLifeTrack.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Immutable input to ConfigureEntities. The constructor validates a non-empty email and
        /// turns null inputs into empty values.
        /// </summary>
        public struct UserConfiguration
        {
            private MSISDN m_PhoneNumber;
            private string m_strEmailAddress;
            private IEnumerable<Location> m_locations;
            private string m_strLocationCategoryName;
            private int m_iApplicationID;

            /// <summary>
            /// Passes 0 as application ID, so ConfigureEntities does not look up a message mapper
            /// for a new Cell Phone device.
            /// </summary>
            public UserConfiguration(IEnumerable<Location> locations, MSISDN? phoneNumber, string strEmailAddress, string strLocationCategoryName)
                : this(locations, phoneNumber, strEmailAddress, strLocationCategoryName, 0)
            { }

            public UserConfiguration(IEnumerable<Location> locations, MSISDN? phoneNumber, string strEmailAddress, string strLocationCategoryName, int iApplicationID)
            {
                // Null or empty addresses are accepted and mean "remove the Email device"; any
                // other address must pass User.IsValidEmail, or construction fails.
                if (!String.IsNullOrEmpty(strEmailAddress) && !User.IsValidEmail(strEmailAddress))
                {
                    throw new ArgumentException(string.Format("Email address {0} is not valid", strEmailAddress));
                }

                // A missing number becomes MSISDN.Empty, which ConfigureEntities reads through
                // IsEmpty() as "remove the Cell Phone device".
                m_PhoneNumber = phoneNumber == null ? MSISDN.Empty : phoneNumber.Value;
                m_strEmailAddress = strEmailAddress;
                // A null sequence is replaced by an empty array, so ConfigureEntities can count
                // and enumerate it.
                m_locations = (locations == null ? new Location[] { } : locations);
                m_strLocationCategoryName = strLocationCategoryName;
                m_iApplicationID = iApplicationID;
            }

            public MSISDN CellPhoneDeviceNumber
            {
                get { return m_PhoneNumber; }
            }

            public string EmailDeviceAddress
            {
                get
                {
                    return m_strEmailAddress;
                }
            }

            public IEnumerable<Location> Locations
            {
                get { return m_locations; }
            }

            public string LocationCategoryName
            {
                get { return m_strLocationCategoryName; }
            }

            public int ApplicationID { get { return m_iApplicationID; } }
        }
    }
}
