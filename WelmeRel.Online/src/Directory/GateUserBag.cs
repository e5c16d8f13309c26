/*
 * Holds one user's identity, contact details, last trackpoint, admin right, attributes, devices
 * and extra lookup maps as a value type. It is serialized as "user" through the Serialize
 * attributes, and it can also write itself as XML through IXmlSerializable. Every constructor
 * chains down to the longest one, which copies the attribute and device lists but keeps the other
 * reference arguments as given. All setters are private, so from outside the struct state is only
 * replaced through the internal SetAttributes and SetAccumulatorData. GetStatus turns the ages of
 * the trackpoint time and the device activity time into a network status by comparing them with an
 * idle timeout in seconds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using Privitix.Serialization;
using Privitix.Geo;
using Privitix.Directory;
using Privitix.Directory.DAO;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// A struct containing status and position information about one user
	/// </summary>
    [Serialize("user")]
    public struct GateUserBag : System.Xml.Serialization.IXmlSerializable
	{
		#region Member variables
		private int m_iID;
		private String m_strUsername;

		private String m_strName;
		private String m_strSurname;
		private String m_strDescription;
		private String m_strLastTransport;
        private String m_strEmail;
        private String m_strPhoneNumber;

		private DateTime m_dtDeviceActivity;

		private TrackPoint m_tp;
        private AdminRight m_adminRight;
        /// <summary>
        /// A constructor always sets this to a new list, empty when the argument is null, but
        /// SetAttributes can later store any reference here, including null.
        /// </summary>
        private List<AttributeBase> m_listAttributes;
        /// <summary>
        /// A constructor always sets this to a new list, empty when the argument is null, so
        /// Devices is non-null for any bag built through a constructor.
        /// </summary>
        private List<DeviceBag> m_listDevices;

        private String m_strDriverID;

        private Int32                   m_iUserTemplateID;
        /// <summary>
        /// Stored exactly as passed, so it may be null; the shorter constructors pass null.
        /// </summary>
        private Dictionary<string, string> m_dctMatches;
        private GateUserIconBag         m_iconBag;
        private Dictionary<string, string> m_customFieldsValue;
        /// <summary>
        /// When no speed is passed in, the constructors take it from the trackpoint's ground speed,
        /// or use 0.
        /// </summary>
        private Double                  m_dCalculatedSpeed;
        private Dictionary<int, Double> m_dctAccumulatorData;
        /// <summary>
        /// The constructors that take no original application id store -1 here.
        /// </summary>
        private int                     m_iOriginalApplicationID;
		#endregion
		
		#region Constructors and public methods
		/// <summary>
		/// Shorter constructors all chain to the longest one, filling the missing arguments with
		/// AdminRight.Member, null, 0, a speed taken from the trackpoint and -1 as the original
		/// application id.
		/// </summary>
		public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, List<AttributeBase> listAttributes)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, AdminRight.Member, listAttributes, null, 0, null, null, null)
        {

		}

		/// <summary>
		/// Same as the first overload but with an explicit admin right; the driver id, matches,
		/// devices, phone number, icon and custom fields are null, and the template id is 0.
		/// </summary>
		public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, null, 0, null, null, null)
		{

		}

		/// <summary>
		/// Sets the admin right to AdminRight.Member and keeps the given driver id, so IsDriver is
		/// true when that id is not empty.
		/// </summary>
		public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, List<AttributeBase> listAttributes, string strDriverID)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, AdminRight.Member, listAttributes, strDriverID, 0, null, null, null)
		{

		}

		/// <summary>
		/// Takes both an explicit admin right and a driver id; the template id becomes 0 and the
		/// remaining reference arguments become null.
		/// </summary>
		public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, strDriverID, 0, null, null, null)
		{

        }

        /// <summary>
        /// Adds the template id and matches; the devices and phone number are passed as null, and a
        /// null device list later becomes an empty list.
        /// </summary>
        public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID, int iUserTemplateID, Dictionary<string, string> dctMatches)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, strDriverID, iUserTemplateID, dctMatches, null, null)
        {
        }

        /// <summary>
        /// The icon and custom field values are passed on as null.
        /// </summary>
        public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID, int iUserTemplateID, Dictionary<string, string> dctMatches, List<DeviceBag> listDevices, String strPhoneNumber)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, strDriverID, iUserTemplateID, dctMatches, listDevices, strPhoneNumber, null, null)
        {
        }

        /// <summary>
        /// Derives the calculated speed from the trackpoint. For example, a Velocity.GroundSpeed of
        /// 12.5 gives 12.5, while a null tp or a null Velocity gives 0 instead of throwing.
        /// </summary>
        public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID, int iUserTemplateID, Dictionary<string, string> dctMatches, List<DeviceBag> listDevices, String strPhoneNumber, GateUserIconBag iconBag, Dictionary<string, string> dctCustomFieldsValue)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, strDriverID, iUserTemplateID, dctMatches, listDevices, strPhoneNumber, iconBag, dctCustomFieldsValue, tp != null && tp.Velocity != null ? tp.Velocity.GroundSpeed : 0)
        {
        }

        /// <summary>
        /// The accumulator data is passed on as null.
        /// </summary>
        public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID, int iUserTemplateID, Dictionary<string, string> dctMatches, List<DeviceBag> listDevices, String strPhoneNumber, GateUserIconBag iconBag, Dictionary<string, string> dctCustomFieldsValue, Double dCalculatedSpeed)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, strDriverID, iUserTemplateID, dctMatches, listDevices, strPhoneNumber, iconBag, dctCustomFieldsValue, dCalculatedSpeed, null)
        {
        }

        /// <summary>
        /// Uses -1 for the original application id, which is the value OriginalApplicationID
        /// reports when none was given.
        /// </summary>
        public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID, int iUserTemplateID, Dictionary<string, string> dctMatches, List<DeviceBag> listDevices, String strPhoneNumber, GateUserIconBag iconBag, Dictionary<string, string> dctCustomFieldsValue, Double dCalculatedSpeed, Dictionary<int, Double> dctAccumulatorData)
            : this(iID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtDeviceActivity, tp, adminRight, listAttributes, strDriverID, iUserTemplateID, dctMatches, listDevices, strPhoneNumber, iconBag, dctCustomFieldsValue, dCalculatedSpeed, dctAccumulatorData, -1)
        {
        }

        /// <summary>
        /// Every other constructor ends here; it is the only place where all the fields are
        /// assigned together.
        /// </summary>
        public GateUserBag(int iID, String strUsername, String strName, String strSurname, String strDescription, String strLastTransport, String strEmail, DateTime dtDeviceActivity, TrackPoint tp, AdminRight adminRight, List<AttributeBase> listAttributes, string strDriverID, int iUserTemplateID, Dictionary<string, string> dctMatches, List<DeviceBag> listDevices, String strPhoneNumber, GateUserIconBag iconBag, Dictionary<string, string> dctCustomFieldsValue, Double dCalculatedSpeed, Dictionary<int, Double> dctAccumulatorData, int iOriginalApplicationID)
        {
			m_iID = iID;
			m_strUsername = strUsername;

			m_strName = strName;
			m_strSurname = strSurname;
			m_strDescription = strDescription;
			m_strLastTransport = strLastTransport;
            m_strEmail = strEmail;
            m_strPhoneNumber = strPhoneNumber;

			m_dtDeviceActivity = dtDeviceActivity;

			m_tp = tp;
            m_adminRight = adminRight;
            // Makes a new list so that later Add or Remove calls on the caller's list do not
            // change this bag; the AttributeBase elements themselves are still shared.
            m_listAttributes = listAttributes == null ? new List<AttributeBase>() : new List<AttributeBase>(listAttributes);
            m_listDevices  = listDevices == null ? new List<DeviceBag>() : new List<DeviceBag>(listDevices);
            m_strDriverID = strDriverID;
            m_iUserTemplateID = iUserTemplateID;
            // Unlike the two lists, the dictionaries and the icon are kept by reference, so
            // changes the caller makes to them afterwards show through Matches,
            // dctCustomFieldsValue, dctAccumulatorData and Icon.
            m_dctMatches = dctMatches;
            m_iconBag = iconBag;
            m_customFieldsValue = dctCustomFieldsValue;
            m_dCalculatedSpeed = dCalculatedSpeed;
            m_dctAccumulatorData = dctAccumulatorData;
            m_iOriginalApplicationID = iOriginalApplicationID;
        }
		#endregion

		#region Public Properties
		/// <summary>
		/// The id of the user this data item represents
		/// </summary>
        [Serialize("id")]
        public int Id
		{
			get { return m_iID;}
			private set {m_iID = value;}
		}
		/// <summary>
		/// The username of the user this data item represents
		/// </summary>
        [Serialize]
        public String Username
		{
			get { return m_strUsername;}
			private set {m_strUsername = value;}
		}
		/// <summary>
		/// The name of the user this data item represents
		/// </summary>
        [Serialize]
        public String Name
		{
			get { return m_strName;}
			private set {m_strName = value;}
		}
		/// <summary>
		/// The surname of the user this data item represents
		/// </summary>
        [Serialize]
        public String Surname
		{
			get { return m_strSurname;}
			private set {m_strSurname = value;}
		}
		/// <summary>
		/// The description of the user this data item represents
		/// </summary>
        [Serialize]
        public String Description
		{
			get { return m_strDescription;}
			private set {m_strDescription = value;}
		}
		/// <summary>
		/// The name of the protocol used by the last connection
		/// </summary>
        [Serialize("lastTransportProtocol")]
        public String LastTransport
		{
			get { return m_strLastTransport;}
			private set {m_strLastTransport = value;}
		}
        /// <summary>
        /// The email of the user this data item represents
        /// </summary>
        [Serialize("email")]
        public String Email
        {
            get { return m_strEmail; }
            private set { m_strEmail = value; }
        }
        /// <summary>
        /// The phone number of the user this data item represents
        /// </summary>
        [Serialize("phoneNumber")]
        public String PhoneNumber
        {
            get { return m_strPhoneNumber; }
            private set { m_strPhoneNumber = value; }
        }
		/// <summary>
		/// The last time the device of the user was active
		/// </summary>
        [Serialize]
		public DateTime DeviceActivity
		{
			get { return m_dtDeviceActivity;}
			private set {m_dtDeviceActivity = value;}
		}
		/// <summary>
		/// The trackpoint for the user
		/// </summary>
        [Serialize]
        public TrackPoint TrackPoint 
		{
			get { return m_tp;}
			private set {m_tp = value;}
		}

		/// <summary>
		/// The calculated speed of the user
		/// </summary>
        [Serialize]
        public Double CalculatedSpeed
        {
			get { return m_dCalculatedSpeed;}
			private set {m_dCalculatedSpeed = value;}
        }

        /// <summary>
        /// The attributes of the user
        /// </summary>
        [Serialize]
        public List<AttributeBase> Attributes 
        {
            // Returns the stored list itself, not a copy, so callers that add to it change this
            // bag's attributes.
            get { return m_listAttributes; }
            private set { m_listAttributes = value; }
        }

        /// <summary>
        /// Replaces the list reference without copying it, unlike the constructor. Because this is
        /// a struct, calling it on a copy, such as a value read out of a List&lt;GateUserBag&gt;,
        /// changes only that copy.
        /// </summary>
        internal void SetAttributes(List<AttributeBase> attributes)
        {
            m_listAttributes = attributes;
        }
        /// <summary>
        /// The devices of the user
        /// </summary>
        [Serialize]
        public List<DeviceBag> Devices 
        {
            get { return m_listDevices; }
            private set { m_listDevices = value; }
        }

        /// <summary>
        /// Has no setter and no Serialize attribute, so only the constructor sets it; WriteXml
        /// still writes it.
        /// </summary>
        public AdminRight AdminRight
        {
            get { return m_adminRight; }
        }


        [Serialize]
        public String DriverID
        {
            get { return m_strDriverID; }
            private set { m_strDriverID = value; }
        }

        /// <summary>
        /// True only when DriverID has at least one character; a null or "" id gives false.
        /// </summary>
        public bool IsDriver
        {
            get { return !String.IsNullOrEmpty(DriverID); }
        }

        [Serialize]
        public int UserTemplateID
        {
            get {return m_iUserTemplateID;}
            private set{m_iUserTemplateID = value;}
        }

        [Serialize]
        public Dictionary<string, string> Matches
        {
            // Getter only, so the map can be set only through a constructor and may be null.
            get { return m_dctMatches; }
        }


        [Serialize]
        public GateUserIconBag Icon
        {
            get { return m_iconBag; }
            // The icon can be given only through a constructor; assigning through this setter
            // leaves m_iconBag unchanged.
            private set { /* Not allowed to set*/ }
        }

        [Serialize]
        public Dictionary<string, string> dctCustomFieldsValue
        {
            get { return m_customFieldsValue; }
            private set { m_customFieldsValue = value; }
        }

        [Serialize]
        public Dictionary<int, Double> dctAccumulatorData
        {
            get { return m_dctAccumulatorData; }
            private set { m_dctAccumulatorData = value; }
        }

        /// <summary>
        /// Stores the given dictionary by reference; as with SetAttributes, calling it on a struct
        /// copy does not update the original bag.
        /// </summary>
        internal void SetAccumulatorData(Dictionary<int, Double> diAccData)
        {
            m_dctAccumulatorData = diAccData;
        }

        /// <summary>
        /// Has no Serialize attribute; it is -1 unless the longest constructor was given another
        /// value.
        /// </summary>
        public int OriginalApplicationID
        {
            get { return m_iOriginalApplicationID; }
            private set { m_iOriginalApplicationID = value; }
        }

        /// <summary>
		/// Returns the name of the user
		/// </summary>
		/// <returns>the name</returns>
		public override String ToString()
		{
			// Returns null when the bag has no name.
			return Name;
		}
		/// <summary>
		/// Two bags are equal when their hash codes match, and those depend only on Id, Name and
		/// Username, so the trackpoint, devices and all other fields play no part in equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool bEqual = false;
			if(obj is GateUserBag)
			{
				bEqual = ((GateUserBag)obj).GetHashCode().Equals(this.GetHashCode());
			}
			return bEqual;
		}

		public override int GetHashCode()
		{
			// XORs the id's hash with the name and username hashes, where null counts as 0. For
			// example, Id 5 with a null Name and a null Username gives 5, because an int's hash is
			// its own value.
			return this.Id.GetHashCode() ^ (this.Name == null ? 0 : this.Name.GetHashCode()) ^ (this.Username == null ? 0 : this.Username.GetHashCode());
		}
		#endregion



        /// <summary>
        /// Works out the age of each timestamp relative to UtcNow and checks the cases in order.
        /// With a timeout of 300: a position 120 s old gives Sending; a position 900 s old with
        /// device activity 60 s old gives Connected; both 900 s old gives Offline; both MinValue
        /// gives NeverBeenConnected.
        /// </summary>
        public static GateUserNetStatus GetStatus(int iIdleTimeout, DateTime posTimeStamp, DateTime devTimeStamp)
        {
            GateUserNetStatus status = GateUserNetStatus.NeverBeenConnected;
            DateTime utcCurTime  = DateTime.UtcNow;
            // Subtracts raw ticks and ignores DateTimeKind, so the timestamps are treated as UTC;
            // a local time would shift the ages by the UTC offset.
            TimeSpan tsPosition  = new TimeSpan(utcCurTime.Ticks - posTimeStamp.Ticks);
            TimeSpan tsDevice = new TimeSpan(utcCurTime.Ticks - devTimeStamp.Ticks);

            // The comparison includes equality, and a timestamp in the future gives a negative
            // age, which also counts as Sending whenever the timeout is zero or more.
            if (iIdleTimeout >= tsPosition.TotalSeconds)
            {
                status = GateUserNetStatus.Sending;
            }
            else if (iIdleTimeout >= tsDevice.TotalSeconds)
            {
                status = GateUserNetStatus.Connected;
            }
            else if ( (posTimeStamp != DateTime.MinValue || devTimeStamp != DateTime.MinValue) && (tsPosition.TotalSeconds > 0 || tsDevice.TotalSeconds > 0) )
            {
                status = GateUserNetStatus.Offline;
            }
            else
            {
                status = GateUserNetStatus.NeverBeenConnected;
            }

            return status;
        }

        /// <summary>
        /// Uses the same rules as the static overload, applied to TrackPoint.UTC and
        /// DeviceActivity.
        /// </summary>
        public GateUserNetStatus GetStatus(int iIdleTimeout)
        {
            GateUserNetStatus status = GateUserNetStatus.NeverBeenConnected;
            DateTime utcCurTime = DateTime.UtcNow;
            // Reads TrackPoint.UTC, so the bag must hold a non-null trackpoint, or this line
            // throws a NullReferenceException.
            TimeSpan tsPosition = new TimeSpan(utcCurTime.Ticks - TrackPoint.UTC.Ticks);
            TimeSpan tsDevice = new TimeSpan(utcCurTime.Ticks - DeviceActivity.Ticks);

            if (iIdleTimeout >= tsPosition.TotalSeconds)
            {
                status = GateUserNetStatus.Sending;
            }
            else if (iIdleTimeout >= tsDevice.TotalSeconds)
            {
                status = GateUserNetStatus.Connected;
            }
            else if ((TrackPoint.UTC != DateTime.MinValue || DeviceActivity != DateTime.MinValue) && (tsPosition.TotalSeconds > 0 || tsDevice.TotalSeconds > 0))
            {
                status = GateUserNetStatus.Offline;
            }
            else
            {
                status = GateUserNetStatus.NeverBeenConnected;
            }

            return status;
        }

        /// <summary>
        /// Passes only the identity, contact, device, template, icon, custom field, driver and
        /// original application values. The trackpoint, speed, attributes, admin right, matches,
        /// accumulator data, last transport and device activity are not carried over, and the
        /// device list is passed by reference.
        /// </summary>
        public GateUserStaticBag ToStaticBag()
        {
            return new GateUserStaticBag(this.Id, this.Username, this.Name, this.Surname, this.Description, this.Email, this.PhoneNumber, this.Devices, UserTemplateID, this.Icon, this.dctCustomFieldsValue, DriverID, this.OriginalApplicationID);
        }

        #region "Serialize"
        /// <summary>
        /// Writes one GateUserStruct element. The trackpoint comes first, then Id, then the
        /// optional Username, Description, Name and Email, and finally AdminRight. Surname, phone
        /// number, devices and the other maps are not written.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GateUserStruct");

            // Calls into the trackpoint's own writer before any other child element, so a bag with
            // a null trackpoint throws here, before Id is written.
            this.TrackPoint.WriteXml(writer);

            writer.WriteStartElement("Id");
            writer.WriteValue(this.Id);
            writer.WriteEndElement();

            // A null string leaves out the whole element rather than writing an empty one, so
            // readers of this XML must treat a missing element as null.
            if (this.Username != null)
            {
                writer.WriteStartElement("UserName");
                writer.WriteValue(this.Username);
                writer.WriteEndElement();
            }

            if (this.Description != null)
            {
                writer.WriteStartElement("Description");
                writer.WriteValue(this.Description);
                writer.WriteEndElement();
            }

            if (this.Name != null)
            {
                writer.WriteStartElement("Name");
                writer.WriteValue(this.Name);
                writer.WriteEndElement();
            }

            if (this.Email != null)
            {
                writer.WriteStartElement("Email");
                writer.WriteValue(this.Email);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("AdminRight");
            // Writes the enum member name as text, for example "Member" for the default right that
            // the shorter constructors set.
            writer.WriteValue(this.AdminRight.ToString());
            writer.WriteEndElement();

            // Closes GateUserStruct, which balances the start element written at the top of the
            // method.
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            //Not implemented
            throw new NotImplementedException("ReadXml is not implemented.");

        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            //Not implemented

            return null;
        }
        #endregion
    }
}
