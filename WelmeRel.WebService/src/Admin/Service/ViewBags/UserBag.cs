/*
 * UserBag is a serializable view model of a user for the admin service, filled in one of two ways.
 * Empty and CreateEmpty give a blank user built from default settings and accumulator types.
 * Create reads an existing GateUser and gathers its details, roles, tags, devices, track recorder
 * settings, marker attributes, custom fields and accumulators through private helpers. Each helper
 * runs its own reader or manager and returns a finished piece, so the helpers share no state and
 * can run in any order. The one order that matters is inside Create: the custom field template ID
 * must be resolved before m_GetCustomFields is called.
 */
using System.Collections.Generic;
using System;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Templating;
using Privitix.Validation.Client;
using Privitix.Web;

using VehicleTracker = WelmeRel.VehicleTracker;
using Online = WelmeRel.Online;
using OnlineDirectory = WelmeRel.Online.Directory;
using OnlineAccumulator = WelmeRel.Online.Accumulator;

using CustomFields = WelmeRel.CustomFields;
using Tracks = WelmeRel.Tracks;

namespace WelmeRel.Admin.Service.ViewBags
{
    /// <summary>
    /// Holds only data for the client; every public property is a plain get/set over a private
    /// field, so no property checks or changes its value.
    /// </summary>
    [Serialize]
    public class UserBag : ViewBag
    {
        /// <summary>
        /// EditableInfo starts as an empty dictionary. Empty and Create never assign it, so
        /// instances they build keep this empty dictionary rather than null.
        /// </summary>
        public UserBag()
        {
            EditableInfo = new Dictionary<string, EditableInfo>();
        }

        /// <summary>
        /// Serialized under the lower-case key "id"; Empty uses 0 for a user that has not been
        /// saved yet.
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
            set { m_iID = value; }
        }

        /// <summary>
        /// Empty sets -1 and Create copies gu.UserTemplateID; only a value above 0 makes Create
        /// load the user template to find a custom field template.
        /// </summary>
        [Serialize]
        public int UserTemplateID
        {
            get { return m_iUserTemplateID; }
            set { m_iUserTemplateID = value; }
        }

        /// <summary>
        /// Create always sets Password to null here, so a stored password never reaches the client.
        /// </summary>
        [Serialize]
        public UserDetailsBag Details
        {
            get { return m_Details; }
            set { m_Details = value; }
        }

        /// <summary>
        /// Holds one entry per custom field designer item, built by m_GetCustomFields from stored
        /// values first and designer defaults second.
        /// </summary>
        [Serialize]
        public List<CustomFields.CustomFieldTemplateItemBag> CustomFieldsValues
        {
            get { return m_CustomFieldsValues; }
            set { m_CustomFieldsValues = value; }
        }

        [Serialize]
        public DriverInfoBag DriverInfo
        {
            get { return m_DriverInfo; }
            set { m_DriverInfo = value; }
        }

        /// <summary>
        /// Role IDs kept as strings, taken from RoleTag.ID in m_GetRoles.
        /// </summary>
        [Serialize]
        public List<string> Roles
        {
            get { return m_Roles; }
            set { m_Roles = value; }
        }

        /// <summary>
        /// Tag IDs kept as strings, taken from UserTag.ID in m_GetTags.
        /// </summary>
        [Serialize]
        public List<string> Tags
        {
            get { return m_Tags; }
            set { m_Tags = value; }
        }

        /// <summary>
        /// Device1 to Device3 are fixed slots; Create fills them with up to three devices sorted by
        /// ID and fills any unused slot with UserDeviceBag.Empty.
        /// </summary>
        [Serialize]
        public UserDeviceBag Device1
        {
            get { return m_Device1; }
            set { m_Device1 = value; }
        }

        [Serialize]
        public UserDeviceBag Device2
        {
            get { return m_Device2; }
            set { m_Device2 = value; }
        }

        [Serialize]
        public UserDeviceBag Device3
        {
            get { return m_Device3; }
            set { m_Device3 = value; }
        }

        /// <summary>
        /// Neither Empty nor Create sets this, so both leave it at false.
        /// </summary>
        [Serialize]
        public bool IsOriginalApplication
        {
            get { return m_Original; }
            set { m_Original = value; }
        }

        [Serialize]
        public TrackRecorderBag TrackRecorder
        {
            get { return m_TrackRecorder; }
            set { m_TrackRecorder = value; }
        }

