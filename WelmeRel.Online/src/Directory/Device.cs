/*
 * Represents one tracked device as a business object whose fields live in a database row reached
 * through a DAO. Property setters write straight into that row, and most of them raise a modified
 * flag when the value really changes. Related objects such as the owner, protocol, protocol
 * version, definition, message mapper and track point are loaded lazily and cached, and every DAO
 * load clears those caches. Update saves dependent objects first, then the row, then clears the
 * owner's speed cache and raises an "Update" event. Static members keep two things shared by all
 * devices: a per-user speed-field cache guarded by a reader-writer lock, and a set of default
 * devices built on first use under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Threading;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea.Command;
using Privitix.ObjectEvent;
using Privitix.Text;
using Privitix.Threading;
using WelmeRel.CustomFields;
using WelmeRel.Online.Command;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using WelmeRel.Tracks;
using NLog;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// Besides the row data, the ICache members at the end of the class act only on the static
	/// speed caches, so calling them on any one instance clears state shared by every device.
	/// </summary>
	public class Device : BOItem, IPublisher, ICache
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public Device() : base()
		{
            // The DAO is attached before the Loaded handler is subscribed, so every later load
            // through any of the Load methods runs _DAO_Loaded and drops cached related objects.
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetDeviceDAO());
            _DAO.Loaded += new DAOBase.LoadedHandler(_DAO_Loaded);
		}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="protocol">The protocol used by the device.</param>
        public Device(Protocol protocol)
            : this()
        {
            // A protocol given here is cached, so the Protocol getter will not look it up from
            // ProtocolID, and Update copies its StringID into ProtocolID when the two differ.
            this._protocol = protocol;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="protocol">The protocol used by the device.</param>
        /// <param name="bUseDB">True if the device is backed by the database.</param>
        protected Device(Protocol protocol, Boolean bUseDB)
        {
            // With bUseDB false no DAO object is set here and no Loaded handler is attached.
            if (bUseDB)
            {
                this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetDeviceDAO());
                _DAO.Loaded += new DAOBase.LoadedHandler(_DAO_Loaded);
            }
            this._protocol = protocol;
        }

        private NLog.Logger _nlog = LogManager.GetCurrentClassLogger();

		// The DAO object that holds the database backend
        private WelmeRel.Online.Directory.DAO.DeviceDAOSQL _DAO
        {
			// The cast relies on the DAO being the one set in the constructors, which the factory
			// hands out as a DeviceDAOSQL.
			get { return (WelmeRel.Online.Directory.DAO.DeviceDAOSQL)DaoBaseObject; }
		}

        /// <summary>
        /// When true, Update returns at once: nothing is saved, no speed cache is cleared and no
        /// event is raised.
        /// </summary>
        private Boolean _bDoNotUpdateToDatabase = false;
		public Boolean DoNotUpdateDatabase 
		{
            get { return _bDoNotUpdateToDatabase; }
            set { _bDoNotUpdateToDatabase = value; }
		}
        /// <summary>
        /// Cached related objects; _DAO_Loaded sets all of them except _protocol back to null so
        /// the getters reload them for the new row.
        /// </summary>
        private TrackPoint _trackPoint;
        private GateUser _gateUser;
        private WelmeRel.Online.Net.Protocol _protocol;
        private WelmeRel.Online.Net.ProtocolVersion _protoVer;
        private MessageFieldDictionary _fieldDictionary;
        private DeviceDefinition _DeviceDefinition;

        /// <summary>
        /// Set only by Remove; Update reads it to take the delete path, which removes the command
        /// queue instead of checking the track point, owner and protocol.
        /// </summary>
        private Boolean _bIsMarkedForRemoval;
        /// <summary>
        /// Raised only by setters whose value really differs from the DAO value, and by Remove.
        /// Proximity, LastIP, LastPort, ProtocolID, ProtocolVersionID, OutgoingTransport and
        /// TrackPoint never raise it. Update signals "Update" only while it is true and then clears
        /// it.
        /// </summary>
        private Boolean _bIsModified = false;
        /// <summary>
        /// Created by Remove and sent with both the "Removing" and the "Update" events so listeners
        /// can pair them; after an ordinary edit it is still Guid.Empty when the "Update" event
        /// goes out.
        /// </summary>
        private System.Guid _guid = Guid.Empty;

        /// <summary>
        /// Runs after each DAO load, so a device reloaded with another row does not keep the owner,
        /// version, mapper, definition or track point of the previous row. _protocol is left as it
        /// was.
        /// </summary>
        private void _DAO_Loaded(DAOBase daoBase, string strTableName)
        {
            // Reset references from Device object
			this._trackPoint = null;
            this._gateUser = null;
			this._protoVer = null;
			this._fieldDictionary = null;
		    this._DeviceDefinition = null;
		}

		public virtual void LoadByIMEI(string strIMEI)
		{
			this._DAO.LoadByIMEI(strIMEI);
		}
        
        /// <summary>
        /// The keys are column names passed to LoadByDict, so this fills the object from a bag
        /// without a query; the MSISDN is stored as its string form.
        /// </summary>
        public void LoadByBag(DeviceBag dBag)
        {
            this.LoadByDict(new Dictionary<string, object>
            {
                {"device_id", dBag.ID},
                {"device_name", dBag.Name},
                {"owner_id", dBag.OwnerID},
                {"IMEI", dBag.IMEI},
                {"phone_number", dBag.MSISDN.ToString()},
                {"longitude", dBag.Longitude},
                {"latitude", dBag.Latitude},
                {"time_stamp", dBag.TimeStamp},
                {"protocol_id", dBag.ProtocolID},
                {"dev_def_id", dBag.DeviceDefinitionID},
                {"msg_field_dict_id", dBag.MsgFieldDictionaryID},
                {"email", dBag.Email},
                {"device_password", dBag.DevicePassword}
            });
        }

        public virtual void LoadByOwnerAndProtocol(int iOwnerID, string strProtocolID)
        {
            this._DAO.LoadByOwnerAndProtocol(iOwnerID, strProtocolID);
        }

        public virtual void LoadByEmail(string strEmail)
        {
            this._DAO.LoadByEmail(strEmail);
        }

        public virtual void LoadByPartialImeiAndProtocol(string strPartialIMEI, string strProtocolID)
        {
            this._DAO.LoadByPartialImeiAndProtocolID(strPartialIMEI, strProtocolID);
        }

        public virtual void LoadByIPAndProtocol(string strIP, string strProtocolID)
        {
            this._DAO.LoadByIPAndProtocol(strIP, strProtocolID);
        }

        public virtual void LoadByMSISDN(MSISDN msisdn)
        {
            this._DAO.LoadByMSISDN(msisdn);
        }

        /// <summary>
        /// The DAO load runs first because its Loaded event clears _gateUser; assigning the owner
        /// after it is what keeps the given object, so DeviceOwner and DeviceOwnerID use it without
        /// a second lookup.
        /// </summary>
        public virtual void LoadByNameAndOwner(string strName, GateUser guOwner)
        {
            this._DAO.LoadByNameAndOwnerID(strName, guOwner.ID);
            this._gateUser = guOwner;
        }

        public virtual String OutgoingTransport
        {
            get { return this._DAO.OutgoingTransport; }
            // A null value is stored as null; any other value is stored lowercased.
            set { this._DAO.OutgoingTransport = (value!= null)? value.ToLower() : null; /* Always lowercased */}
        }

        public virtual DateTime Created
        {
            get { return this._DAO.Created; }
        }
        public virtual int DeviceOwnerID
        {
            get
            {
                // 0 means no owner. A cached owner object wins over the stored ID, so an owner
                // assigned through DeviceOwner is reported here before Update has copied its ID
                // into the row.
                int iOwnerID = 0;

                if (this._gateUser != null)
                {
                    iOwnerID = this._gateUser.ID;
                }
                else if (this._DAO.DeviceOwnerID != null)
                {
                    iOwnerID = this._DAO.DeviceOwnerID;
                }
                return iOwnerID;
            }
            set
            {
                // Only the stored ID changes; while an owner object is cached the getter still
                // returns that object's ID, and Update overwrites this value with it.
                this._DAO.DeviceOwnerID = value;
            }
        }
        
        public virtual String DeviceName
        {
			get
			{
				return this._DAO.DeviceName;
			}
			set
			{
                // Same pattern in the setters below: the modified flag goes up only when the new
                // value differs, then the value is written whether or not it changed.
                if (this._DAO.DeviceName != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.DeviceName = value;
			}
		}

        public virtual GateUser DeviceOwner
        {
            get
            {
                // The owner is loaded from the database on first read when an owner ID exists;
                // with ID 0 the result stays null and each later read checks again.
                if (this._gateUser == null)
                {
                    if (this.DeviceOwnerID != 0)
                    {
                        this._gateUser = new GateUser();
                        this._gateUser.LoadByID(this._DAO.DeviceOwnerID);
                    }
                }
                return this._gateUser;
            }
            set
            {
                // Only the cached object changes here; Update saves the owner when it is new and
                // copies its ID into the row.
                this._gateUser = value;
            }
        }

        public virtual Boolean HidePosition
        {
            get
            {
                return this._DAO.HidePosition;
            }
            set
            {
                if (this._DAO.HidePosition != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.HidePosition = value;
            }
        }

        public virtual double Proximity
        {
            get
            {
                return this._DAO.Proximity;
            }
            set
            {
                this._DAO.Proximity = value;
            }
        }

        public virtual String IMEI
        {
            get
            {
                return this._DAO.IMEI;
            }
            set
            {
                if (this._DAO.IMEI != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.IMEI = value;
            }
        }

        public virtual String Email
        {
            get
            {
                return this._DAO.Email;
            }
            set
            {
                if (this._DAO.Email != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.Email = value;
            }
        }

        public virtual MSISDN MSISDN
        {
            get
            {
                return this._DAO.MSISDN;
            }
            set
            {
                // Compares through the stored MSISDN's Equals, so the stored value is assumed to
                // be non-null.
                if (!this._DAO.MSISDN.Equals(value))
                {
                    this._bIsModified = true;
                }
                this._DAO.MSISDN = value;
            }
        }

        public virtual int MobileNetworkID
        {
            get
            {
                return this._DAO.MobileNetworkID;
            }
            set
            {
                if (this._DAO.MobileNetworkID != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.MobileNetworkID = value;
            }
        }

        public virtual String LastIP
        {
            get
            {
                return this._DAO.LastIP;
            }
            set
            {
                this._DAO.LastIP = value;
            }
        }

        public virtual int LastPort
        {
            get
            {
                return this._DAO.LastPort;
            }
            set
            {
                this._DAO.LastPort = value;
            }
        }

        public virtual void AllowDuplicateStaticIpOnSave()
        {
            this._DAO.AllowDuplicateStaticIpOnSave();
        }

        public virtual String StaticIP
        {
            get
            {
                return this._DAO.StaticIP;
            }
            set
            {
                if (this._DAO.StaticIP != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.StaticIP = value;
            }
        }

        public virtual int StaticPort
        {
            get
            {
                return this._DAO.StaticPort;
            }
            set
            {
                if (this._DAO.StaticPort != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.StaticPort = value;
            }
        }

        public virtual TrackPoint TrackPoint
        {
            get
            {
                // Read from the DAO once and then cached until the next load or assignment.
                if (this._trackPoint == null)
                {
                    this._trackPoint = this._DAO.TrackPoint;
                }
                return this._trackPoint;
            }
            set
            {
                // Both the row and the cache take the new point, so the next read returns it
                // without going back to the DAO.
                this._DAO.TrackPoint = value;
                this._trackPoint = value;
            }
        }

        public virtual String ProtocolID
        {
            get
            {
                return this._DAO.ProtocolID;
            }
            set
            {
                this._DAO.ProtocolID = value;
            }
        }

        public virtual Protocol Protocol
        {
            get
            {
                if (this._protocol == null)
                {
                    // With no cached protocol, one is built from the stored ProtocolID; a null
                    // ProtocolID leaves the result null.
                    if (ProtocolID !=  null)
                    {
                        this._protocol =  (WelmeRel.Online.Net.Protocol) BOItem.CreateBoItem("protocol", null, ProtocolID);
                    }
                }
                return this._protocol;
            }
            set
            {
                this._protocol = value;
            }
        }

        public virtual int ProtocolVersionID
        {
            get
            {
                return this._DAO.ProtocolVersionID;
            }
            set
            {
                this._DAO.ProtocolVersionID = value;
            }
        }

        public virtual ProtocolVersion ProtocolVersion
        {
            get
            {
                if (this._protoVer == null)
                {
                    // A version ID of 0 means none, so the getter returns null without a query.
                    if (this.ProtocolVersionID != 0)
                    {
				        this._protoVer = new WelmeRel.Online.Net.ProtocolVersion();
				        this._protoVer.LoadByID(this._DAO.ProtocolVersionID);
                    }
		        }
		        return this._protoVer;
		    }
            set
            {
                this._protoVer = value;
            }
		}

        public int DeviceDefinitionID
        {
            get
            {
                return this._DAO.DeviceDefinitionID;
            }
            set
            {
                if (this._DAO.DeviceDefinitionID != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.DeviceDefinitionID = value;
            }
        }

        public virtual DeviceDefinition DeviceDefinition
        {
            get
            {
                // Built from the stored ID on first read; ID 0 means no definition and returns
                // null.
                if (this._DeviceDefinition == null && this.DeviceDefinitionID != 0)
                {
                    this._DeviceDefinition = (DeviceDefinition)CreateBoItem("device_def", "dev_def_id", this.DeviceDefinitionID);
                }
                return this._DeviceDefinition;
            }
            set
            {
                this._DeviceDefinition = value;
                // Assigning a definition also stores its ID, which raises the modified flag when
                // the ID changes.
                this.DeviceDefinitionID = value.ID;
            }
        }

        public virtual int DeviceMessageMapperID
        {
            get
            {
                return this._DAO.MessageFieldDictionaryID;
            }
            set
            {
                if (_DAO.MessageFieldDictionaryID != value)
                {
                    this._bIsModified = true;
                }
                this._DAO.MessageFieldDictionaryID = value;
                // Dropping the cached dictionary makes the next DeviceMessageMapper read load the
                // dictionary for the new ID.
                this._fieldDictionary = null;
            }
        }

        public virtual MessageFieldDictionary DeviceMessageMapper
        {
            get
            {
                if (this._fieldDictionary == null)
                {
                    // The dictionary object is created and cached whatever LoadByID finds, and the
                    // log line is written only when the loaded dictionary has a non-zero ID.
                    this._fieldDictionary = new MessageFieldDictionary();
                    _fieldDictionary.LoadByID(_DAO.MessageFieldDictionaryID);
                    if (_fieldDictionary.ID != 0)
                    {
                        _nlog.Info("DeviceMapper = {0} loaded for Device = {1}", _fieldDictionary, this);
                    }
                }
                return this._fieldDictionary;
            }
            set
            {
                // Goes through the ID setter so the cached dictionary is dropped and the modified
                // flag follows the ID change.
                this.DeviceMessageMapperID = value.ID;
            }
        }

		#region GPRS settings for device

        public virtual String APN
        {
            get
            {
                return _DAO.APN;
            }
            set
            {
                if (_DAO.APN != value)
                {
                    this._bIsModified = true;
                }
                _DAO.APN = value;
            }
        }
		
		public virtual String GPRSUsername
        {
            get
            {
                return _DAO.GPRSUsername;
            }
            set
            {
                if (_DAO.GPRSUsername != value)
                {
                    this._bIsModified = true;
                }
                _DAO.GPRSUsername = value;
            }
        }

		public virtual String GPRSPassword
        {
            get
            {
                return _DAO.GPRSPassword;
            }
            set
            {
                if (_DAO.GPRSPassword != value)
                {
                    this._bIsModified = true;
                }
                _DAO.GPRSPassword = value;
            }
        }

        public virtual int ProfileId
        {
            get
            {
                return _DAO.ProfileId;
            }
            set
            {
                if (_DAO.ProfileId!=value)
                {
                    this._bIsModified = true;
                }
                _DAO.ProfileId = value;
            }
        }
		
		#endregion

		#region Misc device status things

        public virtual String DevicePassword
        {
            get
            {
                return _DAO.DevicePassword;
            }
            set
            {
                if (_DAO.DevicePassword!= value)
                {
                    this._bIsModified = true;
                }
                _DAO.DevicePassword = value;
            }
        }

        #endregion

        public Boolean IsDeviceHistory(TrackPoint tp)
        {
            Boolean bRet = false;

            // True only when both points exist and tp is strictly older than the current point;
            // equal timestamps return false.
            if ( tp != null && this.TrackPoint != null && tp.UTC < this.TrackPoint.UTC )
            {
                bRet = true;
            }
            return bRet;
        }

		public override void Remove()
		{
            // The flag and a fresh GUID are set before the "Removing" signal, so the "Update"
            // event raised by the following Update carries the same GUID.
            this._bIsModified = true;
            this._guid = Guid.NewGuid();

            ObjectEventManager oem = new ObjectEventManager();
            oem.Signal(this, "Removing", this._guid);

			// The mark is read by Update, which then removes the device's command queue instead of
			// running the save checks.
			this._bIsMarkedForRemoval = true;
            base.Remove ();
 		}

		public override void Update()
		{
			// Check if property database updating is turned on.
            if (_bDoNotUpdateToDatabase)
            {
                return;
            }

            // Both flags are captured before base.Update runs, so they describe the object as it
            // was before this save.
            Boolean bIsNew = this.IsNew;
            Boolean bIsNewOrDeleted = this.IsNew || this._bIsMarkedForRemoval;

			// Check and remove mark.
            if (this._bIsMarkedForRemoval)
            {		
                    // Remove queue.
                    CmdQueue CmdQ = CmdQueue.GetQueue(this.ID);
                    // The command queue for this device ID is marked removed and saved before the
                    // device row itself is deleted by base.Update.
                    CmdQ.Remove();
                    CmdQ.Update();
            }
            else
            {
                if (this._trackPoint != null)
                {
                    if (this._trackPoint.Velocity != null)
                    {
                        if (this._trackPoint.Velocity.GroundSpeed < 0.0d)
                        {
                            // A negative ground speed stops the save before the owner or the row
                            // is written.
                            throw new ArgumentOutOfRangeException(String.Format("Device.TrackPoint.Velocity.GroundSpeed may not be a negative value {0}", this._trackPoint.Velocity.GroundSpeed));
                        }
                    }
                }
			
			    // The user object might need updating before saving the device object.
			    if (this._gateUser != null)
			    {
				    if (this._gateUser.IsNew)
				    {
					    // A new owner is saved first so it has an ID to store in the device row.
					    this._gateUser.Update();
				    }
				    // The owner's ID always replaces the stored ID when an owner object is cached.
				    this.DeviceOwnerID = this._gateUser.ID;
			    }
				
			    if ( this._protocol != null )
			    {
				    if ( this._protocol.StringID != this._DAO.ProtocolID )
				    {
					    // Keeps the stored protocol ID in step with a protocol object assigned
					    // through the constructor or the Protocol setter.
					    this.ProtocolID = this._protocol.StringID;
				    }
			    }
            }
			
            base.Update();

            if (bIsNewOrDeleted)
            {
                // Adding or deleting a device changes the set of devices m_tryGetSpeedField scans
                // for the owner, so that owner's cached speed entry is dropped.
                ClearSpeedMapperCacheForUser(this.DeviceOwnerID);
            }

            if (this._bIsModified)
            {
                ObjectEventManager oem = new ObjectEventManager();
                // The event carries the removal GUID, or Empty for edits, and whether the device
                // was new before this save.
                oem.Signal(this, "Update", new object[] { this._guid, bIsNew });

                this._bIsModified =  false;
                this._guid = Guid.Empty;
            }
		}
		
		/// <summary>
		/// Picks the first available of IMEI, Email and owner username, then falls back to the base
		/// text; the owner step may load the owner from the database.
		/// </summary>
		public override String ToString()
		{
		    String strRet = null;
		    if (!String.IsNullOrEmpty(this.IMEI))
		    {
                strRet = this.IMEI;
		    }
            else if (!String.IsNullOrEmpty(this.Email))
		    {
		        strRet = this.Email;
		    }
            else if (this.DeviceOwnerID != 0)
		    {
		        strRet = this.DeviceOwner.Username;
		    }
		    else
		    {
		        strRet = base.ToString();
		    }
		    return strRet;
		}

        /// <summary>
        /// Gets a message from the ITemplatable object by means of a string key (reversive calls).
        /// </summary>
        /// <param name="strKey">The string to use as a key.</param>
        /// <returns>A TemplateVariable-object that was found using the string key.</returns>
        public virtual TemplateVariable GetParameter(String strKey)
        {
            TemplateVariable vVariable = null;

            // The recorder is null when the device has no owner; only the filter and motion keys
            // use it.
            GateUser guOwner = this.DeviceOwner;
            TrackRecorder trackRecorder = (guOwner != null) ? guOwner.LifeTrackRecorder : null;

            // Keys match without regard to case or surrounding spaces; the default branch below
            // works on the untouched key, so there a leading space stops the port prefix from
            // matching.
            switch (strKey.Trim().ToLowerInvariant())
            {
                case "deviceimei":
                    vVariable = TemplateVariable.Create(strKey, this.IMEI);
                    break;

                case "smsproxyphonenumber":
                    NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                    // Looks up the proxy number matched to this device's MSISDN; an empty result
                    // leaves the variable null.
                    MSISDN smsProxyNumber = nsa.ProviderManager.GetMatchingMSISDNForIncommingSMS(this.MSISDN);
                    if (!smsProxyNumber.IsEmpty())
                    {
                        vVariable = TemplateVariable.Create(strKey, smsProxyNumber.Raw);
                    }
                    break;

                case "devicephonenumber":
                    vVariable = TemplateVariable.Create(strKey, this.MSISDN);
                    break;

                case "userphonenumber":
                    // The owner's phone number comes from the owner's device named "Cell Phone";
                    // if that device is missing the exception is swallowed and the result stays
                    // null.
                    Device dev = new Device();
                    try
                    {
                        if (this.DeviceOwner != null)
                        {
                            dev.LoadByNameAndOwner("Cell Phone", this.DeviceOwner);
                            if (!dev.MSISDN.IsEmpty())
                            {
                                vVariable = TemplateVariable.Create(strKey, dev.MSISDN);
                            }
                        }
                    }
                    catch (DeviceNotFoundException)
                    {
                        // Device not found.
                    }
                    break;

                case "protocolhostname":
                    SiteSettings ss = new SiteSettings();
                    ss.LoadByNamespace(Settings.WelmeRelServerNamespace);
                    // The host name is read from the server site settings each time this key is
                    // asked for.
                    vVariable = TemplateVariable.Create(strKey, ss.GetValue("ServerHostname", typeof(String)));
                    break;

                case "protocolipaddress":
                    // Resolves the host name through the key above, then takes the first address
                    // DNS returns; with no address a variable holding null is still returned.
                    TemplateVariable host = GetParameter("ProtocolHostname");
                    if (host != null)
                    {
                        String strHost = host.Value as String;

                        // Resolve host IP.
                        IPAddress[] addresses = Dns.GetHostAddresses(strHost);

                        IPAddress address = null;
                        if (addresses != null && addresses.Length > 0)
                        {
                            address = addresses[0];
                        }
                        vVariable = TemplateVariable.Create(strKey, address);
                    }
                    break;

                case "transport":
                    // Always the constant "tcp", whatever OutgoingTransport holds.
                    vVariable = TemplateVariable.Create(strKey, "tcp");
                    break;

                case "timefilter":
                    // The filter keys read the owner's life track recorder and cast each value to
                    // Int32.
                    vVariable = TemplateVariable.Create(strKey, (Int32)trackRecorder.TimeFilter);
                    break;

                case "smstimefilter":
                    vVariable = TemplateVariable.Create(strKey, (Int32)trackRecorder.SmsTimeFilter);
                    break;

                case "distancefilter":
                    vVariable = TemplateVariable.Create(strKey, (Int32)trackRecorder.DistanceFilter);
                    break;

                case "directionfilter":
                    vVariable = TemplateVariable.Create(strKey, (Int32)trackRecorder.DirectionFilter);
                    break;

                case "motion":
                    // The motion flag is sent as the text "1" or "0".
                    vVariable = TemplateVariable.Create(strKey, trackRecorder.Motion ? "1" : "0");
                    break;

                // GPRS Settings.
                case "gprsapn":
                    vVariable = TemplateVariable.Create(strKey, this.APN);
                    break;

                case "gprsusername":
                    vVariable = TemplateVariable.Create(strKey, this.GPRSUsername);
                    break;

                case "gprspassword":
                    vVariable = TemplateVariable.Create(strKey, this.GPRSPassword);
                    break;

                case "gprsdns1":
                    MobileNetworkReader manr1 = new MobileNetworkReader();
                    // If several rows come back the last one wins; with no rows the result stays
                    // null.
                    foreach (MobileNetworkBag manb1 in manr1.GetByID(this.MobileNetworkID))
                    {
                        vVariable = TemplateVariable.Create(strKey, manb1.DNS1);
                    }
                    break;

                case "gprsdns2":
                    MobileNetworkReader manr = new MobileNetworkReader();
                    foreach (MobileNetworkBag manb in manr.GetByID(this.MobileNetworkID))
                    {
                        vVariable = TemplateVariable.Create(strKey, manb.DNS2);
                    }
                    break;
                case "devicepassword":
                    vVariable = TemplateVariable.Create(strKey, this.DevicePassword);
                    break;
                default:
                    // Keys that start with protocolport carry the port selector after the prefix;
                    // for example "ProtocolPort2" passes "2" to GetListenerPort for this device's
                    // protocol.
                    if (strKey.IndexOf("protocolport", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        String strPortNumber = strKey.Substring("protocolport".Length);
                        NmeaServiceApplication nsaLocal = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                        Int32 iProtocolPort = nsaLocal.GetListenerPort(this.ProtocolID, strPortNumber);
                        vVariable = TemplateVariable.Create(strKey, iProtocolPort);
                        
                    }
                    else if (!_TryGetCustomField(strKey, out vVariable))
                    {
                        _TryGetMetaField(strKey, out vVariable);
                    }
                    break;
            }
            return vVariable;
        }

        /// <summary>
        /// Try to get a variable that is a custom field.
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <param name="tempVar"></param>
        /// <returns></returns>
        private Boolean _TryGetCustomField(String strFieldName, out TemplateVariable tempVar)
        {
            // The application ID comes from the current session, or stays 0 when there is none.
            Int32 appId = 0;

            Session session;
            if (Session.TryGetCurrentSession(out session))
                appId = session.ApplicationID;

            // Values are looked up in the "user" scope under the device owner's ID, so every
            // device of one owner sees the same custom field values.
            CustomFieldValueBag cvbDevice = new CustomFieldValueReader().GetCustomFieldValue(strFieldName, "user", this.DeviceOwnerID, appId);

            // A stored entry with a null value counts as not found, which lets the caller try meta
            // fields.
            if (cvbDevice != null && cvbDevice.Value != null)
            {
                tempVar = TemplateVariable.Create(strFieldName, cvbDevice.Value);
                return true;
            }
            else
            {
                tempVar = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the device has a definition whose meta field of this name has a
        /// non-null value.
        /// </summary>
        private Boolean _TryGetMetaField(String strFieldName, out TemplateVariable tempVar)
        {
            tempVar = null;

            if (this.DeviceDefinition != null)
            {
                DeviceDefinitionMetaField dfm = this.DeviceDefinition.GetMetaFieldByName(strFieldName);
                if (dfm != null && dfm.Value != null)
                {
                    tempVar = TemplateVariable.Create(strFieldName, dfm.Value);
                }
                else
                {
                    tempVar = null;
                }
            }
            return (tempVar != null);
        }

        public DeviceBag ToBag()
        {
            // Reading OneWireMapping and the other lazy properties here may run database queries.
            DeviceBag dBag = new DeviceBag(this.ID, this.Created, this.DeviceName, 
                this.HidePosition, this.Proximity, this.IMEI, this.MSISDN, this.Email, 
                this.APN, this.GPRSUsername, this.GPRSPassword, this.ProfileId, 
                this.LastIP, this.LastPort, this.StaticIP, this.StaticPort, 
                this.ProtocolID, this.ProtocolVersionID, this.DeviceMessageMapperID, 
                this.DeviceDefinitionID, this.MobileNetworkID, this.DeviceOwnerID, 
                this.DevicePassword, this.OneWireMapping);
            return dBag;
        }

        /// <summary>
        /// Cached merged mappings; ResolveOneWire sets it back to null after writing so the next
        /// read reloads them.
        /// </summary>
        private List<OneWireBag> _lstOneWireMappings = null;

        public virtual List<OneWireBag> OneWireMapping
        {
            get
            {
                if (this._lstOneWireMappings == null)
                {
                    // Stored mappings for this device and definition are read first.
                    OneWireReader r = new OneWireReader();
                    List<OneWireBag> lstOneWireMappings = new List<OneWireBag>(r.GetDeviceOneWireMappings(this.ID, this.DeviceDefinitionID));
                    if (this.DeviceDefinition != null)
                    {
                        // Each variable the definition supports but that has no stored mapping
                        // gets a placeholder with an empty OneWire ID, which ResolveOneWire treats
                        // as a free slot.
                        foreach (string variable in this.DeviceDefinition.SupportedOneWireVariables)
                        {
                            if (lstOneWireMappings.Find(delegate(OneWireBag p) { return (p.VariableName == variable); }) == null)
                            {
                                lstOneWireMappings.Add(new OneWireBag
                                {
                                    DeviceID = this.ID,
                                    DeviceDefinitionID = this.DeviceDefinitionID,
                                    VariableName = variable,
                                    OneWireID = string.Empty
                                });
                            }
                        }
                    }
                    this._lstOneWireMappings = lstOneWireMappings;
                }
                return this._lstOneWireMappings;
            }
            private set
            {
                this._lstOneWireMappings = value;
            }
        }

        /// <summary>
        /// Returns the variable mapped to the ID, or binds the ID to the first free slot. For
        /// example, with Temp1 mapped to "A" and Temp2 free, "B" is written to Temp2 and "Temp2" is
        /// returned; if nothing is free it returns an empty string.
        /// </summary>
        public virtual String ResolveOneWire(String strOneWireID)
        {
            // An empty ID is rejected because empty IDs mark free slots, and matching one would
            // claim a slot by accident.
            if (String.IsNullOrEmpty(strOneWireID))
                throw new ArgumentException("OneWire ID cannot be empty");

            String variable = String.Empty;

            OneWireBag owbOneWire = this.OneWireMapping.Find(delegate(OneWireBag p)
            {
                return (p.OneWireID == strOneWireID);
            });
            if (owbOneWire != null)
            {
                variable = owbOneWire.VariableName;
            }
            else
            {
                owbOneWire = this.OneWireMapping.Find(delegate(OneWireBag p)
                {
                    return (p.OneWireID == string.Empty);
                });
                if (owbOneWire != null)
                {
                    variable = owbOneWire.VariableName;
                    // The cached bag is changed in place before being written, so the same object
                    // is what the writer saves.
                    owbOneWire.OneWireID = strOneWireID;

                    // Write mapping to database.
                    OneWireWriter w = new OneWireWriter();
                    // The new mapping is saved at once, so the binding outlives this object.
                    w.AddOneWireMapping(owbOneWire);
                    w.Update();
                    
                    // Clear cache so that the new data will be read.
                    this.OneWireMapping = null;
                }
            }
            return variable;
        }

        /// <summary>
        /// Returns the base followed by a six-digit counter.
        /// </summary>
        public static String CreateUniqueDevicename(String strNameBase)
        {
            if (String.IsNullOrEmpty(strNameBase))
                throw new ArgumentException("strNameBase can not be null or empty");

            // Assert max size to be able to fit a six digit number after it.
            if (strNameBase.Length + 6 > 64)
            {
                // A 64-character name limit leaves 58 characters for the base when six digits
                // follow; a 60-character base is cut to 58.
                strNameBase = strNameBase.Substring(0, 58);
            }

            DeviceDAOSQL dao =  GateDAOFactory.GetDAOFactory().GetDeviceDAO();
            // REVERSE/SUBSTRING strips the last six characters, so rows whose name is the base
            // plus a six-character tail match, and the tail of the newest row by device_id is
            // selected.
            String sqlCommand =
                "SELECT SUBSTRING(device_name, " + (strNameBase.Length + 1) + ", 6) FROM device" +
                " WHERE REVERSE(SUBSTRING(REVERSE(device_name), 7, 64)) = '" + DAOBase.EscapeString(strNameBase) + "'" +
                " ORDER BY device_id DESC";
            // For example, a newest tail of "000041" for base "Tracker" parses to 41 and gives
            // "Tracker000042".
            String maxIDString = (String)dao.ExecuteScalar(sqlCommand);
            Int32 maxInt = 0;
            // With no match, or a tail that is not a number, the counter is 0 and the name ends in
            // "000000".
            if (maxIDString != null )
            {
                if( Int32.TryParse(maxIDString, out maxInt ) )
                {
                    maxInt++;
                }
            }

            return strNameBase + String.Format("{0:000000}", maxInt);
        }

        /// <summary>
        /// One lock guards both static speed dictionaries below.
        /// </summary>
        private static System.Threading.ReaderWriterLock _rwCacheLock = new ReaderWriterLock();

        // Caches for speed fields.
        private static readonly Dictionary<Int32, MessageFieldDictionaryEntry?> _SpeedMapperCache = new Dictionary<int, MessageFieldDictionaryEntry?>();
        /// <summary>
        /// _SpeedMapperCache maps a user ID to that user's speed entry, and this one maps a field
        /// dictionary ID to its speed entry. A stored null records that nothing was found, so the
        /// lookup is not repeated.
        /// </summary>
        private static readonly Dictionary<Int32, MessageFieldDictionaryEntry?> _speedMsgFieldCachePerMapper = new Dictionary<int, MessageFieldDictionaryEntry?>();
        /// <summary>
        /// The default-namespace "Speed" field, looked up on first use and kept for every later
        /// call.
        /// </summary>
        private static MessageField? _mfSpeed = null;


        /// <summary>
        /// Returns null when the speed field, the user's mapping or an enabled entry is missing, or
        /// when no valid velocity exists.
        /// </summary>
        public static GateMessageRecord CreateSpeedRecord(Int32 iUserID, TrackPoint tp, GateMessageRecord speedRecord)
        {
            // Get speed field.
            if (_mfSpeed == null) _mfSpeed = MessageFieldReader.GetReader().FindMessageField("Speed", MessageNamespace.GetDefaultNamespace());

            MessageField? field = _mfSpeed;

            MessageFieldDictionaryEntry? speedField = null;
            Boolean bGetSpeedFromTP = false;

            // The entry is fetched inside the condition, so a missing field skips the lookup and a
            // disabled entry yields no record.
            if (field != null && (speedField = m_tryGetSpeedField(iUserID, field)) != null && speedField.Value.Enabled)
            {
                // if user has a function configured for Speed field, we try to use it
                Object vSpeed = null;

                // we got function for Speed field
                // if this functor uses another source for Speed then we should not
                // recalculate it from Track point
                if (speedField != null && String.Compare(speedField.Value.InMessageField.Name, "Speed", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    // X* functor for Speed, that means that current message has calculated Speed value already!
                    if ((speedRecord != null) && (speedRecord.RecordData != null))
                    {
                        // When the entry takes its input from a field other than "Speed", the
                        // speed was already calculated, so a record passed in with data is
                        // returned unchanged.
                        return speedRecord; // for large messages we use speed from sub-messages only
                    }
                    else
                    {
                        // Without such a record the raw ground speed from the track point is used
                        // instead of running the entry's function.
                        bGetSpeedFromTP = true; // we have no Speed for large message and should use Track Point one
                    }
                }

                // An invalid or missing track point leaves vSpeed null, so no record is made.
                if (tp != null && tp.Valid && tp.Velocity != null)
                {
                    if ((speedField != null) && !bGetSpeedFromTP)
                    {
                        // if there is a function feed it by TP velocity
                        vSpeed = speedField.Value.Calculate(tp.Velocity.GroundSpeed);
                    }
                    else
                    {
                        vSpeed = tp.Velocity.GroundSpeed; // we got no function or no need to calc, feed raw value
                    }
                }

                if ( vSpeed != null )
                {
                    return GateMessageRecord.NewRecord(field.Value, vSpeed, true);
                }
            }

            return null;
        }
        /// <summary>
        /// creates a single message record with speed data
        /// </summary>
        /// <returns></returns>
        public static GateMessageRecord CreateSpeedRecord(int iUserID, TrackPoint tp)
        {
            // Calls the main overload with no existing speed record, so the entry is always fed
            // from the track point.
            return CreateSpeedRecord(iUserID, tp, null);
        }

        /// <summary>
        /// resets current speed mapper cache
        /// </summary>
        public static void ClearMapperCache()
        {
            // Clears both the per-user and the per-dictionary entries, so every user's devices are
            // scanned again on the next lookup.
            using(TimedReaderWriterLock.WriterLock(_rwCacheLock))
            {
                _SpeedMapperCache.Clear();
                _speedMsgFieldCachePerMapper.Clear();
            }
        }

        /// <summary>
        /// removes speed mapper cache for given user
        /// </summary>
        /// <param name="iUserID"></param>
        public static void ClearSpeedMapperCacheForUser(int iUserID)
        {
            using (TimedReaderWriterLock.WriterLock(_rwCacheLock))
            {
                // Only the per-user entry is dropped; per-dictionary entries are kept because they
                // depend only on the dictionary ID.
                _SpeedMapperCache.Remove(iUserID);
            }
        }


        /// <summary>
        /// check if user has sending of speed disabled or modified using mappers (message functions on Y/N basis)
        /// returns dictionary entry for field, null if speed is disabled in message mapper
        /// </summary>
        private static MessageFieldDictionaryEntry? m_tryGetSpeedField(int iUserID, MessageField? field)
        {

            // Returns the cached or newly found speed entry for the user, or null when none of the
            // user's devices has one.
            MessageFieldDictionaryEntry? fieldMapping = null;
            bool bHasDictionary;

            if (field != null)
            {
                // check if speed dictionary is already cached
                bHasDictionary = false;
                // A read lock is enough for the common case where the user is already cached; a
                // stored null still counts as cached.
                using (TimedReaderWriterLock.ReaderLock(_rwCacheLock))
                {
                    bHasDictionary = _SpeedMapperCache.TryGetValue(iUserID, out fieldMapping);
                }
                // we don't have cache entry for this user, create one
                if (!bHasDictionary)
                {
                    // The write lock is held for the whole scan, including its database reads, so
                    // only one thread fills the cache at a time.
                    using (TimedReaderWriterLock.WriterLock(_rwCacheLock))
                    {
                        // check again (another thread could have created it while were were waiting)
                        if (!_SpeedMapperCache.ContainsKey(iUserID))
                        {
                            // check each device in dictionary, to find speed field
                            if (iUserID > 0)
                            {
                                // Devices are scanned in reader order, and the first dictionary
                                // that maps the speed field wins.
                                foreach (DeviceBag dBag in new DeviceReader().GetByOwnerID(iUserID))
                                {
                                    if (dBag.MsgFieldDictionaryID > 0)
                                    { // dictionary exists
                                        // make use of field dictionary cache (should be useful for large number of users)
                                        if (!_speedMsgFieldCachePerMapper.TryGetValue(dBag.MsgFieldDictionaryID, out fieldMapping))
                                        { // we don't have this dictionary cached yet
                                            MessageFieldDictionary mapper = new MessageFieldDictionary();
                                            mapper.LoadByID(dBag.MsgFieldDictionaryID);

                                            // look if there is speed field
                                            var dict = mapper.FieldEntries.FindIf(e => (e.OutMessageField.ID == field.Value.ID));

                                            // A DictionaryId above 0 is taken to mean that a
                                            // matching entry was found.
                                            if (dict.DictionaryId > 0)
                                            {
                                                // speed field found
                                                fieldMapping = dict;

                                                // cache it
                                                _speedMsgFieldCachePerMapper[dBag.MsgFieldDictionaryID] = fieldMapping;

                                                // finish objesct seacrh in user devices
                                                break;
                                            }
                                            else
                                            {
                                                // speed field was not found, set it to null to cache the fact (caching is broken if value is null!)
                                                _speedMsgFieldCachePerMapper[dBag.MsgFieldDictionaryID] = null;

                                                // fieldMapping remains null, so skip this device and test the next one
                                            }
                                        }
                                        else if (fieldMapping != null)
                                        {
                                            // cached speed field found
                                            break;
                                        }
                                    }
                                }
                            }

                            // The result is stored even when null, so users with no speed mapping
                            // are not scanned again.
                            _SpeedMapperCache[iUserID] = fieldMapping;
                        }
                    }
                }
            }

            return fieldMapping;
        }

        #region Default device functionality
        /// <summary>
        /// Clears the four default devices under the same lock used to load them, so the next
        /// getter call loads them again.
        /// </summary>
        public static void ClearDefaultDeviceCache()
        {
            using (TimedLock tLock = TimedLock.Lock(_oDefaultDeviceLoadLock, "Device.ClearDefaultDeviceCache()"))
            {
                _CMD = null;
                _BACKGROUND = null;
                _DELETERDEVICE = null;
                _BATCHCMDDEVICE = null;
            }
        }

        /// <summary>
        /// Returnerar _CMDDEVICE:en
        /// </summary>
        /// <returns></returns>
        public static Device GetCommandDevice()
        {
            // Double-checked: the first test avoids the lock once the device is loaded, and the
            // second stops two threads from both loading it.
            if (_CMD == null)
            {
                using (TimedLock lo = TimedLock.Lock(_oDefaultDeviceLoadLock, "_CMDDEVICE.Load()"))
                {
                    if (_CMD == null)
                    {
                        GateUser gu = new GateUser();
                        gu.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
                        _CMD = new Device();
                        // The device is found by its fixed name under the command user; the
                        // background and deleter devices below use the same user.
                        _CMD.LoadByNameAndOwner("_CMDDEVICE", gu);
                    }
                }
            }
            return _CMD;
        }

        /// <summary>
        /// Returnerar _BACKGROUND:en
        /// </summary>
        /// <returns></returns>
        public static Device GetBackgroundDevice()
        {
            if (_BACKGROUND == null)
            {
                using (TimedLock lo = TimedLock.Lock(_oDefaultDeviceLoadLock, "_BACKGROUND.Load()"))
                {
                    if (_BACKGROUND == null)
                    {
                        GateUser gu = new GateUser();
                        gu.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
                        _BACKGROUND = new Device();
                        _BACKGROUND.LoadByNameAndOwner("_BACKGROUND", gu);
                    }
                }
            }
            return _BACKGROUND;
        }

        /// <summary>
        /// Returnerar _DELETERDEVICE
        /// </summary>
        /// <returns></returns>
        public static Device GetDeleterDevice()
        {
            if (_DELETERDEVICE == null)
            {
                using (TimedLock lo = TimedLock.Lock(_oDefaultDeviceLoadLock, "_DELETERDEVICE.Load()"))
                {
                    if (_DELETERDEVICE == null)
                    {
                        GateUser gu = new GateUser();
                        gu.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
                        _DELETERDEVICE = new Device();
                        _DELETERDEVICE.LoadByNameAndOwner("_DELETERDEVICE", gu);
                    }
                }
            }
            return _DELETERDEVICE;
        }

        /// <summary>
        /// Returnerar _BATCHCMDDEVICE:en
        /// </summary>
        /// <returns></returns>
        public static Device GetBatchDevice()
        {
            if (_BATCHCMDDEVICE == null)
            {
                using (TimedLock lo = TimedLock.Lock(_oDefaultDeviceLoadLock, "_BATCHCMDDEVICE.Load()"))
                {
                    if (_BATCHCMDDEVICE == null)
                    {
                        GateUser gu = new GateUser();
                        // The batch device is found under the batch command user instead.
                        gu.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);
                        _BATCHCMDDEVICE = new Device();
                        _BATCHCMDDEVICE.LoadByNameAndOwner("_BATCHCMDDEVICE", gu);
                    }
                }
            }
            return _BATCHCMDDEVICE;
        }

        private static Device _CMD;
        private static Device _BACKGROUND;
        private static Device _DELETERDEVICE;
        private static Device _BATCHCMDDEVICE;

        /// <summary>
        /// Shared by all four default-device getters and by ClearDefaultDeviceCache.
        /// </summary>
        private static object _oDefaultDeviceLoadLock = new object();
        #endregion

        #region ICache Members

        /// <summary>
        /// Clear the entire cached data.
        /// </summary>
        public void Clear()
        {
            // Clears the static speed caches shared by every device, not data of this instance.
            ClearMapperCache();
        }

        /// <summary>
        /// Remove a specific part of the cache or the entire cache
        /// depending on the key supplied.
        /// </summary>
        /// <param name="strKey"></param>
        public void Remove(string strKey)
        {
            int userId;
            // A numeric key clears that one user's speed entry, such as "42" for user 42; any
            // other key clears all speed caches.
            if ( int.TryParse(strKey, out userId) )
            {
                ClearSpeedMapperCacheForUser(userId);
            }
            else 
                ClearMapperCache();
        }

        #endregion
    }
}
