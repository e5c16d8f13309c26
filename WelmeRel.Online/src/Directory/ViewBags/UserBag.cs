/*
 * Builds the serializable view of a directory user that the editing screens work with. It comes
 * either as a blank template (Empty, CreateEmpty) or filled from a GateUser (Create). Create
 * gathers each part through a private helper: contact details and attributes, visible roles, tags,
 * up to three devices, track-recorder settings with their bounds, custom-field values and
 * accumulators, then assembles them into one bag. The track-recorder helper is shared by both
 * paths: with no user it reads global defaults from server settings, and with a user it copies
 * that user's live recorder. The helpers create their own readers and managers on each call, and
 * the class keeps no static state.
 */
using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Templating;
using Privitix.Validation.Framework.Attributes;
using Privitix.Web;
using WelmeRel.CustomFields;
using WelmeRel.UserImages.Bags;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class UserBag : ViewBag
    {
        /// <summary>
        /// Only these two collections are created here, so that PrimaryImage and callers can use
        /// them right after construction. The other lists stay null until a factory method or
        /// caller sets them.
        /// </summary>
        public UserBag()
        {
            EditableInfo = new Dictionary<string, EditableInfo>();
            Images = new List<UserImageBag>();
        }
        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public int UserTemplateID { get; set; }

        [Serialize]
        public UserDetailsBag Details { get; set; }

        [Serialize]
        public List<CustomFieldTemplateItemBag> CustomFieldsValues { get; set; }

        [Serialize]
        public DriverInfoBag DriverInfo { get; set; }

        [Serialize]
        public List<string> Roles { get; set; }

        [Serialize]
        public List<string> Tags { get; set; }

        [Serialize]
        public UserDeviceBag Device1 { get; set; }

        [Serialize]
        public UserDeviceBag Device2 { get; set; }

        [Serialize]
        public UserDeviceBag Device3 { get; set; }

        [Serialize]
        public bool IsOriginalApplication { get; set; }

        [Serialize]
        public TrackRecorderBag TrackRecorder { get; set; }

        [Serialize("markerIconID")]
        public int MarkerIconID { get; set; }

        [Serialize]
        [Pattern("^([0-9a-fA-F]{3})([0-9a-fA-F]{3})?$", "Please enter a valid hex color."), MaxLength(6), MinLength(6)]
        public string MarkerColor { get; set; }

        [Serialize]
        public List<AccumulatorBag> Accumulators { get; set; }

        [Serialize]
        public Dictionary<string,EditableInfo> EditableInfo { get; set; }

        [Serialize]
        public string UserImageFileBase64 { get; set; }

        [Serialize]
        public UserImageBag PrimaryImage
        {
            get
            {
                // Returns the first image flagged as primary. When none is flagged, it returns a
                // new bag marked primary that is not added to Images, so changes made to it are
                // not kept in the list.
                return Images.FirstOrDefault(p => p.IsPrimaryImage) ?? new UserImageBag { IsPrimaryImage = true };
            }
        }
        
        [Serialize]
        public List<UserImageBag> Images { get; set; }

        /// <summary>
        /// The getter builds a new instance on every read, so callers such as CreateEmpty can add
        /// to its lists without affecting other users of Empty.
        /// </summary>
        public static UserBag Empty
        {
            get
            {
                UserDetailsBag detailsBag = UserDetailsBag.Empty;
                DriverInfoBag driverInfoBag = DriverInfoBag.Empty;
                List<string> roles = new List<string>();
                List<string> tags = new List<string>();
                // This single empty device object is assigned to all three device slots below, so
                // the slots share one instance.
                UserDeviceBag device = UserDeviceBag.Empty;
                // Passing null sends the track-recorder helper down its global-defaults path. It
                // reads settings for user ID 0 and fills the bounds from them.
                TrackRecorderBag recorderBag = m_GetTrackRecorder(null);

                UserBag user = new UserBag
                        {
                            ID = 0,
                            UserTemplateID = -1,
                            Details = detailsBag,
                            DriverInfo = driverInfoBag,
                            Roles = roles,
                            Tags = tags,
                            Device1 = device,
                            Device2 = device,
                            Device3 = device,
                            TrackRecorder = recorderBag,
                            MarkerColor = "000000",
                            MarkerIconID = 0,
                            CustomFieldsValues = new List<CustomFieldTemplateItemBag>(),
                            Accumulators = new List<AccumulatorBag>(),
                            Images = new List<UserImageBag>()
                        };
                return user;
            }
        }

        /// <summary>
        /// Adds a disabled placeholder accumulator for every accumulator type. Types registered
        /// under application 0 come first, followed by those of iApplicationID, in reader order.
        /// </summary>
        public static UserBag CreateEmpty(int iApplicationID)
        {
            UserBag user = Empty;
            WelmeRel.Online.Accumulator.AccumulatorTypeReader typeReader = new WelmeRel.Online.Accumulator.AccumulatorTypeReader();
            foreach (var item in typeReader.GetByApplication(0)) {
                user.Accumulators.Add(m_GetAccumulatorBag(item));
            }
            foreach (var item in typeReader.GetByApplication(iApplicationID)) {
                user.Accumulators.Add(m_GetAccumulatorBag(item));
            }
            return user;
        }

        /// <summary>
        /// gu is dereferenced throughout, so it must not be null. guDefaultVehicle may be null, in
        /// which case the default vehicle ID is 0 and its name is empty.
        /// </summary>
        public static UserBag Create(GateUser gu,GateUser guDefaultVehicle, int iApplicationID)
        {
            // Password is left null, so the bag never carries the stored password. Phone number
            // and expected fuel consumption come from the user's cell-phone device and attributes.
            UserDetailsBag detailsBag = new UserDetailsBag
            {
                Username = gu.Username,
                Password = null,
                Name = gu.Name,
                Surname = gu.Surname,
                Email = gu.Email,
                PhoneNumber = m_GetPhoneNumber(gu),
                Description = gu.Description,
                ExpectedFuelConsumption = m_GetExpectedFuelConsumption(gu)
            };

            var roles = m_GetRoles(gu, iApplicationID);
            var tags = m_GetTags(gu, iApplicationID);
            var device = UserDeviceBag.Empty;
            // Returns the user's devices other than the email and cell-phone channels, sorted by
            // ID. Only the first three are used for the device slots below.
            var devices = m_GetDevices(gu);
            var recorderBag = m_GetTrackRecorder(gu);
            var marker = m_GetMarker(gu);
            var markerIconID = m_GetMarkerIconID(gu);

            #region CustomFields
            var template = new UserTemplate();
            int iCustomFieldTemplateID = 0;
            // A template ID of 0 or less means the user has no template, so no custom-field
            // template is resolved and the ID stays 0.
            if (gu.UserTemplateID > 0)
            {
                template.LoadByID(gu.UserTemplateID);
                // The loop does not stop at a match. If several items carry this field ID, the
                // last non-empty default value decides the result.
                for (int i = 0; i < template.Items.Count; i++)
                {
                    if (template.Items[i].FieldID == "customFieldTemplateID")
                    {
                        string strDefaultValue = template.Items[i].DefaultValue != null ? template.Items[i].DefaultValue.ToString() : null;
                        if (!System.String.IsNullOrEmpty(strDefaultValue))
                        {
                            // The default value must be a GUID string. new Guid throws a
                            // FormatException for any other text, which aborts Create.
                            Guid gTemplateID = new Guid(strDefaultValue);
                            TemplateManager templateManager = new TemplateManager();
                            // The custom-field template is found in two steps: first the template
                            // for the vehicle tracker object type in the user's original
                            // application, then the template with this GUID under it. A miss at
                            // either step leaves the ID at 0.
                            TemplateBag templateBagTypeTemplate = templateManager.GetTemplateByObject(gu.OriginalApplicationID,
                                "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                            if (templateBagTypeTemplate != null)
                            {
                                TemplateBag templateBag = templateManager.GetTemplateByGuid(gTemplateID, templateBagTypeTemplate.ID);
                                if (templateBag != null)
                                    iCustomFieldTemplateID = templateBag.ObjectID;
                            }
                        }
                    }
                }
            }
            // The resolved ID decides which of the user's existing values are flagged as checked:
            // those whose template item belongs to this template.
            var customFields = m_GetCustomFields(iCustomFieldTemplateID, gu, iApplicationID);
            #endregion

            #region Accumulators
            var accBags = new List<AccumulatorBag>();
            var typeReader = new WelmeRel.Online.Accumulator.AccumulatorTypeReader();
            // Types shared under application 0 are added first. Each type becomes either the
            // user's live accumulator or a disabled placeholder.
            foreach (var item in typeReader.GetByApplication(0))
            {
                accBags.Add(m_GetAccumulatorBag(gu, item));
            }
            // These types come from the user's original application, not from iApplicationID. The
            // step is skipped when that ID is 0, so the shared types are not listed twice.
            if (gu.OriginalApplicationID != 0)
            {
                foreach (var item in typeReader.GetByApplication(gu.OriginalApplicationID))
                {
                    accBags.Add(m_GetAccumulatorBag(gu, item));
                }
            }
            #endregion

            // Missing device slots fall back to the shared empty device. DefaultVehicleChangeDate
            // is set to the time the bag is built, not read from storage.
            UserBag user = new UserBag
                {
                    Accumulators = accBags,
                    CustomFieldsValues = customFields,
                    Details = detailsBag,
                    Device1 = devices.Count > 0 ? devices[0] : device,
                    Device2 = devices.Count > 1 ? devices[1] : device,
                    Device3 = devices.Count > 2 ? devices[2] : device,
                    DriverInfo = new DriverInfoBag
                    {
                        DriverID = gu.DriverID,
                        DefaultVehicleID = guDefaultVehicle != null ? guDefaultVehicle.ID : 0,
                        DefaultVehicleName = guDefaultVehicle != null ? guDefaultVehicle.Name : string.Empty,
                        DefaultVehicleChangeDate = DateTime.UtcNow
                    },
                    ID = gu.ID,
                    Images = new List<UserImageBag>(),
                    MarkerColor = marker,
                    MarkerIconID = markerIconID,
                    Roles = roles,
                    UserTemplateID = gu.UserTemplateID,
                    Tags = tags,
                    TrackRecorder = recorderBag
                };
            return user;
        }

        /// <summary>
        /// Looks up the user's device named "Cell Phone". When no such device exists, the string
        /// form of MSISDN.Empty is returned instead.
        /// </summary>
        private static string m_GetPhoneNumber(GateUser gu)
        {
            MSISDN msisdn = MSISDN.Empty;
            try
            {
                Device celDevice = new Device();
                celDevice.LoadByNameAndOwner("Cell Phone", gu);
                msisdn = celDevice.MSISDN;
            }
            catch (DeviceNotFoundException) { }
            return msisdn.ToString();
        }

        /// <summary>
        /// Keeps only roles that are not hidden and that the user actually belongs to, checked
        /// through IsInTag. Role IDs are returned as strings.
        /// </summary>
        private static List<string> m_GetRoles(GateUser gu, int iApplicationID)
        {
            List<string> roleIDs = new List<string>();

            PrivilegeManager privileges = new PrivilegeManager();
            foreach (RoleTag role in privileges.GetRoles(iApplicationID, gu.ID))
            {
                if (!role.IsHidden)
                {
                    if (role.IsInTag(gu.ID))
                        roleIDs.Add(role.ID.ToString());
                }
            }
            return roleIDs;
        }

        /// <summary>
        /// Collects the IDs, as strings, of every tag in the application whose member list contains
        /// this user.
        /// </summary>
        private static List<string> m_GetTags(GateUser gu, int iApplicationID)
        {
            List<string> tagIDs = new List<string>();
            UserTagReader utReader = new UserTagReader();
            foreach (Privitix.Directory.UserTag ut in utReader.GetByApplication(iApplicationID))
            {
                if (ut.UsersIDs.Contains(gu.ID))
                    tagIDs.Add(ut.ID.ToString());
            }
            return tagIDs;
        }

        private static List<UserDeviceBag> m_GetDevices(GateUser gu)
        {
            List<UserDeviceBag> devices = new List<UserDeviceBag>();
            DeviceReader deviceReader = new DeviceReader();
            foreach (DeviceBag deviceBag in deviceReader.GetByOwnerID(gu.ID))
            {
                // Email and cell-phone entries are contact channels, not tracking devices, and are
                // excluded whatever their letter case. The cell phone's number already appears in
                // the user details.
                if (deviceBag.Name.Equals("Email", StringComparison.InvariantCultureIgnoreCase) || deviceBag.Name.Equals("Cell Phone", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                List<WelmeRel.Online.Directory.MobileNetworkBag> mobileNetworkList = new List<WelmeRel.Online.Directory.MobileNetworkBag>();
                // A network ID of 0 or less means no network is assigned and the operator country
                // stays empty. Otherwise only the first record returned for the ID supplies the
                // country.
                if (deviceBag.MobileNetworkID > 0)
                {
                    WelmeRel.Online.Directory.MobileNetworkReader mobileNetworkReader = new WelmeRel.Online.Directory.MobileNetworkReader();
                    mobileNetworkList.AddRange(mobileNetworkReader.GetByID(deviceBag.MobileNetworkID));
                }
                string strOperatorCountry = mobileNetworkList.Count > 0 ? mobileNetworkList[0].Country : string.Empty;
                
                // A new list is built from the device's one-wire variables, so adding to or
                // removing from the bag's list leaves the device bag's list unchanged.
                devices.Add(new UserDeviceBag
                {
                    ID = deviceBag.ID,
                    DefinitionID = deviceBag.DeviceDefinitionID,
                    MapperID = deviceBag.MsgFieldDictionaryID,
                    Name = deviceBag.Name,
                    IMEI = deviceBag.IMEI, 
                    HidePosition = deviceBag.HidePosition,
                    PhoneNumber = deviceBag.MSISDN.ToString(),
                    StaticIP = deviceBag.StaticIP,
                    StaticPort = deviceBag.StaticPort,
                    DevicePassword = deviceBag.DevicePassword,
                    ProtocolID = deviceBag.ProtocolID,
                    OperatorCountry = strOperatorCountry,
                    MobileNetworkID = deviceBag.MobileNetworkID,
                    APN = deviceBag.APN,
                    GprsUsername = deviceBag.GPRSUsername,
                    GprsPassword = deviceBag.GPRSPassword,
                    ProfileId = deviceBag.ProfileId,
                    OneWireVariables = new List<OneWireBag>(deviceBag.OneWireVariables)
                });
            }
            // Sorts by ascending ID so the slot order is stable. For example, devices with IDs 12,
            // 5 and 9 become 5, 9, 12, which puts device 5 in Device1.
            devices.Sort((a, b) => a.ID - b.ID);
            return devices;
        }

        /// <summary>
        /// Builds the recorder bag from either the user's live recorder (gu not null) or stored
        /// global defaults with hard-coded fallbacks (gu null). In both cases the Max and Min
        /// bounds are then applied from settings.
        /// </summary>
        private static TrackRecorderBag m_GetTrackRecorder(GateUser gu)
        {
            TrackRecorderBag recorderBag = new TrackRecorderBag();

            // There are 11 Default keys and 18 bound keys. Each bound key matches a
            // TrackRecorderBag property name exactly, which SetProperty depends on at the end of
            // this method.
            var userSettingKeys = new[]
            {
                "DefaultRestartTime","DefaultRestartDistance","DefaultRestartInterval","DefaultRestartIntervalOffset","DefaultTimeFilter",
                "DefaultSmsTimeFilter","DefaultDistanceFilter","DefaultSpeedFilter","DefaultMotion","DefaultDirectionFilter",
                "DefaultDirectionThreshold",
                "MaxRestartTime","MinRestartTime","MaxRestartDistance","MinRestartDistance","MaxRestartInterval",
                "MinRestartInterval","MaxTimeFilter","MinTimeFilter","MaxSmsTimeFilter","MinSmsTimeFilter","MaxDistanceFilter",
                "MinDistanceFilter","MaxSpeedFilter","MinSpeedFilter","MaxDirectionFilter","MinDirectionFilter","MaxDirectionThreshold",
                "MinDirectionThreshold"
            };

            // With no user, settings are read for user ID 0, which serves as the global scope.
            int iUserId = gu != null ? gu.ID : 0;
            UserSettings welmeRelUserSettings = new UserSettings();
            welmeRelUserSettings.LoadByKey(Settings.WelmeRelServerNamespace, iUserId, userSettingKeys);

            if (gu != null)
            {
                //user specific
                WelmeRel.Tracks.TrackRecorder tr = gu.LifeTrackRecorder;
                // On this path the values come from the user's live recorder, and any loaded
                // Default settings are ignored.
                recorderBag.RestartTime = tr.RestartTime;
                recorderBag.RestartDistance = tr.RestartDistance;
                recorderBag.RestartInterval = tr.RestartInterval;
                recorderBag.RestartIntervalOffset = tr.RestartIntervalOffset;
                recorderBag.TimeFilter = tr.TimeFilter;
                recorderBag.SmsTimeFilter = tr.SmsTimeFilter;
                recorderBag.DistanceFilter = tr.DistanceFilter;
                recorderBag.SpeedFilter = tr.SpeedFilter;
                recorderBag.Motion = tr.Motion;
                recorderBag.DirectionFilter = tr.DirectionFilter;
                recorderBag.DirectionThreshold = tr.DirectionThreshold;
            }
            else
            {
                //global
                double dblDefaultOffset = 0;
                // When the time-zone option is on, the session locale's current UTC offset is
                // used. The (int) cast applies to the offset before it is negated.
                if(WelmeRel.Tracks.TrackRecorder.UseTimeZoneTrackOffset)
                {
                    var curLocale = Privitix.Directory.Session.CurrentSession.Locale;
                    var offset = curLocale.TimeZone.GetUTCOffset(DateTime.UtcNow);
                    dblDefaultOffset = (int) offset*-1;
                }
                else
                {
                    //get our offset
                    DateTime dtLocalTime = DateTime.Now;
                    DateTime dtUniversalTime = dtLocalTime.ToUniversalTime();
                    // Truncating the UTC time to whole seconds leaves a sub-second gap in the
                    // difference, which the rounding below absorbs.
                    dtUniversalTime = new DateTime(dtUniversalTime.Year, dtUniversalTime.Month, dtUniversalTime.Day,
                                                          dtUniversalTime.Hour, dtUniversalTime.Minute,
                                                          dtUniversalTime.Second);
                    TimeSpan timeDifference = dtLocalTime - dtUniversalTime;
                    // Worked example: at UTC+2 the difference is about 7200 seconds, 7200/3600
                    // rounds to 2, and 2*3600 negated gives -7200.
                    double dblRawOffset = -(int) Math.Round(timeDifference.TotalSeconds/3600)*3600;
                    // The computed offset is only the fallback. A stored
                    // DefaultRestartIntervalOffset setting takes precedence over it.
                    dblDefaultOffset = (double)welmeRelUserSettings.GetValue("DefaultRestartIntervalOffset", null, typeof (double), dblRawOffset);
                }

                // Each stored Default setting takes priority, and the literal after typeof is used
                // only when that setting is absent.
                recorderBag.RestartTime = (double)welmeRelUserSettings.GetValue("DefaultRestartTime", null, typeof(double), 86400d);
                recorderBag.RestartDistance = (double)welmeRelUserSettings.GetValue("DefaultRestartDistance", null, typeof(double), 0d);
                recorderBag.RestartInterval = (double)welmeRelUserSettings.GetValue("DefaultRestartInterval", null, typeof(double), 86400d);
                recorderBag.RestartIntervalOffset = dblDefaultOffset;

                recorderBag.TimeFilter = (double)welmeRelUserSettings.GetValue("DefaultTimeFilter", null, typeof(double), 60d);
                recorderBag.SmsTimeFilter = (double)welmeRelUserSettings.GetValue("DefaultSmsTimeFilter", null, typeof(double), 900d);
                recorderBag.DistanceFilter = (double)welmeRelUserSettings.GetValue("DefaultDistanceFilter", null, typeof(double), 500d);
                recorderBag.SpeedFilter = (double)welmeRelUserSettings.GetValue("DefaultSpeedFilter", null, typeof(double), 0d);
                recorderBag.Motion = (bool)welmeRelUserSettings.GetValue("DefaultMotion", null, typeof(bool), false);
                recorderBag.DirectionFilter = (double)welmeRelUserSettings.GetValue("DefaultDirectionFilter", null, typeof (double), 40d);
                recorderBag.DirectionThreshold = (double)welmeRelUserSettings.GetValue("DefaultDirectionThreshold", null, typeof (double), 10d);
            }

            // This runs on both paths and copies every loaded non-default setting onto the bag by
            // name, filling the Max and Min bounds.
            foreach (SettingsItem setting in welmeRelUserSettings)
            {
                // The test is a case-sensitive substring match, so any key containing "Default"
                // anywhere is skipped.
                if (setting.key.Contains("Default")) //we dont want to return the default values
                    continue;
                recorderBag.SetProperty(setting.key, setting.value);
            }
            return recorderBag;
        }

        private static string m_GetMarker(GateUser gu)
        {
            //lets start by looking for the marker
            string strMarker = string.Empty;
            Privitix.Directory.UserAttributeReader attributeReader = new Privitix.Directory.UserAttributeReader();
            // Takes the first attribute named exactly "MarkerColor". A missing or empty value
            // falls back to "000000".
            foreach (var item in attributeReader.GetAttributesByUser<string>(gu.ID))
            {
                if (item.Name.Equals("MarkerColor"))
                {
                    strMarker = item.Value;
                    break;
                }
            }
            return !String.IsNullOrEmpty(strMarker) ? strMarker : "000000";
        }

        private static int m_GetMarkerIconID(GateUser gu)
        {
            var markerIconID = 0;
            Privitix.Directory.UserAttributeReader attributeReader = new Privitix.Directory.UserAttributeReader();
            // Takes the first attribute named exactly "MarkerIconID". When there is none, the icon
            // ID is 0.
            foreach (var item in attributeReader.GetAttributesByUser<int>(gu.ID))
            {
                if (item.Name.Equals("MarkerIconID"))
                {
                    markerIconID = item.Value;
                    break;
                }
            }
            return markerIconID;
        }

        private static double? m_GetExpectedFuelConsumption(GateUser gu)
        {
            //lets start by looking for the fuel consumption
            Privitix.Directory.UserAttributeReader attributeReader = new Privitix.Directory.UserAttributeReader();
            // Returns null rather than 0 when the attribute is absent, so "not set" stays distinct
            // from a consumption of zero.
            foreach (var item in attributeReader.GetAttributesByUser<double>(gu.ID))
            {
                if (item.Name.Equals("ExpectedFuelConsumption"))
                {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one entry per designer item. The first pass turns the user's stored values into
        /// entries, and the second adds every designer item the user has no value for. The
        /// dictionary serves only as a set of designer item IDs already handled.
        /// </summary>
        private static List<CustomFieldTemplateItemBag> m_GetCustomFields(int iCustomFieldTemplate, GateUser gu, int iApplicationID)
        {
            List<CustomFieldTemplateItemBag> customFieldValues = new List<CustomFieldTemplateItemBag>();
            Dictionary<int,int> dictCustomFieldDesignerItemIDs = new Dictionary<int, int>();
            CustomFieldManager customFieldManager = new UserCustomFieldManager(iApplicationID);
            foreach (CustomFieldValueBag customFieldValue in customFieldManager.GetValuesByObjectId(gu.ID, true))
            {
                CustomFieldTemplateItemWriter templateItem = customFieldManager.GetTemplateItem(customFieldValue.TemplateItemID);
                CustomFieldDesignerItemWriter designerItem = customFieldManager.GetDesignerItem(templateItem.DesignerItemID);
                // An entry is checked when its template item belongs to the template resolved in
                // Create.
                bool isChecked = templateItem.TemplateID == iCustomFieldTemplate;
                // If several stored values map to the same designer item, only the first one
                // becomes an entry.
                if (!dictCustomFieldDesignerItemIDs.ContainsKey(designerItem.ID))
                {
                    dictCustomFieldDesignerItemIDs.Add(designerItem.ID, designerItem.ID);
                    var strValue = customFieldValue.Value;
                    // For list fields, the value is prefixed with the designer item's default
                    // value and the marker "SelectedItem<". For example, default "X" and value "Y"
                    // give "XSelectedItem<Y".
                    if (designerItem.Type == "List")
                        strValue = designerItem.DefaultValue + "SelectedItem<" + strValue;
                    // Entries built from stored values get a template ID of 0 in the third
                    // argument.
                    customFieldValues.Add( new CustomFieldTemplateItemBag( templateItem.ID, designerItem.ID,0,designerItem.Type,designerItem.Label,strValue,isChecked, templateItem.Required));
                }

            }
            foreach (CustomFieldDesignerItemBag customFieldDesignerItemBag in customFieldManager.GetDesignerItems())
            {
                // Only designer items that no stored value already covered reach this point.
                if (!dictCustomFieldDesignerItemIDs.ContainsKey(customFieldDesignerItemBag.ID))
                {
                    dictCustomFieldDesignerItemIDs.Add(customFieldDesignerItemBag.ID, customFieldDesignerItemBag.ID);
                    CustomFieldTemplateItemWriter templateItem = customFieldManager.GetTemplateItemByDesignerId(customFieldDesignerItemBag.ID);
                    // A template item ID above 0 means the designer item has a template item. Its
                    // default value, visibility and required flag are then used.
                    if (templateItem.ID > 0)
                    {
                        customFieldValues.Add(new CustomFieldTemplateItemBag(templateItem.ID,                          customFieldDesignerItemBag.ID,
                                                                             templateItem.TemplateID,
                                                                             customFieldDesignerItemBag.Type, customFieldDesignerItemBag.Label, templateItem.DefaultValue, templateItem.Visible, templateItem.Required));
                    }else
                    {
                        // When there is no template item, a placeholder entry is added with ID 0,
                        // the designer default value, unchecked and not required.
                        customFieldValues.Add(new CustomFieldTemplateItemBag(0, customFieldDesignerItemBag.ID,
                                                                             0,
                                                                             customFieldDesignerItemBag.Type, customFieldDesignerItemBag.Label, customFieldDesignerItemBag.DefaultValue, false, false));
                    }
                }
            }
            return customFieldValues;
        }

        /// <summary>
        /// Builds a disabled placeholder for an accumulator type. Its ID is 0, its times are set to
        /// now, and its settings are empty.
        /// </summary>
        private static AccumulatorBag m_GetAccumulatorBag(WelmeRel.Online.Accumulator.AccumulatorType accType)
        {
            var accBag = new AccumulatorBag();
            accBag.ID = 0;
            accBag.Type = new AccumulatorTypeBag(accType);
            accBag.Enabled = false;
            accBag.CurrentValueTime = DateTime.UtcNow;
            accBag.LatestEntryTime = DateTime.UtcNow;
            accBag.Settings = new Dictionary<string, object>();
            return accBag;
        }

        /// <summary>
        /// Returns the user's live accumulator of this type, enabled and carrying its current value
        /// and latest user correction. When the user has none of this type, it returns the disabled
        /// placeholder.
        /// </summary>
        private static AccumulatorBag m_GetAccumulatorBag(GateUser gu, WelmeRel.Online.Accumulator.AccumulatorType accType)
        {
            var accManager = new WelmeRel.Online.Accumulator.AccumulatorManager();
            // The user's accumulators are loaded again on every call, once for each accumulator
            // type, and the one matching this type's ID is picked.
            accManager.LoadByUserID(gu.ID);
            var accInst = accManager.GetAccumulator(accType.ID);
            if (accInst == null)
            {
                return m_GetAccumulatorBag(accType);
            }
            else
            {
                WelmeRel.Online.Accumulator.AccumulatorDataReader accDataReader = new WelmeRel.Online.Accumulator.AccumulatorDataReader();
                // The latest entry is the most recent user correction before the current time.
                var accLatest = accDataReader.GetPreviousCorrection(accInst.ID, DateTime.UtcNow, WelmeRel.Online.Accumulator.CorrectionKind.User);
                var accCurrent = accInst.GetCurrentData();
                var accBag = new AccumulatorBag();
                accBag.ID = accInst.ID;
                accBag.Type = new AccumulatorTypeBag(accType);
                accBag.Enabled = true;
                accBag.CurrentValue = accCurrent.Value;
                accBag.CurrentValueTime = accCurrent.TimeStamp;
                accBag.LatestEntry = accLatest.Value;
                accBag.LatestEntryTime = accLatest.TimeStamp;
                accBag.Settings = new Dictionary<string, object>();
                // Settings are copied into a new dictionary. If a key appears twice, the later
                // value overwrites the earlier one.
                foreach (var setting in accInst.Settings.Items) {
                    accBag.Settings[setting.Key] = setting.Value;
                }
                return accBag;
            }
        }
    }
}