        /// <summary>
        /// Serialized under "markerIconID"; 0 is the value used when the user has no MarkerIconID
        /// attribute.
        /// </summary>
        [Serialize("markerIconID")]
        public int MarkerIconID
        {
            get { return m_iMarkerIconID; }
            set { m_iMarkerIconID = value; }
        }

        /// <summary>
        /// The pattern takes either three or six hex digits with no leading '#', for example "0a0"
        /// or "00aa00"; the length rule is set to 6 for both bounds.
        /// </summary>
        [RangeLength(6, 6), RegExp("Please enter a valid hex color.", "^([0-9a-fA-F]{3})([0-9a-fA-F]{3})?$")]
        [Serialize]
        public string MarkerColor
        {
            get { return m_strMarkerColor; }
            set { m_strMarkerColor = value; }
        }
        
        /// <summary>
        /// Filled with one AccumulatorBag per accumulator type: the types of application 0 first,
        /// then those of the chosen application.
        /// </summary>
        [Serialize]
        public List<AccumulatorBag> Accumulators
        {
            get { return m_As; }
            set { m_As = value; }
        }
        
        [Serialize]
        public Dictionary<string, EditableInfo> EditableInfo
        {
            get { return m_EditableInfo; }
            set { m_EditableInfo = value; }
        }
        
        /// <summary>
        /// Builds a new instance on every read, so callers may change the result freely.
        /// m_GetTrackRecorder(null) takes the defaults branch, which loads settings for user 0 and,
        /// when UseTimeZoneTrackOffset is set, reads Session.CurrentSession.
        /// </summary>
        public static UserBag Empty
        {
            get
            {
                UserDetailsBag uDetails = UserDetailsBag.Empty;
                DriverInfoBag  dInfo    = DriverInfoBag.Empty;
                List<string>   roles    = new List<string>();
                List<string>   tags     = new List<string>();
                UserDeviceBag  device   = UserDeviceBag.Empty;
                TrackRecorderBag tr     = m_GetTrackRecorder(null);

                // All three device slots get the one value read from UserDeviceBag.Empty.
                // MarkerColor "000000" matches the fallback m_GetMarker returns for a user without
                // a colour.
                UserBag user = new UserBag
                {
                    ID                   = 0,
                    UserTemplateID       = -1,
                    Details              = uDetails,
                    DriverInfo           = dInfo,
                    Roles                = roles,
                    Tags                 = tags,
                    Device1              = device,
                    Device2              = device,
                    Device3              = device,
                    TrackRecorder        = tr,
                    MarkerColor          = "000000",
                    MarkerIconID         = 0,
                    CustomFieldsValues   = new List<CustomFields.CustomFieldTemplateItemBag>(),
                    Accumulators         = new List<AccumulatorBag>()
                };

                return user;
            }
        }

        /// <summary>
        /// Starts from Empty and adds a disabled, unsaved accumulator for each type of application
        /// 0, then for each type of iApplicationID. Every added bag has ID 0 and no settings.
        /// </summary>
        public static UserBag CreateEmpty(int iApplicationID)
        {
            UserBag user = Empty;
            
            OnlineAccumulator.AccumulatorTypeReader r = new OnlineAccumulator.AccumulatorTypeReader();
            foreach (OnlineAccumulator.AccumulatorType type in r.GetByApplication(0))
            {
                user.Accumulators.Add(m_GetAccumulatorBag(type));
            }
            foreach (OnlineAccumulator.AccumulatorType type in r.GetByApplication(iApplicationID))
            {
                user.Accumulators.Add(m_GetAccumulatorBag(type));
            }
            
            return user;
        }
        
