using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI.WebControls;

using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Geo.Geocoding;
using Privitix.Localization;
using Privitix.Web.UI;
using WelmeRel.Online.PluginableSettings;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    /// <summary>
    /// Edits the localization of an application, or of the site when the application is null: language,
    /// measurement table, time zone, culture, paper size, map language, geocoder (the site's default
    /// geocoder) with its language key and address format template, and the settings of the localization
    /// plugins (LocalizationSettingsPlugin controls, loaded into PlaceHolderPluginable). In batch mode
    /// (InitBatch) each field has an "update" checkbox and the Update* properties tell which fields to apply.
    /// </summary>
    public partial class LocalizationControl : UserControlBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised when a value is changed, so the host can ask for a save.
        /// </summary>
        public event EventHandler RequiresSave;

        /// <summary>
        /// Plugin controls are added on every request during init, so their posted values and events are restored.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            foreach (LocalizationSettingsPlugin pluginSetting in LocalizationSettingsPlugin.GetPlugins())
            {
                System.Web.UI.Control control = LoadControl(pluginSetting.VirtualASCXFilePath);
                // The ID comes from the type name with dots replaced, so "A.B.Ctl" becomes
                // "A_B_Ctl". It is the same on every request, which lets view state and posted
                // values find the control again.
                control.ID = control.GetType().FullName.Replace(".", "_");
                PlaceHolderPluginable.Controls.Add(control);
            }
        }

        /// <summary>
        /// Fills the lists and selects the stored values of the application (null: of the site).
        /// </summary>
        public void InitControl(Application app)
        {
            // A null application gives ID 0, and any ID of 0 or less means the site.
            int iApplicationID = app == null ? 0 : app.ID;
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            LanguageManager langManager = new LanguageManager(strLangPath);
            Language language = iApplicationID > 0 ? langManager.GetApplicationResource(iApplicationID) : langManager.GetSiteResource();
            DropDownListLanguage.Items.Clear();
            foreach (Language lang in langManager.GetResources())
            {
                DropDownListLanguage.Items.Add(new ListItem(lang.DisplayName, lang.Name));
            }
            // A null or unknown stored value leaves nothing selected, and the list then reports
            // its first item.
            m_Select(DropDownListLanguage, language == null ? null : language.Name);

            MeasurementManager measurementManager = new MeasurementManager(strLangPath);
            MeasurementTable measurement = iApplicationID > 0 ? measurementManager.GetApplicationResource(iApplicationID) : measurementManager.GetSiteResource();
            DropDownListMeasurement.Items.Clear();
            foreach (MeasurementTable table in measurementManager.GetResources())
            {
                DropDownListMeasurement.Items.Add(new ListItem(table.DisplayName, table.Name));
            }
            m_Select(DropDownListMeasurement, measurement == null ? null : measurement.Name);

            TimeZoneManager timeZoneManager = new TimeZoneManager();
            Privitix.Localization.TimeZone timeZone = iApplicationID > 0 ? timeZoneManager.GetApplicationResource(iApplicationID) : timeZoneManager.GetSiteResource();
            List<Privitix.Localization.TimeZone> lstZones = new List<Privitix.Localization.TimeZone>(timeZoneManager.GetResources());
            // The invariant culture keeps the sort order the same whatever the request culture is.
            lstZones.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            DropDownListTimeZone.Items.Clear();
            foreach (Privitix.Localization.TimeZone zone in lstZones)
            {
                DropDownListTimeZone.Items.Add(new ListItem(zone.Name, zone.Name));
            }
            m_Select(DropDownListTimeZone, timeZone == null ? null : timeZone.Name);

            Settings settings = m_GetSettings(iApplicationID);

            List<CultureInfo> lstCultures = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
            lstCultures.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            DropDownListCulture.Items.Clear();
            // The empty first item means "not set"; Save stores it as null.
            DropDownListCulture.Items.Add(new ListItem(string.Empty, string.Empty));
            foreach (CultureInfo culture in lstCultures)
            {
                DropDownListCulture.Items.Add(new ListItem(culture.Name + " - " + culture.EnglishName, culture.Name));
            }
            m_Select(DropDownListCulture, settings.GetValue(Privitix.Localization.SettingsKeys.CULTURE) as string);

            DropDownListPaperSize.Items.Clear();
            DropDownListPaperSize.Items.Add(new ListItem(string.Empty, string.Empty));
            // The enum names are both the text and the value, so the stored paper size matches
            // through ToString.
            foreach (string strSize in Enum.GetNames(typeof(PageSize)))
            {
                DropDownListPaperSize.Items.Add(new ListItem(strSize, strSize));
            }
            object oPaperSize = settings.GetValue(Privitix.Localization.SettingsKeys.PAPER_SIZE);
            m_Select(DropDownListPaperSize, oPaperSize == null ? null : oPaperSize.ToString());

            TextBoxMapLanguage.Text = settings.GetValue(Privitix.Localization.SettingsKeys.MAP_LANGUAGE) as string ?? string.Empty;

            GeocoderReader geocoderReader = new GeocoderReader();
            int iGeocoderID = 0;
            if (iApplicationID > 0)
            {
                // An application uses the first geocoder linked to it, or 0 when none is linked.
                List<Geocoder> lstAppGeocoders = geocoderReader.GetByApplicationId(iApplicationID);
                iGeocoderID = lstAppGeocoders != null && lstAppGeocoders.Count > 0 ? lstAppGeocoders[0].ID : 0;
            }
            else
            {
                // The site default is read as an int, and 0 when none is stored.
                iGeocoderID = (int)settings.GetValue(Privitix.Geo.Geocoding.SettingsKeys.DEFAULT_GEOCODER, null, typeof(int), 0);
            }
            DropDownListGeocoder.Items.Clear();
            // Value "0" means no geocoder, and GeocoderID reads it back as 0.
            DropDownListGeocoder.Items.Add(new ListItem(string.Empty, "0"));
            foreach (Geocoder geocoder in geocoderReader.GetAll())
            {
                DropDownListGeocoder.Items.Add(new ListItem(geocoder.Name, geocoder.ID.ToString()));
            }
            m_Select(DropDownListGeocoder, iGeocoderID.ToString());

            GeocoderFactory geocoderFactory = new GeocoderFactory();
            TextBoxGeocoderLanguageKey.Text = iApplicationID > 0 ? geocoderFactory.GetApplicationGeocoderLanguageKey(iApplicationID) : geocoderFactory.GetSiteGeocoderLanguageKey();
            TextBoxGeocoderAddressFormatTemplate.Text = iApplicationID > 0 ? geocoderFactory.GetApplicationGeocoderAddressFormatTemplate(iApplicationID) : geocoderFactory.GetSiteGeocoderAddressFormatTemplate();

            // Each plugin loads its values from the application's settings, or from the site's
            // when the ID is 0.
            foreach (ISettingControlPlugin control in GetPluginControls())
            {
                SettingsPlugin pluginSettings = control.CreateSettings();
                if (iApplicationID > 0)
                    pluginSettings.Load(SettingsManager.GetApplicationSettings(iApplicationID));
                else
                    pluginSettings.Load((Settings)SettingsManager.GetSiteSettings());
                control.InitControl(pluginSettings);
            }
        }

        /// <summary>
        /// Shows the per-field "update" checkboxes used when several applications are edited at once.
        /// </summary>
        public void InitBatch()
        {
            cbUpdateLanguage.Visible = true;
            cbUpdateMeasurement.Visible = true;
            cbUpdateTimeZone.Visible = true;
            cbUpdateCulture.Visible = true;
            cbUpdatePaperSize.Visible = true;
            cbUpdateMapLanguage.Visible = true;
            cbUpdateGeocoder.Visible = true;
            cbUpdateGeocoderLanguageKey.Visible = true;
            cbUpdateGeocoderAddressFormatTemplate.Visible = true;

            foreach (ISettingControlPlugin control in GetPluginControls())
            {
                control.InitBatch();
            }
        }

        /// <summary>
        /// The batch properties of all plugins in placeholder order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetBatchPluginProperties()
        {
            // This runs lazily: the plugins are read only while the result is enumerated.
            foreach (ISettingControlPlugin control in GetPluginControls())
            {
                foreach (KeyValuePair<string, object> pair in control.GetSettings().GetBatchProperties())
                {
                    yield return pair;
                }
            }
        }

        /// <summary>
        /// Stores the values for the application (null: for the site). Empty culture, paper size and map
        /// language clear the stored value; an empty geocoder language key or address template is not stored.
        /// </summary>
        public void Save(Application app)
        {
            int iApplicationID = app == null ? 0 : app.ID;
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            LanguageManager langManager = new LanguageManager(strLangPath);
            // An unknown or empty name gives null and keeps the stored language. Measurement and
            // time zone follow the same rule.
            Language language = langManager.GetResource(this.Language);
            if (language != null)
            {
                if (iApplicationID > 0)
                    langManager.SetApplicationResource(language, iApplicationID);
                else
                    langManager.SetSiteResource(language);
            }

            MeasurementManager measurementManager = new MeasurementManager(strLangPath);
            MeasurementTable measurement = measurementManager.GetResource(this.Measurement);
            if (measurement != null)
            {
                if (iApplicationID > 0)
                    measurementManager.SetApplicationResource(measurement, iApplicationID);
                else
                    measurementManager.SetSiteResource(measurement);
            }

            TimeZoneManager timeZoneManager = new TimeZoneManager();
            Privitix.Localization.TimeZone timeZone = timeZoneManager.GetResource(this.TimeZone);
            if (timeZone != null)
            {
                if (iApplicationID > 0)
                    timeZoneManager.SetApplicationResource(timeZone, iApplicationID);
                else
                    timeZoneManager.SetSiteResource(timeZone);
            }

            // This is a fresh instance; the plugins write into it too, and one Update stores
            // everything.
            Settings settings = m_GetSettings(iApplicationID);
            settings.SetValue(Privitix.Localization.SettingsKeys.CULTURE, m_NullIfEmpty(this.Culture));
            settings.SetValue(Privitix.Localization.SettingsKeys.PAPER_SIZE, m_NullIfEmpty(this.PaperSize));
            settings.SetValue(Privitix.Localization.SettingsKeys.MAP_LANGUAGE, m_NullIfEmpty(this.MapLanguage));
            // Only the site stores a default geocoder here. An application's geocoder is set
            // through the geocoders' ApplicationIds after the update.
            if (iApplicationID <= 0)
            {
                settings.SetValue(Privitix.Geo.Geocoding.SettingsKeys.DEFAULT_GEOCODER, this.GeocoderID);
            }
            foreach (ISettingControlPlugin control in GetPluginControls())
            {
                if (iApplicationID > 0)
                    control.GetSettings().Save((ApplicationSettings)settings);
                else
                    control.GetSettings().Save(settings);
            }
            // The caches are reset only after Update, so they reload the stored values.
            settings.Update();
            if (iApplicationID > 0)
            {
                SettingsManager.ResetApplicationCache(iApplicationID);
                m_SetApplicationGeocoder(iApplicationID, this.GeocoderID);
            }
            else
            {
                SettingsManager.ResetSiteSettingsCache();
            }
            LocaleFactory.ClearCache();

            GeocoderFactory geocoderFactory = new GeocoderFactory();
            // An empty key keeps the stored one, so it cannot be cleared from this control. The
            // same holds for the address template.
            if (!string.IsNullOrEmpty(this.GeocoderLanguageKey))
            {
                if (iApplicationID > 0)
                    geocoderFactory.SetApplicationGeocoderLanguageKey(iApplicationID, this.GeocoderLanguageKey);
                else
                    geocoderFactory.SetSiteGeocoderLanguageKey(this.GeocoderLanguageKey);
            }
            if (!string.IsNullOrEmpty(this.GeocoderAddressFormatTemplate))
            {
                if (iApplicationID > 0)
                    geocoderFactory.SetApplicationGeocoderAddressFormatTemplate(iApplicationID, this.GeocoderAddressFormatTemplate);
                else
                    geocoderFactory.SetSiteGeocoderAddressFormatTemplate(this.GeocoderAddressFormatTemplate);
            }

            m_nlog.Info("Saved localization of {0}", iApplicationID > 0 ? "application " + iApplicationID : "the site");
        }

        #region Values

        public string Language { get { return DropDownListLanguage.SelectedValue; } }
        public string Measurement { get { return DropDownListMeasurement.SelectedValue; } }
        public string TimeZone { get { return DropDownListTimeZone.SelectedValue; } }
        public string Culture { get { return DropDownListCulture.SelectedValue; } }
        public string PaperSize { get { return DropDownListPaperSize.SelectedValue; } }
        /// <summary>
        /// The text is trimmed, so whitespace alone counts as empty and clears the stored value.
        /// </summary>
        public string MapLanguage { get { return TextBoxMapLanguage.Text.Trim(); } }
        public int GeocoderID { get { return Convert.ToInt32(DropDownListGeocoder.SelectedValue); } }
        public string GeocoderLanguageKey { get { return TextBoxGeocoderLanguageKey.Text.Trim(); } }
        public string GeocoderAddressFormatTemplate { get { return TextBoxGeocoderAddressFormatTemplate.Text.Trim(); } }

        public bool UpdateLanguage { get { return cbUpdateLanguage.Checked; } }
        public bool UpdateMeasurement { get { return cbUpdateMeasurement.Checked; } }
        public bool UpdateTimeZone { get { return cbUpdateTimeZone.Checked; } }
        public bool UpdateCulture { get { return cbUpdateCulture.Checked; } }
        public bool UpdatePaperSize { get { return cbUpdatePaperSize.Checked; } }
        public bool UpdateMapLanguage { get { return cbUpdateMapLanguage.Checked; } }
        public bool UpdateGeocoder { get { return cbUpdateGeocoder.Checked; } }
        public bool UpdateGeocoderLanguageKey { get { return cbUpdateGeocoderLanguageKey.Checked; } }
        public bool UpdateGeocoderAddressFormatTemplate { get { return cbUpdateGeocoderAddressFormatTemplate.Checked; } }

        #endregion

        /// <summary>
        /// Every list and text box reports its change here (AutoPostBack / OnTextChanged in the markup).
        /// </summary>
        protected void Value_Changed(object sender, EventArgs e)
        {
            // RequiresSave is null when nothing has subscribed.
            if (RequiresSave != null)
            {
                RequiresSave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only the placeholder children that implement ISettingControlPlugin.
        /// </summary>
        protected IEnumerable<ISettingControlPlugin> GetPluginControls()
        {
            foreach (System.Web.UI.Control control in PlaceHolderPluginable.Controls)
            {
                ISettingControlPlugin pluginSettings = control as ISettingControlPlugin;
                if (pluginSettings != null)
                    yield return pluginSettings;
            }
        }

        /// <summary>
        /// The application's settings or the site's, loaded fresh for writing.
        /// </summary>
        private static Settings m_GetSettings(int iApplicationID)
        {
            if (iApplicationID > 0)
            {
                ApplicationSettings appSettings = new ApplicationSettings();
                appSettings.LoadByNamespaceAndAppID(Privitix.Directory.Settings.WelmeRelServerNamespace, iApplicationID);
                return appSettings;
            }
            SiteSettings siteSettings = new SiteSettings();
            siteSettings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            return siteSettings;
        }

        /// <summary>
        /// Moves the application from the geocoder it used to the chosen one (0: none).
        /// </summary>
        private static void m_SetApplicationGeocoder(int iApplicationID, int iGeocoderID)
        {
            // A null list from the reader is treated as no geocoders.
            List<Geocoder> lstCurrent = new GeocoderReader().GetByApplicationId(iApplicationID) ?? new List<Geocoder>();
            foreach (Geocoder geocoder in lstCurrent)
            {
                // The application is unlinked from every geocoder except the chosen one.
                if (geocoder.ID != iGeocoderID)
                {
                    GeocoderWriter writer = new GeocoderWriter();
                    writer.LoadByID(geocoder.ID);
                    writer.ApplicationIds.Remove(iApplicationID);
                    writer.Update();
                }
            }
            // A geocoder is linked only if not linked already, so its ID never appears twice. With
            // links {3, 5}: choosing 5 unlinks 3 and adds nothing; choosing 0 unlinks both.
            if (iGeocoderID > 0 && !lstCurrent.Exists(g => g.ID == iGeocoderID))
            {
                GeocoderWriter writer = new GeocoderWriter();
                writer.LoadByID(iGeocoderID);
                writer.ApplicationIds.Add(iApplicationID);
                writer.Update();
            }
        }

        private static void m_Select(DropDownList list, string strValue)
        {
            // FindByValue is not called with null, and an unknown value selects nothing.
            ListItem item = strValue == null ? null : list.Items.FindByValue(strValue);
            list.ClearSelection();
            if (item != null)
            {
                item.Selected = true;
            }
        }

        private static string m_NullIfEmpty(string strValue)
        {
            // Empty becomes null, so SetValue clears the stored value instead of storing "".
            return string.IsNullOrEmpty(strValue) ? null : strValue;
        }
    }
}
