using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Geo.Geocoding;
using Privitix.Localization;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using Privitix.Templating;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.PluginableSettings;
using WelmeRel.Online.Quota;
using NLog;

namespace WelmeRel.Online.Batch.Command
{
    /// <summary>
    /// Executes "_BatchEditApplication" (built by BatchEditApplicationCmdBuilder, queued on the batch
    /// command device): applies one operation to every listed application the session may edit.
    /// Properties: the "key=value" properties of SiteAdmin's batch page (application fields, localization,
    /// auto logout, quotas; the rest goes to the quota and localization settings plugins). EnableFeatures /
    /// DisableFeatures: the "privilegeID_checked[_objectID]" features saved into each application's master
    /// role (and from it into its other roles). Synchronize: the template application merged into each one.
    /// </summary>
    [Loadable(Installable = true)]
    public class BatchEditApplicationCmdExe : OutgoingSystemCmd
    {
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();

        private Operation m_operation = Operation.Unknown;
        private List<int> m_lstApplicationIDs = new List<int>();
        private List<KeyValuePair<string, string>> m_lstProperties = new List<KeyValuePair<string, string>>();
        private List<string> m_lstFeatures = new List<string>();
        private int m_iTemplateID = 0;

        public override string Name
        {
            get { return "_BatchEditApplication"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceSync; }
        }

        protected string BaseUrl { get; set; }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);