        /// <summary>
        /// Maps a stored user to the view model. guDefaultVehicle may be null, which gives
        /// DefaultVehicleID 0 and an empty name. iApplicationID scopes roles, tags and custom
        /// fields, while accumulator types come from gu.OriginalApplicationID.
        /// DefaultVehicleChangeDate is set to the current UTC time, not to a stored date.
        /// </summary>
        public static UserBag Create(Online.GateUser gu, Online.GateUser guDefaultVehicle, int iApplicationID)
        {
            UserDetailsBag uDetails = new UserDetailsBag()
            {
                Username                  = gu.Username,
                Password                  = null,
                Name                      = gu.Name,
                Surname                   = gu.Surname,
                Email                     = gu.Email,
                PhoneNumber               = m_GetPhoneNumber(gu),
                Description               = gu.Description,
                ExpectedFuelConsumption   = m_GetExpectedFuelConsumption(gu)
            };
            // Each helper below runs its own query against the store, so building one bag sends
            // several separate reads.
            List<string>     roles      = m_GetRoles(gu, iApplicationID);
            List<string>     tags       = m_GetTags(gu, iApplicationID);
            UserDeviceBag    device     = UserDeviceBag.Empty;
            List<UserDeviceBag> devices = m_GetDevices(gu);
            TrackRecorderBag tr         = m_GetTrackRecorder(gu);
            String           marker     = m_GetMarker(gu);
            Int32            iconID     = m_GetMarkerIconID(gu);

            OnlineDirectory.UserTemplate uTemplate = new OnlineDirectory.UserTemplate();
            
            // Stays 0 unless every step below succeeds. m_GetCustomFields then finds no template
            // items for it, so fields without stored values get designer defaults.
            Int32 iCustomFieldTemplateID = 0;
            // Looks for a user template item with FieldID "customFieldTemplateID" whose default
            // value holds a template GUID. It turns that GUID into an ID in two steps: first it
            // finds the VehicleTrackerApplication template class of the user's original
            // application, then the template with that GUID inside the class. The loop does not
            // break, so if several items match, the last one that resolves wins.
            if (gu.UserTemplateID > 0)
            {
                uTemplate.LoadByID(gu.UserTemplateID);
                for (Int32 i = 0; i < uTemplate.Items.Count; i++)
                {
                    if (uTemplate.Items[i].FieldID == "customFieldTemplateID")
                    {
                        string       sDefaultValue = uTemplate.Items[i].DefaultValue != null ? uTemplate.Items[i].DefaultValue.ToString() : null;
                        if(!string.IsNullOrEmpty(sDefaultValue))
                        {
                            // new Guid throws FormatException when the string is not a GUID, and
                            // nothing here catches it, so a malformed default value makes Create
                            // fail.
                            Guid         gCustomFieldTemplateGuid = new Guid(sDefaultValue);
                            TemplateManager manager = new TemplateManager();
                            TemplateBag     templateClass = manager.GetTemplateByObject(gu.OriginalApplicationID, typeof(VehicleTracker.VehicleTrackerApplication).FullName);
                            if (templateClass != null)
                            {
                                TemplateBag     template      = manager.GetTemplateByGuid(gCustomFieldTemplateGuid, templateClass.ID);
                                if(template != null)
                                {
                                    iCustomFieldTemplateID = template.ObjectID;
                                }
                            }
                        }
                    }
                }
            }
            
            List<CustomFields.CustomFieldTemplateItemBag> customFields = m_GetCustomFields(iCustomFieldTemplateID, gu, iApplicationID);
            List<AccumulatorBag> accumulators = new List<AccumulatorBag>();
            
            OnlineAccumulator.AccumulatorTypeReader typeReader = new OnlineAccumulator.AccumulatorTypeReader();
            // Types of application 0 are added first. The types of the user's original application
            // follow only when that ID is not 0, which keeps the application 0 types from being
            // read a second time.
            foreach (OnlineAccumulator.AccumulatorType type in typeReader.GetByApplication(0))
            {
                accumulators.Add(m_GetAccumulatorBag(gu, type));
            }
            if (gu.OriginalApplicationID != 0)
            {
                foreach (OnlineAccumulator.AccumulatorType type in typeReader.GetByApplication(gu.OriginalApplicationID))
                {
                    accumulators.Add(m_GetAccumulatorBag(gu, type));
                }
            }

            // Device slots follow the sorted device list. For example, with two devices Device1
            // and Device2 are filled and Device3 gets the empty device; a fourth device is
            // dropped.
            UserBag user = new UserBag
            {
                ID            = gu.ID,
                UserTemplateID = gu.UserTemplateID,
                Details       = uDetails,
                DriverInfo    = new DriverInfoBag()
                {
                    DriverID             = gu.DriverID,
                    DefaultVehicleID     = guDefaultVehicle != null ? guDefaultVehicle.ID : 0,
                    DefaultVehicleName   = guDefaultVehicle != null ? guDefaultVehicle.Name : String.Empty,
                    DefaultVehicleChangeDate = DateTime.UtcNow
                },
                Roles         = roles,
                Tags          = tags,
                Device1       = (devices.Count > 0 ? devices[0] : device),
                Device2       = (devices.Count > 1 ? devices[1] : device),
                Device3       = (devices.Count > 2 ? devices[2] : device),
                TrackRecorder = tr,
                MarkerColor   = marker,
                MarkerIconID  = iconID,
                CustomFieldsValues = customFields,

                Accumulators  = accumulators
            };

            return user;
        }

