/*
 * Maps rows of the device table onto a data access object and guards the uniqueness of a device's
 * identifiers before it is saved. Each load method builds a SELECT statement, passes it to the
 * inherited Fill, and then throws if nothing matched; some load methods also throw if more than
 * one row matched. The typed properties read and write single columns through the inherited
 * Get/Set helpers. The IMEI, email, phone number and static IP setters also raise a private flag
 * when the value changes. Update reads these flags, looks up each changed identifier on a separate
 * Device, and throws if another device already holds it; otherwise it hands off to base.Update.
 * Calling AllowDuplicateStaticIpOnSave before Update turns off only the static IP check.
 */
using System;

using Privitix.DAO;
using NLog;

// Required interfaces
using Privitix.Geo;
using Privitix.Message;

namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Device data access object.
    /// </summary>
    public abstract class DeviceDAOSQL : DAOItem
    {
        /// <summary>
        /// Raised by the Email setter when the new value differs from the stored column; Update
        /// checks email uniqueness only while this is true.
        /// </summary>
        bool _bEmailDirty = false;
        /// <summary>
        /// Raised by the IMEI setter on a real change; gates the IMEI uniqueness check in Update.
        /// </summary>
        bool _bIMEImodified = false;
        /// <summary>
        /// Raised by the MSISDN setter when the new number's string form differs from the stored
        /// phone_number; gates the phone number check in Update.
        /// </summary>
        bool _bPhoneNumberDirty = false;
        /// <summary>
        /// Raised by the StaticIP setter on a real change; the static IP check in Update also needs
        /// _bAllowDuplicateStaticIP to be false.
        /// </summary>
        bool _bStaticIPDirty = false;
        /// <summary>
        /// Only AllowDuplicateStaticIpOnSave sets this, and nothing in this class resets it, so
        /// once set it skips the static IP check on every later Update of this object.
        /// </summary>
        bool _bAllowDuplicateStaticIP = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDAOSQL()
            : base("device", PoolingMode.SingleRow)
        {
        }

        /// <summary>
        /// Load dao item by ID.
        /// </summary>
        /// <param name="iID"></param>
        public override void LoadByID(int iID)
        {
            // The ID is an int, so it is appended as plain digits with no quoting or escaping;
            // Fill loads the result and IsBaseEmpty then tells whether any row came back.
            string strSQL = "SELECT * FROM device WHERE device_id = " + iID;
            Fill(strSQL);

            // Check if object could be loaded
            if (IsBaseEmpty)
                throw new DeviceNotFoundException("Device was not found for ID = " + iID);
        }

        #region Private static fields

        /// <summary>
        /// A single logger shared by all instances; only the MSISDN getter writes to it, when a
        /// stored number fails to parse.
        /// </summary>
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Access load methods
        /// <summary>
        /// Loads the device by IMEI.
        /// </summary>
        /// <param name="strIMEI"></param>
        public virtual void LoadByIMEI(string strIMEI)
        {
            // The IMEI is escaped and quoted. This lookup throws only when nothing matches; it has
            // no IsMultipleRows check, unlike the owner, partial IMEI and static IP lookups.
            string strSQL = "SELECT * FROM device WHERE IMEI = '" + EscapeString(strIMEI) + "'";
            Fill(strSQL);

            // Check if object could be loaded
            if (IsBaseEmpty)
                throw new DeviceNotFoundException("Device was not found for identifier = " + strIMEI);
        }

        /// <summary>
        /// Load data access object by an alternate column (other than the primary ID).
        /// </summary>
        /// <param name="iOwnerId">Device owner ID</param>
        public virtual void LoadByOwnerAndProtocol(int iOwnerID, string strProtocolID)
        {
            // Both conditions must hold. No match raises DeviceNotFoundException and several
            // matches raise InvalidOperationException, so returning normally means neither
            // IsBaseEmpty nor IsMultipleRows held.
            string strSQL = "SELECT * FROM device WHERE owner_id = " + iOwnerID + " AND protocol_id = '" + EscapeString(strProtocolID) + "'";
            Fill(strSQL);

            // Check if object could be loaded
            if (IsBaseEmpty)
                throw new DeviceNotFoundException(String.Format("Device was not found for OwnerID = {0} Protocol ID = {1}", iOwnerID, strProtocolID));
            else if (IsMultipleRows)
                throw new InvalidOperationException(String.Format("Multiple devices found for OwnerID {0} Protocol ID = {1}", iOwnerID, strProtocolID));
        }

        /// <summary>
        /// Loads the device by email
        /// </summary>
        /// <param name="strEmail"></param>
        public virtual void LoadByEmail(string strEmail)
        {
            // The verbatim literal @"'" is just the closing single quote around the escaped email.
            Fill("SELECT * FROM device WHERE email = '" + EscapeString(strEmail) + @"'");

            // Check if object could be loaded
            if (IsBaseEmpty)
                throw new DeviceNotFoundException("Device was not found for Email = " + strEmail);
        }

        /// <summary>
        /// Loads the device by partial IMEI and Protocol ID.
        /// </summary>
        /// <param name="strPartialImei"></param>
        /// <param name="strProtocolID"></param>
        public virtual void LoadByPartialImeiAndProtocolID(string strPartialImei, string strProtocolID)
        {
            // The partial value is wrapped in % wildcards, so it matches anywhere inside the imei
            // column; for example "4567" matches "123456789". It goes through EscapeLikeString
            // rather than EscapeString because it sits inside a LIKE pattern, while the protocol
            // ID uses plain EscapeString.
            string strSQL = "SELECT * FROM device WHERE imei LIKE '%" + EscapeLikeString(strPartialImei) + "%' AND protocol_id = '" + EscapeString(strProtocolID) + "'";
            Fill(strSQL);  

            // A substring match can easily hit several devices, so more than one row is treated as
            // an error rather than taking any one of them.
            if (IsBaseEmpty)
                throw new DeviceNotFoundException(String.Format("Device was not found for partial IMEI = {0} Protocol ID = {1}", strPartialImei, strProtocolID));
            else if (IsMultipleRows)
                throw new InvalidOperationException(String.Format("Multiple devices found for partial IMEI = {0} Protocol ID = {1}", strPartialImei, strProtocolID));
        }

        /// <summary>
        /// Loads the device by Static IP and Protocol ID.
        /// </summary>
        /// <param name="strIP"></param>
        /// <param name="strProtocolID"></param>
        public virtual void LoadByIPAndProtocol(string strIP, string strProtocolID)
        {
            // Update uses this lookup for its static IP uniqueness check, so the same IP under a
            // different protocol_id does not count as a duplicate.
            string strSQL = "SELECT * FROM device WHERE static_ip = '" + EscapeString(strIP) + "' AND protocol_id = '" + EscapeString(strProtocolID) + "'";
            Fill(strSQL);

            if (IsBaseEmpty)
                throw new DeviceNotFoundException(String.Format("Device was not found for Static IP = {0} Protocol ID = {1}", strIP, strProtocolID));
            else if (IsMultipleRows)
                throw new InvalidOperationException(String.Format("Multiple devices found for Static IP = {0} Protocol ID = {1}", strIP, strProtocolID));
        }

        public virtual void LoadByMSISDN(MSISDN msisdn)
        {
            // The number is compared in its ToString form, the same form the MSISDN setter writes,
            // so numbers stored through that property can be found again this way.
            string strSQL = "SELECT * FROM device WHERE phone_number = '" + EscapeString(msisdn.ToString()) + "'";
            Fill(strSQL);

            // Check if object could be loaded
            if (IsBaseEmpty)
                throw new DeviceNotFoundException("Device was not found for phone number = " + msisdn);
        }

        public virtual void LoadByNameAndOwnerID(string strName, int iOwnerID)
        {
            // The owner ID is an int and goes in unquoted; the not-found message does not include
            // the name or the owner.
            string strSQL = "SELECT * FROM device WHERE device_name = '" + EscapeString(strName) + "' AND owner_id = " + iOwnerID;
            Fill(strSQL);
            
            // Check if object could be loaded
            if (IsBaseEmpty)
                throw new DeviceNotFoundException("Device was not found.");
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Like most accessors below, this maps one column directly onto the inherited string
        /// getter and setter, with no change tracking.
        /// </summary>
        public virtual string OutgoingTransport
        {
            get { return GetString("outgoing_transport"); }
            set { SetString("outgoing_transport", value); }
        }

        /// <summary>
        /// Read-only; the value is read through GetUtcDateTime.
        /// </summary>
        public virtual DateTime Created { get { return GetUtcDateTime("created"); } }

        public virtual string DeviceName
        {
            get { return GetString("device_name"); }
            set { SetString("device_name", value); }
        }

        public virtual int DeviceOwnerID
        {
            get { return GetInteger("owner_id"); }
            set { SetInteger("owner_id", value); }
        }

        public virtual bool HidePosition
        {
            get { return GetBool("hide_position"); }
            set { SetBool("hide_position", value); }
        }

        public virtual double Proximity
        {
            get { return GetDouble("proximity"); }
            set { SetDouble("proximity", value); }
        }

        public virtual string IMEI
        {
            get { return GetString("IMEI"); }
            set
            {
                // The current column is compared with the new value before writing, so assigning
                // the same IMEI leaves the flag alone. The setter only ever sets the flag, so
                // changing the IMEI and changing it back still leaves it true.
                if (GetString("IMEI") != value)
                    _bIMEImodified = true;

                SetString("IMEI", value);
            }
        }

        public virtual string Email
        {
            get { return GetString("email"); }
            set
            {
                // Same pattern as IMEI: only a differing value raises _bEmailDirty, and nothing
                // here lowers it again.
                if (GetString("email") != value)
                    _bEmailDirty = true;

                SetString("email", value);
            }
        }

        public virtual MSISDN MSISDN
        {
            get
            {
                string number = GetString("phone_number");

                try
                {
                    // Parsing runs on every read; the stored text is not cached as an MSISDN.
                    return MSISDN.Parse(number);
                }
                catch (Exception ex)
                {
                    // A null column is shown as an empty string in the log message, and the device
                    // ID is added to find the bad row.
                    string strMessage = "Invalid phone number " + (number != null ? number : "") + " for device " + ID;
                    m_nlog.ErrorException(strMessage, ex);
                    // Returning Empty instead of rethrowing means a malformed stored number reads
                    // as "no number", and Update's phone check then skips it because IsEmpty
                    // holds.
                    return MSISDN.Empty;
                }
            }
            set
            {
                // Change detection compares the stored text with the new value's string form, the
                // same form LoadByMSISDN searches on.
                if (GetString("phone_number") != value.ToString())
                    _bPhoneNumberDirty = true;

                // An empty MSISDN is written as a null column rather than as its string form.
                SetString("phone_number", value.IsEmpty() ? null : value.ToString());
            }
        }

        public virtual int MobileNetworkID
        {
            get { return GetInteger("mobile_network_id"); }
            // This setter, like those for dev_def_id and msg_field_dict_id, goes through
            // SetIntegerNull, while other integer columns use SetInteger.
            set { SetIntegerNull("mobile_network_id", value); }
        }

        public virtual string LastIP
        {
            get { return GetString("last_ip"); }
            set { SetString("last_ip", value); }
        }

        public virtual int LastPort
        {
            get { return GetInteger("last_port"); }
            set { SetInteger("last_port", value); }
        }

        /// <summary>
        /// Gets the value of static IP
        /// </summary>
        public virtual string StaticIP
        {
            get { return GetString("static_ip"); }
            set
            {
                // Same change tracking as IMEI; an empty or null static IP still raises the flag,
                // but Update skips the check for it.
                if (GetString("static_ip") != value)
                    _bStaticIPDirty = true;

                SetString("static_ip", value);
            }
        }

        /// <summary>
        /// When setting a static IP/port for a device, WelmeRel Online checks to see if the static IP/port is already in use by another device. 
        /// If it is in use, a DeviceAlreadyExistsException is thrown. To update the static IP/port of a device, this method must be called first.
        /// </summary>
        public virtual void AllowDuplicateStaticIpOnSave()
        {
            // Only the static IP check is turned off; the IMEI, phone and email checks in Update
            // still run.
            _bAllowDuplicateStaticIP = true;
        }

        public virtual int StaticPort
        {
            get { return GetInteger("static_port"); }
            set { SetInteger("static_port", value); }
        }

        public virtual TrackPoint TrackPoint
        {
            // Unlike the column accessors, this one goes through the inherited GetTrackPoint and
            // SetTrackPoint helpers rather than a single named column.
            get { return GetTrackPoint(); }
            set { SetTrackPoint(value); }
        }
        public virtual string ProtocolID
        {
            get { return GetString("protocol_id"); }
            set { SetString("protocol_id", value); }
        }
        public virtual int ProtocolVersionID
        {
            get { return GetInteger("protocol_version_id"); }
            set { SetInteger("protocol_version_id", value); }
        }

        public virtual int DeviceDefinitionID
        {
            get { return GetInteger("dev_def_id"); }
            set { SetIntegerNull("dev_def_id", value); }
        }

        public virtual int MessageFieldDictionaryID
        {
            get { return GetInteger("msg_field_dict_id"); }
            set { SetIntegerNull("msg_field_dict_id", value); }
        }

        public virtual string APN
        {
            get { return GetString("apn"); }
            set { SetString("apn", value); }
        }

        public virtual string GPRSUsername
        {
            get { return GetString("gprs_username"); }
            set { SetString("gprs_username", value); }
        }

        public virtual string GPRSPassword
        {
            get { return GetString("gprs_password"); }
            set { SetString("gprs_password", value); }
        }

        public virtual int ProfileId
        {
            get { return GetInteger("device_settings_profile_id"); }
            set { SetInteger("device_settings_profile_id", value); }
        }

        public virtual string DevicePassword
        {
            get { return GetString("device_password"); }
            set { SetString("device_password", value); }
        }

        #endregion
        #region Update method
        /// <summary>
        /// Called when this DAO is about to be committed to the database.
        /// </summary>
        /// <remarks>
        /// Checks that the static IP, IMEI, phone number and email don't already belong to another device.
        /// </remarks>
        public override void Update()
        {
            //No point to check this if it is being deleted
            if (!IsBaseDataRowDeleted)
            {
                // Check if the static IP is unique
                if (_bAllowDuplicateStaticIP == false && _bStaticIPDirty == true && !string.IsNullOrEmpty(StaticIP))
                {

                    // A separate Device does the lookup, so loading the other match does not
                    // overwrite the row held by this object.
                    Device device = new Device();

                    bool deviceFound = false;
                    try
                    {
                        // DeviceNotFoundException is caught below and means the IP is free. The
                        // InvalidOperationException for several matching rows is not caught, so it
                        // escapes from Update.
                        device.LoadByIPAndProtocol(StaticIP, ProtocolID);
                        deviceFound = true;
                    }
                    catch (DeviceNotFoundException) { }

                    // Comparing IDs lets a device keep its own value. For example, if device 42
                    // sets an IP that the lookup finds on device 42, saving goes ahead; if it
                    // finds it on device 17, saving throws.
                    if (deviceFound && device.ID != ID)
                    {
                        throw new DeviceAlreadyExistsException(String.Format("IP address {0} already belongs to username {1}.", StaticIP, device.DeviceOwner));
                    }
                }

                // Check that new IMEI doesn't already exist

                if (_bIMEImodified && IMEI != null)
                {
                    // The IMEI check runs only when the flag is set and the IMEI is not null; an
                    // empty string is still looked up.
                    Device device = new Device();

                    bool deviceFound = false;
                    try
                    {
                        device.LoadByIMEI(IMEI);
                        deviceFound = true;
                    }
                    catch (DeviceNotFoundException) { }


                    if (deviceFound && device.ID != ID)
                    {
                        throw new DeviceAlreadyExistsException(String.Format("IMEI {0} already belongs to username {1}.", IMEI, device.DeviceOwner), DeviceAlreadyExistsException.PredefinedLangKeys.EX_DEVICEALREADYEXISTEXCEPTION_IMEIPRESENTINDB);
                    }

                }

                //Check if phonenumber is already in use
                if (_bPhoneNumberDirty && !MSISDN.IsEmpty() )
                {
                    Device device = new Device();

                    bool deviceFound = false;
                    try
                    {
                        // MSISDN here is the parsed getter value, so a malformed stored number has
                        // already turned into Empty and the condition above has skipped this
                        // block.
                        device.LoadByMSISDN(MSISDN);
                        deviceFound = true;
                    }
                    catch (DeviceNotFoundException) { }


                    if (deviceFound && device.ID != ID)
                    {
                        throw new DevicePhoneNumberAlreadyExistsException(String.Format("Phone number {0} already belongs to username {1}.", MSISDN, device.DeviceOwner), DevicePhoneNumberAlreadyExistsException.PredefinedLangKeys.EX_DEVICEPHONENUMBERALREADYEXISTEXCEPTION_PHONENUMBERPRESENTINDB);
                    }

                }


                //Check if Email is already in use
                if (_bEmailDirty && !string.IsNullOrEmpty(Email))
                {
                    Device device = new Device();

                    bool deviceFound = false;
                    try
                    {
                        // The email check skips both null and empty values, so clearing a device's
                        // email never conflicts with other devices.
                        device.LoadByEmail(Email);
                        deviceFound = true;
                    }
                    catch (DeviceNotFoundException) { }


                    if (deviceFound && device.ID != ID)
                    {
                        // Each identifier has its own exception type and language key, so callers
                        // can tell which field clashed.
                        throw new DeviceEmailAlreadyExistsException(String.Format("Email {0} already belongs to username {1}.", Email, device.DeviceOwner), DeviceEmailAlreadyExistsException.PredefinedLangKeys.EX_DEVICEEMAILALREADYEXISTEXCEPTION_EMAILPRESENTINDB);
                    }

                }

            }

            // This runs for deleted rows too, but only after every check has passed; any exception
            // above stops Update before this call.
            base.Update();
        }


        #endregion
    }
    /// <summary>
    /// Device definition data access object.
    /// </summary>
    public class DeviceDefinitionDAOMSSQL : DeviceDefinitionDAOSQL
    {

    }
    /// <summary>
    /// Device definition data access object.
    /// </summary>
    public class DeviceDefinitionDAOMySQL : DeviceDefinitionDAOSQL
    {

    }
}