                if (frVal.IsName("Operation"))
                    m_operation = (Operation)Enum.Parse(typeof(Operation), frVal.Value);
                else if (frVal.IsName("Application"))
                    m_lstApplicationIDs.Add(Convert.ToInt32(frVal.Value, CultureInfo.InvariantCulture));
                else if (frVal.IsName("BaseUrl"))
                    BaseUrl = frVal.Value;
                else if (frVal.IsName("Property"))
                {
                    // The property is split at the first '=', so "LogoutURL=a=b" gives key
                    // "LogoutURL" and value "a=b". A property with no '=' or with an empty key
                    // (separator at 0) is dropped.
                    string strProperty = frVal.Value ?? string.Empty;
                    int iSeparator = strProperty.IndexOf('=');
                    if (iSeparator > 0)
                        m_lstProperties.Add(new KeyValuePair<string, string>(strProperty.Substring(0, iSeparator), strProperty.Substring(iSeparator + 1)));
                }
                else if (frVal.IsName("Feature"))
                    m_lstFeatures.Add(frVal.Value);
                else if (frVal.IsName("Template"))
                    m_iTemplateID = Convert.ToInt32(frVal.Value, CultureInfo.InvariantCulture);
            }
        }

        public override void Commit()
        {
            try
            {
                // The session-wide privilege is checked once, then each application's tagged
                // privilege inside the loop.
                AssertApplicationPrivileges(new[] { "_EditApplication" });

                foreach (int iApplicationID in m_lstApplicationIDs)
                {
                    // The application is loaded before its check because the check needs its
                    // BOType.
                    Application app = (Application)Application.CreateBoItem("applications", "application_id", iApplicationID);
                    ApplicationTagManager.AssertTaggedApplicationPrivilege("_EditApplication", iApplicationID, app.BOType);

                    // The first failure ends the loop. Applications handled before it keep their
                    // changes.
                    switch (m_operation)
                    {
                        case Operation.Properties:
                            m_UpdateProperties(app);
                            break;
                        case Operation.EnableFeatures:
                        case Operation.DisableFeatures:
                            m_UpdateFeatures(app);
                            break;
                        case Operation.Synchronize:
                            // The template is reloaded for every application in the list.
                            Application template = (Application)Application.CreateBoItem("applications", "application_id", m_iTemplateID);
                            new TemplateManager().Merge(template, app, Guid.Empty);
                            break;
                        default:
                            throw new ArgumentException("Unknown batch operation " + m_operation);
                    }

                    // Caches are reset after every operation, Properties included, so the new
                    // settings are read on the next access.
                    SettingsManager.ResetApplicationCache(iApplicationID);
                    new SettingsManager.SettingsManagerMirrorer().TriggerResetApplicationCache(iApplicationID);

                    // Property edits change no privileges, so users stay connected and
                    // AuthenticationManager is not cleared for them.
                    if (m_operation != Operation.Properties)
                    {
                        // The application's users reconnect so their sessions pick up the new privileges.
                        WelmeRelClientDirect cmdclient = new WelmeRelClientDirect();
                        cmdclient.Connect(Session.CurrentSession.User as GateUser);
                        cmdclient.CmdToServer(new DisconnectDeviceCmdBuilder(iApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));
                        cmdclient.Disconnect();
                    }
                    m_nlog.Info("{0}: {1} applied to application {2}", Name, m_operation, iApplicationID);
                }

                if (m_operation != Operation.Properties)
                {
                    // Cleared once after all applications rather than per application.
                    AuthenticationManager.Clear();
                }
                // Cleared for every operation because Properties may change language, measurement
                // or time zone.
                LocaleFactory.ClearCache();

                base.Commit();
            }
            catch (Exception e)
            {
                string strError = string.Format("Could not update the applications. {0}", e.Message);
                m_nlog.ErrorException(strError, e);
                // Every failure, authorization ones included, is rethrown as QueueFatalError with
                // the message prefixed.
                throw new QueueFatalError(strError, e);
            }
        }

        /// <summary>
        /// Applies the properties of SiteAdmin's batch page to the application.
        /// </summary>
        private void m_UpdateProperties(Application app)
        {
            ApplicationSettings appSettings = new ApplicationSettings();
            appSettings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, app.ID);
            Dictionary<string, object> dicPluginProperties = new Dictionary<string, object>();
            // The application row is saved only when one of its own fields changed; appSettings is
            // saved in every case.
            bool bApplicationChanged = false;
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            foreach (KeyValuePair<string, string> property in m_lstProperties)
            {
                string strValue = property.Value;
                switch (property.Key)
                {
                    case "Expire":
                        // The value is in ticks and read as UTC, e.g. "864000000000" is 0001-01-02
                        // 00:00 UTC.
                        app.Expire = new DateTime(Convert.ToInt64(strValue, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                        bApplicationChanged = true;
                        break;
                    case "MaxUsers":
                        app.MaxUsers = Convert.ToInt32(strValue, CultureInfo.InvariantCulture);
                        bApplicationChanged = true;
                        break;
                    case "PasswordExpiresDays":
                        app.PasswordExpireDays = Convert.ToInt32(strValue, CultureInfo.InvariantCulture);
                        bApplicationChanged = true;
                        break;
                    case "LogoutURL":
                        // Free-text settings turn an empty value into null. LiveData and the limit
                        // reset values are stored as given.
                        appSettings.SetValue(Privitix.Web.Application.SettingsKeys.URL_LOGOUT, m_NullIfEmpty(strValue));
                        break;
                    case "LiveData":
                        appSettings.SetValue(Privitix.Web.Application.SettingsKeys.LIVE_DATA, strValue);
                        break;
                    case "OverrideLiveData":
                        // Only true has an effect; false leaves the users' own LIVE_DATA values in
                        // place.
                        if (Convert.ToBoolean(strValue, CultureInfo.InvariantCulture))
                        {
                            // Users fall back to the application value, as on SiteAdmin's application editor.
                            UserSettings userSettings = new UserSettings();
                            userSettings.LoadByValueNameAndNamespace(Privitix.Web.Application.SettingsKeys.LIVE_DATA, Settings.WelmeRelServerNamespace);
                            userSettings.RemoveValues(Privitix.Web.Application.SettingsKeys.LIVE_DATA);
                            userSettings.Update();
                        }
                        break;
                    case "Language":
                        LanguageManager langManager = new LanguageManager(strLangPath);
                        Language language = langManager.GetResource(strValue);
                        // A name that doesn't resolve is ignored without an error, here and for
                        // Measurement and TimeZone.
                        if (language != null)
                            langManager.SetApplicationResource(language, app.ID);
                        break;
                    case "Measurement":
                        MeasurementManager measurementManager = new MeasurementManager(strLangPath);
                        MeasurementTable measurement = measurementManager.GetResource(strValue);
                        if (measurement != null)
                            measurementManager.SetApplicationResource(measurement, app.ID);
                        break;
                    case "TimeZone":
                        TimeZoneManager timeZoneManager = new TimeZoneManager();
                        Privitix.Localization.TimeZone timeZone = timeZoneManager.GetResource(strValue);
                        if (timeZone != null)
                            timeZoneManager.SetApplicationResource(timeZone, app.ID);
                        break;
                    case "Culture":
                        appSettings.SetValue(Privitix.Localization.SettingsKeys.CULTURE, m_NullIfEmpty(strValue));
                        break;
                    case "PaperSize":
                        appSettings.SetValue(Privitix.Localization.SettingsKeys.PAPER_SIZE, m_NullIfEmpty(strValue));
                        break;
                    case "MapLanguage":
                        appSettings.SetValue(Privitix.Localization.SettingsKeys.MAP_LANGUAGE, m_NullIfEmpty(strValue));
                        break;
                    case "AutoLogoutInterval":
                        int iMinutes = Convert.ToInt32(strValue, CultureInfo.InvariantCulture);
                        // Zero or negative minutes store null: "0" gives null, "30" gives 30.
                        appSettings.SetValue(Privitix.Localization.SettingsKeys.AUTO_LOGOUT_INTERVAL, iMinutes > 0 ? (object)iMinutes : null);
                        break;
                    case "GeocoderID":
                        // 0 detaches the application from every geocoder.
                        m_SetGeocoder(app.ID, Convert.ToInt32(strValue, CultureInfo.InvariantCulture));
                        break;
                    case "GeocoderLanguageKey":
                        // An empty value leaves the current key unchanged, and the same holds for
                        // the address format template.
                        if (!string.IsNullOrEmpty(strValue))
                            new GeocoderFactory().SetApplicationGeocoderLanguageKey(app.ID, strValue);
                        break;
                    case "GeocoderAddressFormatTemplate":
                        if (!string.IsNullOrEmpty(strValue))
                            new GeocoderFactory().SetApplicationGeocoderAddressFormatTemplate(app.ID, strValue);
                        break;
                    case "EmailLimit":
                        appSettings.SetValue("OUTGOING_APPLICATION_EMAIL_LIMIT", Convert.ToInt32(strValue, CultureInfo.InvariantCulture));
                        break;
                    case "EmailLimitReset":
                        appSettings.SetValue("OUTGOING_APPLICATION_EMAIL_LIMIT_RESET", strValue);
                        break;
                    case "SMSLimit":
                        appSettings.SetValue("OUTGOING_APPLICATION_SMS_LIMIT", Convert.ToInt32(strValue, CultureInfo.InvariantCulture));
                        break;
                    case "SMSLimitReset":
                        appSettings.SetValue("OUTGOING_APPLICATION_SMS_LIMIT_RESET", strValue);
                        break;
                    case "QuotaEmailTo":
                        appSettings.SetValue("LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL", m_NullIfEmpty(strValue));
                        break;
                    default:
                        // A repeated unknown key keeps the last value.
                        dicPluginProperties[property.Key] = strValue;
                        break;
                }
            }

            // Every quota and localization plugin gets the same dictionary and writes into the
            // same appSettings, which is saved afterwards.
            if (dicPluginProperties.Count > 0)
            {
                foreach (QuotaSettingsPlugin plugin in QuotaSettingsPlugin.GetPlugins())
                    plugin.SaveBatchProperties(dicPluginProperties, appSettings);
                foreach (LocalizationSettingsPlugin plugin in LocalizationSettingsPlugin.GetPlugins())
                    plugin.SaveBatchProperties(dicPluginProperties, appSettings);
            }

            if (bApplicationChanged)
            {
                app.Update();
                // The user limit is checked only after the new MaxUsers value has been saved.
                app.CheckMaxUsers();
            }
            appSettings.Update();
        }

        /// <summary>
        /// Saves the features into the application's master role, which passes them on to its other roles.
        /// </summary>
        private void m_UpdateFeatures(Application app)
        {
            RoleManager roleManager = new RoleManager(app.ID, app.BOType);
            FeatureCollection features = new FeatureCollection();

            foreach (string strFeature in m_lstFeatures)
            {
                // "privilegeID_checked" for the privilege (checked empty: unchanged), "privilegeID_checked_objectID" for an object.
                string[] arrParts = strFeature.Split('_');
                Privilege priv = roleManager.GetPrivilegeByID(Convert.ToInt32(arrParts[0], CultureInfo.InvariantCulture));
                bool? bChecked = arrParts.Length > 1 && arrParts[1].Length > 0 ? (bool?)Convert.ToBoolean(arrParts[1], CultureInfo.InvariantCulture) : null;

                if (arrParts.Length > 2)
                {
                    // Objects that are not found or have an ID of 0 or less are skipped.
                    Privitix.IBORepresentation bor = roleManager.GetObjectByID(Convert.ToInt32(arrParts[2], CultureInfo.InvariantCulture), priv);
                    if (bor != null && bor.ID > 0)
                        features.Add(priv, null).AddObject(bor, bChecked ?? false);
                }
                else
                {
                    features.Add(priv, bChecked);
                }
            }

            // All features are saved in one call.
            roleManager.Save(features);
        }

        /// <summary>
        /// Moves the application from the geocoder it used to the given one (0: none).
        /// </summary>
        private static void m_SetGeocoder(int iApplicationID, int iGeocoderID)
        {
            // A null result is treated as no current geocoder.
            List<Geocoder> lstCurrent = new GeocoderReader().GetByApplicationId(iApplicationID) ?? new List<Geocoder>();
            foreach (Geocoder geocoder in lstCurrent)
            {
                // The application is removed from every geocoder except the requested one, so an
                // existing link to it is kept.
                if (geocoder.ID != iGeocoderID)
                {
                    GeocoderWriter writer = new GeocoderWriter();
                    writer.LoadByID(geocoder.ID);
                    writer.ApplicationIds.Remove(iApplicationID);
                    writer.Update();
                }
            }
            // The link is added only when it isn't already there; 0 or less means no geocoder.
            if (iGeocoderID > 0 && !lstCurrent.Exists(g => g.ID == iGeocoderID))
            {
                GeocoderWriter writer = new GeocoderWriter();
                writer.LoadByID(iGeocoderID);
                writer.ApplicationIds.Add(iApplicationID);
                writer.Update();
            }
        }

        private static string m_NullIfEmpty(string strValue)
        {
            return string.IsNullOrEmpty(strValue) ? null : strValue;
        }

        public override void Begin()
        {
        }

        public override void Rollback()
        {
        }

        /// <summary>
        /// The latest queued _BatchEditApplication command that names the application, or null.
        /// </summary>
        static public CmdQueueItemBag GetLatestItem(int iApplicationID)
        {
            var user = new GateUser();
            user.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);
            var reader = new CmdQueueItemReader();
            // NOTE: as in MergeApplicationCmdExe.GetLatestItem, the expression is applied to one
            // sentence of the command, so the latest command naming this application is found.
            return reader.GetLatestItem(user.ID, "_BatchEditApplication", "$FRVAL,Application," + iApplicationID + "%");
        }
    }
}