        /// <summary>
        /// Returns the MSISDN of the user's device named "Cell Phone" as a string. If that device
        /// does not exist, the DeviceNotFoundException is swallowed and the string form of
        /// MSISDN.Empty is returned. Any other exception propagates to Create.
        /// </summary>
        private static string m_GetPhoneNumber(Online.GateUser gu)
        {
            MSISDN msisdn = MSISDN.Empty;
            
            try
            {
                OnlineDirectory.Device d = new OnlineDirectory.Device();
                d.LoadByNameAndOwner("Cell Phone", gu);
                msisdn = d.MSISDN;
            }
            catch (Online.DeviceNotFoundException)
            {
            }

            return msisdn.ToString();
        }
        
        /// <summary>
        /// Keeps a role only when it is not hidden and IsInTag reports that the user belongs to it.
        /// The result holds role IDs as strings.
        /// </summary>
        private static List<string> m_GetRoles(Online.GateUser gu, int iApplicationID)
        {
            List<string>   roles = new List<string>();

            PrivilegeManager pm = new PrivilegeManager();
            foreach (Privitix.Directory.Security.RoleTag role in pm.GetRoles(iApplicationID, gu.ID))
            {
                if (!role.IsHidden)
                {
                    if (role.IsInTag(gu.ID))
                    {
                        roles.Add(role.ID.ToString());
                    }
                }
            }

            return roles;
        }
        
        /// <summary>
        /// Reads every tag of the application and keeps those whose UsersIDs contain the user, so
        /// the cost grows with the number of tags, not the number of the user's tags.
        /// </summary>
        private static List<string> m_GetTags(Online.GateUser gu, int iApplicationID)
        {
            List<string>   tags = new List<string>();

            UserTagReader r = new UserTagReader();
            foreach (UserTag tag in r.GetByApplication(iApplicationID))
            {
                if (tag.UsersIDs.Contains(gu.ID))
                {
                    tags.Add(tag.ID.ToString());
                }
            }

            return tags;
        }

        /// <summary>
        /// Lists the user's devices for the device slots. Devices named "Email" or "Cell Phone", in
        /// any letter case, are left out; the cell phone's number is shown as the user's
        /// PhoneNumber instead.
        /// </summary>
        private static List<UserDeviceBag> m_GetDevices(Online.GateUser gu)
        {
            List<UserDeviceBag> ret = new List<UserDeviceBag>();
            
            OnlineDirectory.DeviceReader r = new OnlineDirectory.DeviceReader();
            foreach (OnlineDirectory.DeviceBag device in r.GetByOwnerID(gu.ID))
            {
                if (!device.Name.Equals("Email", StringComparison.InvariantCultureIgnoreCase) &&
                    !device.Name.Equals("Cell Phone", StringComparison.InvariantCultureIgnoreCase))
                {
                    List<OnlineDirectory.MobileNetworkBag> mobileNetworks = new List<OnlineDirectory.MobileNetworkBag>();
                    
                    // The mobile network is looked up only for a positive MobileNetworkID. The
                    // operator country comes from the first network returned, or is an empty
                    // string when none is found.
                    if (device.MobileNetworkID > 0)
                    {
                        OnlineDirectory.MobileNetworkReader m = new OnlineDirectory.MobileNetworkReader();
                        mobileNetworks.AddRange(m.GetByID(device.MobileNetworkID));
                    }
                    
                    string country = mobileNetworks.Count > 0 ? mobileNetworks[0].Country : String.Empty;

                    // OneWireVariables is wrapped in a new list, so adding or removing entries on
                    // the bag does not change the device's own collection.
                    ret.Add(new UserDeviceBag
                        {
                            ID = device.ID,
                            DefinitionID = device.DeviceDefinitionID,
                            MapperID = device.MsgFieldDictionaryID,
                            Name = device.Name,
                            IMEI = device.IMEI,
                            HidePosition = device.HidePosition,

                            PhoneNumber = device.MSISDN.ToString(),
                            StaticIP = device.StaticIP,
                            StaticPort = device.StaticPort,
                            DevicePassword = device.DevicePassword,

                            ProtocolID = device.ProtocolID,

                            OperatorCountry = country,
                            MobileNetworkID = device.MobileNetworkID,
                            APN = device.APN,
                            GprsUsername = device.GPRSUsername,
                            GprsPassword = device.GPRSPassword,

                            ProfileId = device.ProfileId,
                            OneWireVariables = new List<OnlineDirectory.OneWireBag>(device.OneWireVariables)
                        }
                       );
                }
            }
            
            // Sorts ascending by ID so the device slots keep a stable order; for example, IDs 42,
            // 7 and 19 become 7, 19 and 42, and 7 goes into Device1.
            ret.Sort(
                (a, b) => a.ID - b.ID);
            return ret;
        }

        private static TrackRecorderBag m_GetTrackRecorder(Online.GateUser gu)
        {
            TrackRecorderBag viewBag = new TrackRecorderBag();

            string[]            keys     = new string[]
            {
                "DefaultRestartTime",
                "DefaultRestartDistance",
                "DefaultRestartInterval",
                "DefaultRestartIntervalOffset",
                "DefaultTimeFilter",
                "DefaultSmsTimeFilter",
                "DefaultDistanceFilter",
                "DefaultSpeedFilter",
                "DefaultMotion",
                "DefaultDirectionFilter",
                "DefaultDirectionThreshold",

                "MaxRestartTime",
                "MinRestartTime",
                "MaxRestartDistance",
                "MinRestartDistance",
                "MaxRestartInterval",
                "MinRestartInterval",
                "MaxTimeFilter",
                "MinTimeFilter",
                "MaxSmsTimeFilter",
                "MinSmsTimeFilter",
                "MaxDistanceFilter",
                "MinDistanceFilter",
                "MaxSpeedFilter",
                "MinSpeedFilter",
                "MaxDirectionFilter",
                "MinDirectionFilter",
                "MaxDirectionThreshold",
                "MinDirectionThreshold"
            };
            // A null user loads settings under user ID 0.
            Int32               iUserID = gu != null ? gu.ID : 0;
            UserSettings settings = new UserSettings();
            settings.LoadByKey(Settings.WelmeRelServerNamespace, iUserID, keys);

            // For an existing user the Default* values are ignored and the recorder's live values
            // are used.
            if (gu != null)
            {
                Tracks.TrackRecorder      tr = gu.LifeTrackRecorder;
                viewBag.RestartTime = tr.RestartTime;
                viewBag.RestartDistance = tr.RestartDistance;
                viewBag.RestartInterval = tr.RestartInterval;
                viewBag.RestartIntervalOffset = tr.RestartIntervalOffset;
                viewBag.TimeFilter = tr.TimeFilter;
                viewBag.SmsTimeFilter = tr.SmsTimeFilter;
                viewBag.DistanceFilter = tr.DistanceFilter;
                viewBag.SpeedFilter = tr.SpeedFilter;
                viewBag.Motion = tr.Motion;
                viewBag.DirectionFilter = tr.DirectionFilter;
                viewBag.DirectionThreshold = tr.DirectionThreshold;
            }
            else
            {
                double offsetInSeconds = 0;

                // With the time zone option on, the offset is the session locale's UTC offset at
                // the current time, negated. The (int) cast drops any fraction first, so 3600.7
                // becomes -3600. The DefaultRestartIntervalOffset setting is not read in this
                // branch.
                if (Tracks.TrackRecorder.UseTimeZoneTrackOffset)
                {
                    Locale locale = Session.CurrentSession.Locale;
                    double offset = locale.TimeZone.GetUTCOffset(
                        DateTime.UtcNow);
                    offsetInSeconds = (int)offset * -1;
                }
                else
                {
                    // Otherwise it works out the server's local UTC offset, rounded to whole hours
                    // and negated, and uses that only when DefaultRestartIntervalOffset is not
                    // set. Cutting utcTime to whole seconds leaves a sub-second gap in ts, which
                    // the rounding absorbs. For example, a server at UTC+2 gives ts = 7200
                    // seconds, 2 hours after rounding, and d = -7200. Math.Round rounds halves to
                    // even, so UTC+5:30 gives 5.5, which becomes 6, and d = -21600.
                    DateTime nowTime = DateTime.Now;
                    DateTime utcTime = nowTime.ToUniversalTime();
                    utcTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, utcTime.Second);
                    TimeSpan ts = nowTime - utcTime;
                    double d = -(int)Math.Round(ts.TotalSeconds / 3600) * 3600;
                    offsetInSeconds = (double)settings.GetValue("DefaultRestartIntervalOffset", null, typeof(double), d);
                }

                // Each GetValue call returns the loaded setting when it exists; otherwise it
                // returns the last argument, converted to the requested type.
                viewBag.RestartTime = (double)settings.GetValue("DefaultRestartTime", null, typeof(double), 86400d);
                viewBag.RestartDistance = (double)settings.GetValue("DefaultRestartDistance", null, typeof(double), 0d);
                viewBag.RestartInterval = (double)settings.GetValue("DefaultRestartInterval", null, typeof(double), 86400d);
                viewBag.RestartIntervalOffset = offsetInSeconds;
                viewBag.TimeFilter = (double)settings.GetValue("DefaultTimeFilter", null, typeof(double), 60d);
                viewBag.SmsTimeFilter = (double)settings.GetValue("DefaultSmsTimeFilter", null, typeof(double), 900d);
                viewBag.DistanceFilter = (double)settings.GetValue("DefaultDistanceFilter", null, typeof(double), 500d);
                viewBag.SpeedFilter = (double)settings.GetValue("DefaultSpeedFilter", null, typeof(double), 0d);
                viewBag.Motion = (bool)settings.GetValue("DefaultMotion", null, typeof(bool), false);

                viewBag.DirectionFilter = (double)settings.GetValue("DefaultDirectionFilter", null, typeof(double), 40d);
                viewBag.DirectionThreshold = (double)settings.GetValue("DefaultDirectionThreshold", null, typeof(double), 10d);
            }

            foreach (SettingsItem item in settings)
            {
                if (!item.key.Contains("Default"))
                {
                    viewBag.SetProperty(item.key, item.value);
                }
            }

            return viewBag;
        }

        /// <summary>
        /// Takes the first string attribute named exactly "MarkerColor". A missing or empty value
        /// becomes "000000", the same colour Empty uses.
        /// </summary>
        private static String m_GetMarker(Online.GateUser gu)
        {
            String              sColorHex = string.Empty;
            
            UserAttributeReader r = new UserAttributeReader();
            foreach (Privitix.Directory.Attribute<String> attr in r.GetAttributesByUser<String>(gu.ID))
            {
                if (attr.Name.Equals("MarkerColor"))
                {
                    sColorHex = attr.Value;
                    break;
                }
            }
            
            return !string.IsNullOrEmpty(sColorHex) ? sColorHex : "000000";
        }

        /// <summary>
        /// Takes the first integer attribute named exactly "MarkerIconID", or 0 when there is none.
        /// </summary>
        private static Int32 m_GetMarkerIconID(Online.GateUser gu)
        {
            Int32               iIconID   = 0;
            
            UserAttributeReader r         = new UserAttributeReader();
            foreach (Privitix.Directory.Attribute<Int32> attr in r.GetAttributesByUser<Int32>(gu.ID))
            {
                if (attr.Name.Equals("MarkerIconID"))
                {
                    iIconID = attr.Value;
                    break;
                }
            }

            return iIconID;
        }

        /// <summary>
        /// Returns null rather than 0 when the attribute is absent, so "not set" stays distinct
        /// from a real zero consumption.
        /// </summary>
        private static Double? m_GetExpectedFuelConsumption(Online.GateUser gu)
        {
            UserAttributeReader r = new UserAttributeReader();
            foreach (Privitix.Directory.Attribute<Double> attr in r.GetAttributesByUser<Double>(gu.ID))
            {
                if (attr.Name.Equals("ExpectedFuelConsumption"))
                {
                    return attr.Value;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds the custom field list in two passes over the application's "user" namespace. The
        /// first pass turns the user's stored values into entries; the second adds an entry for
        /// each designer item that still has none. Only the dictionary's keys are read, and they
        /// make sure each designer item appears once. For example, with designer items A, B and C
        /// and a stored value only for A, A comes from the first pass and B and C from the second.
        /// </summary>
        private static List<CustomFields.CustomFieldTemplateItemBag> m_GetCustomFields(Int32 iCustomFieldTemplate,
                                                                                         Online.GateUser gu,
                                                                                         Int32 iApplicationID)
        {
            List<CustomFields.CustomFieldTemplateItemBag> customFields = new List<CustomFields.CustomFieldTemplateItemBag>();
            CustomFields.CustomFieldValueReader r = new CustomFields.CustomFieldValueReader();
            List<CustomFields.CustomFieldValueBag> values = new List<CustomFields.CustomFieldValueBag>();
            Dictionary<int, int> designerIdTemplateIdMap = new Dictionary<int, int>();
            values.AddRange(r.GetCustomFieldValuesByApplicationObjectAndNamespace(iApplicationID, gu.ID, "user"));
            // Each stored value costs two loads: its template item, then that item's designer
            // item. Visibility here is true only when the template item belongs to the template
            // resolved in Create.
            for (int i = 0; i < values.Count; i++)
            {
                CustomFields.CustomFieldTemplateItemWriter templateItem = new CustomFields.CustomFieldTemplateItemWriter();
                templateItem.LoadByID(values[i].TemplateItemID);

                CustomFields.CustomFieldDesignerItemWriter designerItem = new CustomFields.CustomFieldDesignerItemWriter();
                designerItem.LoadByID(templateItem.DesignerItemID);
                
                bool templateMatches = (templateItem.TemplateID == iCustomFieldTemplate);

                // The first stored value seen for a designer item wins; later values for the same
                // designer item are skipped.
                if (!designerIdTemplateIdMap.ContainsKey(designerItem.ID))
                {
                    designerIdTemplateIdMap.Add(designerItem.ID, templateItem.ID);

                    // A List field gets a combined string: the designer's default value, then
                    // "SelectedItem<", then the stored value, so the client receives both the
                    // choices and the selection in one value.
                    if (designerItem.Type == "List")
                    {
                        customFields.Add(new CustomFields.CustomFieldTemplateItemBag(templateItem.ID,
                                                                                       designerItem.ID,
                                                                                       0,
                                                                                       designerItem.Type,
                                                                                       designerItem.Label,
                                                                                       (designerItem.DefaultValue) +
                                                                                       "SelectedItem<" + values[i].Value,
                                                                                       templateMatches,
                                                                                       templateItem.Required));
                    }
                    else
                    {
                        customFields.Add(new CustomFields.CustomFieldTemplateItemBag(templateItem.ID,
                                                                                       designerItem.ID,
                                                                                       0,
                                                                                       designerItem.Type,
                                                                                       designerItem.Label,
                                                                                       values[i].Value,
                                                                                       templateMatches,
                                                                                       templateItem.Required));
                    }
                }
            }

            /* Add the missing ones */
            CustomFields.CustomFieldDesignerWriter designer = new CustomFields.CustomFieldDesignerWriter();
            // Loads the application's "user" designer to list every designer item, including those
            // the user never filled in.
            designer.LoadByApplicationIDAndNamespace(iApplicationID, "user");

            CustomFields.CustomFieldDesignerItemReader designerItemReader = new CustomFields.CustomFieldDesignerItemReader();
            List<CustomFields.CustomFieldDesignerItemBag> designerItems = new List<CustomFields.CustomFieldDesignerItemBag>();
            designerItems.AddRange(designerItemReader.GetCustomFieldDesignerItems(designer.ID));
            for (int i = 0; i < designerItems.Count; i++)
            {
                if (!designerIdTemplateIdMap.ContainsKey(designerItems[i].ID))
                {
                    CustomFields.CustomFieldTemplateItemWriter templateItem = new CustomFields.CustomFieldTemplateItemWriter();
                    // Looks for this designer item's template item inside the resolved custom
                    // field template; an ID of 0 or less means the template does not cover it.
                    templateItem.LoadByDesignerItemIDAndCustomFieldTemplateID(designerItems[i].ID, iCustomFieldTemplate);
                    designerIdTemplateIdMap.Add(designerItems[i].ID, templateItem.ID);

                    // When found, the template item's default, visibility and required flag apply.
                    // Otherwise the entry has ID 0, uses the designer's default, and is neither
                    // visible nor required.
                    if (templateItem.ID > 0)
                    {
                        customFields.Add(new CustomFields.CustomFieldTemplateItemBag(templateItem.ID,
                                                                                       designerItems[i].ID,
                                                                                       templateItem.TemplateID,
                                                                                       designerItems[i].Type,
                                                                                       designerItems[i].Label,
                                                                                       templateItem.DefaultValue,
                                                                                       templateItem.Visible,
                                                                                       templateItem.Required));
                    }
                    else
                    {
                        customFields.Add(new CustomFields.CustomFieldTemplateItemBag(0,
                                                                                       designerItems[i].ID,
                                                                                       0,
                                                                                       designerItems[i].Type,
                                                                                       designerItems[i].Label,
                                                                                       designerItems[i].DefaultValue,
                                                                                       false,
                                                                                       false));
                    }
                }
            }

            return customFields;
        }

        /// <summary>
        /// Blank accumulator for a type the user does not have: ID 0, disabled, both times set to
        /// now, and an empty settings map. CurrentValue and LatestEntry keep their default values.
        /// </summary>
        private static AccumulatorBag m_GetAccumulatorBag(OnlineAccumulator.AccumulatorType accType)
        {
            return new AccumulatorBag()
            {
                ID              = 0,
                Type            = new AccumulatorTypeBag(accType),
                Enabled         = false,
                CurrentValueTime = DateTime.UtcNow,
                LatestEntryTime = DateTime.UtcNow,
                Settings        = new Dictionary<String, Object>()
            };
        }
        
        /// <summary>
        /// Loads all of the user's accumulators again on each call, once per type, and picks the
        /// one for accType. When the user has none of that type, it returns the blank bag.
        /// </summary>
        private static AccumulatorBag m_GetAccumulatorBag(Online.GateUser gu, OnlineAccumulator.AccumulatorType accType)
        {
            OnlineAccumulator.AccumulatorManager manager = new OnlineAccumulator.AccumulatorManager();
            manager.LoadByUserID(gu.ID);
            OnlineAccumulator.Accumulator acc = manager.GetAccumulator(accType.ID);
            if (acc == null)
            {
                return m_GetAccumulatorBag(accType);
            }
            else
            {
                OnlineAccumulator.AccumulatorDataReader reader = new OnlineAccumulator.AccumulatorDataReader();
                // Reads the latest user correction made before now; its value and time become
                // LatestEntry and LatestEntryTime.
                OnlineAccumulator.AccumulatorData prev =
                    reader.GetPreviousCorrection(acc.ID, DateTime.UtcNow, OnlineAccumulator.CorrectionKind.User);

                OnlineAccumulator.AccumulatorData curr = acc.GetCurrentData();
                
                AccumulatorBag bag =  new AccumulatorBag()
                {
                    ID              = acc.ID,
                    Type            = new AccumulatorTypeBag(accType),
                    Enabled         = true,
                    CurrentValue    = curr.Value,
                    CurrentValueTime = curr.TimeStamp,
                    LatestEntry     = prev.Value,
                    LatestEntryTime = prev.TimeStamp,
                    Settings        = new Dictionary<String, Object>()
                };
                
                // Copies the accumulator's settings into a new dictionary through the indexer, so
                // a key that appears twice keeps its last value.
                foreach (OnlineAccumulator.SettingValue s in acc.Settings.Items)
                {
                    bag.Settings[s.Key] = s.Value;
                }
                
                return bag;
            }
        }

        private int m_iID;
        private int m_iUserTemplateID;
        private UserDetailsBag m_Details;
        private List<CustomFields.CustomFieldTemplateItemBag> m_CustomFieldsValues;
        private DriverInfoBag m_DriverInfo;
        private List<string> m_Roles;
        private List<string> m_Tags;
        private UserDeviceBag m_Device1;
        private UserDeviceBag m_Device2;
        private UserDeviceBag m_Device3;
        /// <summary>
        /// Backs IsOriginalApplication.
        /// </summary>
        private bool m_Original;
        private TrackRecorderBag m_TrackRecorder;
        private int m_iMarkerIconID;
        private string m_strMarkerColor;
        /// <summary>
        /// Backs Accumulators.
        /// </summary>
        private List<AccumulatorBag> m_As;
        private Dictionary<string, EditableInfo> m_EditableInfo;
    }
}
