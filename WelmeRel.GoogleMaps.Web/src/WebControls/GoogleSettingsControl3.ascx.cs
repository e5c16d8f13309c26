/*
 * Admin form for choosing how the site reaches Google Maps: a free API key with an optional
 * geocoding key, a premier client ID with an encrypted private key, or a retail key stored as
 * gmapretail. DoInit reads the stored site settings on the first load, picks the radio value from
 * which keys are present and fills the matching fields; SetPanel then shows only that mode's
 * panel. Saving runs ValidateFields, trims the inputs, rewrites the settings for the selected
 * mode, reloads the form through DoInit and clears local and server setting caches. The two test
 * buttons read saved settings, not the text boxes.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WelmeRel.Client;
using Privitix.Directory;
using Privitix.Web.UI;

using Privitix.Geo;
using Privitix.Geo.Geocoding.Providers;
using WelmeRel.Online.Configuration;
using Privitix.Nmea.Command;
using Privitix.Web.Map.Google;
using NLog;
using Privitix.Geo.Geocoding;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Admin settings page for the map keys. The radio value ("free", "premier" or "welmerel")
    /// decides which settings are written and which panel is shown.
    /// </summary>
    public class GoogleSettingsControl3 : UserControlBase, ILayoutContent
    {
        #region Controls
        /// <summary>
        /// Fields bound to the markup's server controls by ID; the methods below use them without
        /// null checks.
        /// </summary>
        protected Panel ErrorMessagePanel;
        protected Label LabelErrorMessage;
        protected Panel StatusMessagePanel;
        protected Label LabelStatusMessage;
        protected RadioButtonList RadioButtonListGoogleKeys;
        protected Panel PanelFreeAPIKey;
        protected TextBox TextBoxFreeKey;
        protected HtmlGenericControl spFreeKeyError;
        protected TextBox TextBoxGeocodingKey;
        protected HtmlGenericControl spGeocodeKeyError;
        protected LinkButton LinkButtonTestStandardReverseGeocode;
        protected Panel PanelPremierAPIKey;
        protected TextBox TextBoxPremierClientID;
        protected HtmlGenericControl spPremierClientIDError;
        protected TextBox TextBoxPremierPrivateKey;
        protected HtmlGenericControl spPremierPrivateKeyError;
        protected Button ButtonTestReverseGeocode;
        protected Panel PanelWelmeRelOEM;
        protected TextBox TextBoxWelmeRelOEM;
        protected Label LabelUsageTotal;
        protected Label LabelUsagePeriod;
        protected Label LabelIntervalReset;
        protected CheckBox cbUseDituGoogle;
        protected Button ButtonSaveGoogleSettings;
        #endregion

        #region Public Methods
        #region ILayoutContent implementation
        public void OnLoaded(bool bIsPostBack)
        {
            // Only the first request loads from settings; on a postback the fields keep what the
            // browser posted, which the save and radio handlers then read.
            if (!bIsPostBack)
            {
                // Initialize the form fields
                DoInit();
            }
        }
        #endregion

        #endregion

        #region Private Methods
        /// <summary>
        /// Initializes input values.
        /// </summary>
        private void DoInit()
        {
            // Every field is cleared first, so boxes of a mode that no longer applies after a save
            // come back empty instead of holding stale text.
            TextBoxFreeKey.Text = string.Empty;
            TextBoxGeocodingKey.Text = string.Empty;
            TextBoxWelmeRelOEM.Text = string.Empty;
            TextBoxPremierClientID.Text = string.Empty;
            TextBoxPremierPrivateKey.Text = string.Empty;

            // Initialize input values from Settings and Premier API Key is encoded
            var settings = new SiteSettings();
            // Save and both test buttons load this same namespace, so all of them see the same
            // keys.
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

            string mapKey = settings.GetValue("gmapkey") as string;
            string geoCodingKey = settings.GetValue("gmapgeocodingkey") as string;
            string gmappremierkey = settings.GetValue("gmappremierkey") as string;
            string gmapretail = settings.GetValue("gmapretail") as string;
            // The order sets precedence: a non-empty gmapretail wins even when gmapkey also holds
            // a key, then a premier gmapkey, and anything else, including no key at all, falls
            // back to the free mode.
            if (!string.IsNullOrEmpty(gmapretail))
            {
                // WelmeRel OEM
                TextBoxWelmeRelOEM.Text = gmapretail;
                RadioButtonListGoogleKeys.SelectedValue = "welmerel";

                // Usage figures come from RetailGeocodeUtils built from the stored service URL and
                // the retail key. Nothing here catches a failure, so it leaves DoInit; when DoInit
                // runs at the end of a save, the save handler's catch reports it.
                var retailUtil = new GoogleGeocoderProvider.RetailGeocodeUtils(settings.GetValue("WelmeRelRetailGeocodeURL") as string, gmapretail);
                GoogleGeocoderProvider.RetailUsage retailUsage = retailUtil.GetUsage();

                // The reset time is the interval timestamp plus one day, converted to the session
                // user's time zone, so a timestamp of midnight shows midnight of the following day
                // in local time.
                LabelIntervalReset.Text = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(retailUsage.IntervalTimeStamp.AddDays(1)).ToString();
                // Shown as count of limit, for example "120 of 2500".
                LabelUsagePeriod.Text = string.Format("{0} of {1}", retailUsage.RequestCountInterval, retailUsage.RequestLimitInterval);
                LabelUsageTotal.Text = retailUsage.RequestCountTotal.ToString();
            }
            else if (GMapKey.IsPremierGMapKey(mapKey))
            {
                // Premier
                TextBoxPremierClientID.Text = mapKey;
                // The stored private key is encrypted and never put back in the box; this fixed
                // mask is shown instead. PremierPrivateKeyIsValid rejects the mask, so saving the
                // premier mode again requires retyping the key.
                TextBoxPremierPrivateKey.Text = "**********";
                RadioButtonListGoogleKeys.SelectedValue = "premier";
            }
            else
            {
                // Free API
                TextBoxFreeKey.Text = mapKey;
                TextBoxGeocodingKey.Text = geoCodingKey;
                RadioButtonListGoogleKeys.SelectedValue = "free";

                // the user is using an old V2 web key
                if (!string.IsNullOrEmpty(mapKey) && mapKey.StartsWith("ABQI"))
                {
                    FreeKeyErrorMessage = "You are using an old Google Maps v2 key. Please upgrade to a new v3 key!";
                }
            }

            // The as-cast gives null for a missing or non-boolean value, and "is true" maps null
            // to false, so the box is checked only when true was stored.
            var useditugoogle = settings.GetValue("EnableGoogleMapsDitu") as bool?;
            EnableGoogleMapsDitu = useditugoogle is true;

            SetPanel();
        }

        /// <summary>
        /// Changing the radio only switches panels; nothing is stored until the save button is
        /// clicked.
        /// </summary>
        protected void RadioButtonListGoogleKeys_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetPanel();
        }

        protected void SetPanel()
        {
            // Exactly one panel is visible for each of the three known values; any other value
            // hides all three.
            PanelFreeAPIKey.Visible = RadioButtonListGoogleKeys.SelectedValue == "free";
            PanelPremierAPIKey.Visible = RadioButtonListGoogleKeys.SelectedValue == "premier";
            PanelWelmeRelOEM.Visible = RadioButtonListGoogleKeys.SelectedValue == "welmerel";
        }

        public void ButtonSaveGoogleSettings_Click(object sender, EventArgs args)
        {
            // An empty errMsg means success throughout, and every later step tests it.
            string errMsg = "";
            try
            {
                // Validation sees the untrimmed text, so " gme-abc" with a leading space fails the
                // client ID check even though it would be valid after trimming.
                errMsg = ValidateFields();
                if (string.IsNullOrEmpty(errMsg))
                {
                    //-- Must be done after validation, to not validate trimmed entries/values
                    TextBoxFreeKey.Text = (TextBoxFreeKey.Text ?? "").Trim();
                    TextBoxGeocodingKey.Text = (TextBoxGeocodingKey.Text ?? "").Trim();

                    // save values
                    var settings = new SiteSettings();
                    settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

                    // Each mode removes the other modes' keys so that DoInit's precedence selects
                    // the saved mode on reload. Only the free branch manages gmapgeocodingkey; the
                    // other modes leave it as it was.
                    if (RadioButtonListGoogleKeys.SelectedValue == "free")
                    {
                        // An empty free key removes all three keys, so the form reloads in free
                        // mode with no key.
                        if (string.IsNullOrEmpty(TextBoxFreeKey.Text))
                        {
                            settings.RemoveValue("gmapkey");
                            settings.RemoveValue("gmappremierkey");
                            settings.RemoveValue("gmapretail");
                        }
                        else
                        {
                            settings.SetValue("gmapkey", TextBoxFreeKey.Text);
                            settings.RemoveValue("gmappremierkey");
                            settings.RemoveValue("gmapretail");
                        }

                        if (string.IsNullOrEmpty(TextBoxGeocodingKey.Text))
                        {
                            settings.RemoveValue("gmapgeocodingkey");
                        }
                        else
                        {
                            settings.SetValue("gmapgeocodingkey", TextBoxGeocodingKey.Text);
                        }
                    }
                    else if (RadioButtonListGoogleKeys.SelectedValue == "premier")
                    {
                        //-- Must be done after validation, to not validate trimmed entries/values
                        TextBoxPremierClientID.Text = (TextBoxPremierClientID.Text ?? "").Trim();
                        TextBoxPremierPrivateKey.Text = (TextBoxPremierPrivateKey.Text ?? "").Trim();

                        if (string.IsNullOrEmpty(TextBoxPremierClientID.Text))
                        {
                            settings.RemoveValue("gmapkey");
                            settings.RemoveValue("gmappremierkey");
                            settings.RemoveValue("gmapretail");
                        }
                        else
                        {
                            // Only the client ID is stored in plain text; the private key is
                            // encrypted with the system AES key first.
                            string aesKey = CryptoHelper.GetSystemAESKey();
                            // Without an AES key no premier value is written and errMsg is set.
                            // Update below still runs and saves the checkbox, but the cache reset
                            // is skipped and the error is shown.
                            if (aesKey != null)
                            {
                                string encrypted = Privitix.Crypto.AESCrypto.Encrypt(TextBoxPremierPrivateKey.Text, aesKey);
                                settings.SetValue("gmapkey", TextBoxPremierClientID.Text);
                                settings.SetValue("gmappremierkey", encrypted);
                                settings.RemoveValue("gmapretail");

                                // don't show the unencrypted private key
                                TextBoxPremierPrivateKey.Text = "**********";
                            }
                            else
                            {
                                errMsg = "Could not save Google Premier Private Key";
                                m_nlog.Error(errMsg);
                            }
                        }
                    }
                    else if (RadioButtonListGoogleKeys.SelectedValue == "welmerel")
                    {
                        //-- Must be done after validation, to not validate trimmed entries/values
                        TextBoxWelmeRelOEM.Text = (TextBoxWelmeRelOEM.Text ?? "").Trim();

                        if (string.IsNullOrEmpty(TextBoxWelmeRelOEM.Text))
                        {
                            settings.RemoveValue("gmapkey");
                            settings.RemoveValue("gmapretail");
                            settings.RemoveValue("gmappremierkey");
                        }
                        else
                        {
                            settings.SetValue("gmapkey", "gme-YOUR_CLIENT_ID");
                            // A non-empty gmapretail is what makes DoInit select this mode on
                            // reload.
                            settings.SetValue("gmapretail", TextBoxWelmeRelOEM.Text);

                            // proceed only if there's no url setting
                            if (settings.GetValue("WelmeRelRetailGeocodeURL") is null)
                            {
                                // set again the default geocoding web service url
                                settings.SetValue("WelmeRelRetailGeocodeURL", "http://geocode.mapservice.example");
                            }

                            // make call to geocode just to test the settings
                            var retailUtil = new GoogleGeocoderProvider.RetailGeocodeUtils(settings.GetValue("WelmeRelRetailGeocodeURL") as string, TextBoxWelmeRelOEM.Text);
                            retailUtil.Callback(GoogleGeocoderProvider.RetailGeocodeUtils.CALLBACK_USERCOUNT);
                        }
                    }

                    // Save the new value.
                    settings.SetValue("EnableGoogleMapsDitu", cbUseDituGoogle.Checked);
                    // DoInit afterwards rebuilds the form from the stored values, which masks the
                    // private key and refreshes the retail usage labels.
                    settings.Update();
                    DoInit();
                }
            }
            catch (GeocodingException e)
            {
                // do nothing, it takes care of itself
                errMsg = e.Message;
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);

                // Formatting the exception uses its ToString, so the label shows the full text
                // including the stack trace.
                errMsg = string.Format("Error when saving settings: {0}", e);
                m_nlog.Error(errMsg);
            }

            // invalidate the settings caches
            if (string.IsNullOrEmpty(errMsg))
            {
                // Caches are cleared only after a save without errors: the local reset comes
                // first, then a cache-clear command for the settings manager is sent over TCP to
                // the server's service address and port.
                try
                {
                    // reset online cache
                    SettingsManager.ResetAllCaches();
                    // on distributed servers, reload master and submasters
                    var cmd = new WelmeRelClientCmd(
                        ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                    cmd.Connect("TRUST", Privitix.Directory.Session.CurrentSession.User.Username, null);
                    var frCmd = new Cache(
                        new Privitix.Directory.SettingsManager(),
                        ICacheAction.Clear,
                        null);
                    cmd.CmdToServer(frCmd);
                    cmd.Disconnect();
                }
                catch (Exception e)
                {
                    // The wording says the save succeeded because Update already ran; setting
                    // errMsg here still switches the page to the error display.
                    errMsg = string.Format("Settings were saved but there was an error when clearing settings caches: {0}", e);
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    m_nlog.Error(errMsg);
                }
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                LabelErrorMessage.Text = errMsg;
                ErrorMessagePanel.Visible = true;
                // After any error both test buttons are disabled, so tests stay unavailable until
                // a save succeeds.
                ButtonTestReverseGeocode.Enabled = false;
                LinkButtonTestStandardReverseGeocode.Enabled = false;
            }
            else
            {
                LabelStatusMessage.Text = "Saved settings successfully";
                StatusMessagePanel.Visible = true;
                ButtonTestReverseGeocode.Enabled = true;
                LinkButtonTestStandardReverseGeocode.Enabled = true;
            }
        }

        /// <summary>
        /// Tests what was last saved: it reads gmapkey and the still-encrypted gmappremierkey from
        /// settings and passes both to the tester.
        /// </summary>
        public void ButtonTestPremierReverseGeocode_Click(object sender, EventArgs args)
        {
            try
            {
                var settings = new SiteSettings();
                settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                string mapKey = settings.GetValue("gmapkey") as string;
                string mapPremierKey = settings.GetValue("gmappremierkey") as string;

                // Both values must be stored; otherwise the user is told to save before testing.
                if (!string.IsNullOrEmpty(mapKey) && !string.IsNullOrEmpty(mapPremierKey))
                {
                    var premierTester = new GooglePremierAPIKeyTester();

                    // Fixed reference position for the test request
                    if (premierTester.TestPremierAPIReverseGeocode(new Position(18.0790, 59.3120), mapKey, mapPremierKey))
                    {
                        LabelStatusMessage.Text = "Reverse geocoding request to Google using the Client ID and Private Key was successful.";
                        StatusMessagePanel.Visible = true;
                    }
                    else
                    {
                        LabelErrorMessage.Text = "Reverse geocoding request to Google using the Client ID and Private Key failed. Make sure you have entered the Client ID and Private Key correctly and Save the values again.";
                        ErrorMessagePanel.Visible = true;
                    }
                }
                else
                {
                    LabelErrorMessage.Text = "Client ID and Private Key has not been successfully saved. Please enter Client ID and Private Key and click Save before clicking the Test button.";
                    ErrorMessagePanel.Visible = true;
                }
            }
            catch (Exception e)
            {
                LabelErrorMessage.Text = string.Format("Exception when trying to send a reverse geocode request to Google: {0}", e.Message);
                ErrorMessagePanel.Visible = true;
            }
        }

        /// <summary>
        /// Uses gmapgeocodingkey, not gmapkey, and passes it on even when it is missing, in which
        /// case null reaches the tester.
        /// </summary>
        public void ButtonTestStandardReverseGeocode_Click(object sender, EventArgs args)
        {
            try
            {
                var settings = new SiteSettings();
                settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                string mapKey = settings.GetValue("gmapgeocodingkey") as string;

                var standardTester = new GoogleStandardAPIKeyTester();

                // Fixed reference position for the test request
                if (standardTester.TestStandardAPIReverseGeocode(new Position(18.0790, 59.3120), mapKey))
                {
                    LabelStatusMessage.Text = "Reverse geocoding request to Google using the API Key was successful.";
                    StatusMessagePanel.Visible = true;
                }
                else
                {
                    LabelErrorMessage.Text = "Reverse geocoding request to Google using the API Key failed. Make sure you have entered the Key correctly and Save the values again.";
                    ErrorMessagePanel.Visible = true;
                }
            }
            catch (Exception e)
            {
                LabelErrorMessage.Text = string.Format("Exception when trying to send a reverse geocode request to Google: {0}", e.Message);
                ErrorMessagePanel.Visible = true;
            }
        }

        /// <summary>
        /// Returns the first error for the selected mode, or an empty string, and also shows that
        /// error beside its field through the message properties. An empty key is not an error
        /// here, because saving an empty key removes it. The retail mode has no checks.
        /// </summary>
        private string ValidateFields()
        {
            string errMsg = "";
            if (RadioButtonListGoogleKeys.SelectedValue == "free")
            {
                if(!string.IsNullOrEmpty(TextBoxFreeKey.Text))
                {
                    // The v2 prefix is tested before FreeKeyIsValid, so "ABQIxyz" gets the v2
                    // upgrade message.
                    if (TextBoxFreeKey.Text.StartsWith("ABQI"))
                    {
                        FreeKeyErrorMessage = "You are using an old Google Maps v2 key. Please upgrade to a new v3 key!";
                        errMsg = FreeKeyErrorMessage;
                    }
                    else if (!FreeKeyIsValid)
                    {
                        FreeKeyErrorMessage = "Free API Key value is not valid. Make sure it does not start with 'gme-'";
                        errMsg = FreeKeyErrorMessage;
                    }
                }
            }
            else if (RadioButtonListGoogleKeys.SelectedValue == "premier")
            {
                if (!string.IsNullOrEmpty(TextBoxPremierClientID.Text))
                {
                    // The client ID is checked before the private key, so at most one of the two
                    // messages is set.
                    if (!PremierClientIDIsValid)
                    {
                        PremierClientIDErrorMessage = "Premier API Client ID value is not valid. Make sure it starts with 'gme-'";
                        errMsg = PremierClientIDErrorMessage;
                    }
                    else if (!PremierPrivateKeyIsValid)
                    {
                        PremierPrivateKeyErrorMessage = "You must enter a valid Premier API Private Key. Make sure it does not start with 'gme-'";
                        errMsg = PremierPrivateKeyErrorMessage;
                    }
                }
                else
                {
                    // A private key without a client ID is an error, and both empty passes and
                    // removes the keys on save. Clearing only the client ID while the mask is
                    // still in the private key box also lands here, so removing the premier keys
                    // needs both boxes emptied.
                    if(!string.IsNullOrEmpty(TextBoxPremierPrivateKey.Text))
                    {
                        // The chained assignment puts the same message beside both premier fields.
                        PremierClientIDErrorMessage = PremierPrivateKeyErrorMessage = "Please enter both Premier API Client ID and Premier API Private Key.";
                        errMsg = PremierClientIDErrorMessage;
                    }
                }
            }

            return errMsg;
        }
        #endregion

        #region Properties
        /// <summary> Display error message for the free key settings. </summary>
        public string FreeKeyErrorMessage
        {
            // Each message setter makes its span visible and writes the value as raw HTML; the
            // getter returns whatever HTML the span holds.
            get { return spFreeKeyError.InnerHtml; }
            set { spFreeKeyError.Visible = true; spFreeKeyError.InnerHtml = value; }
        }
        /// <summary> Display error message for the geocoding key settings. </summary>
        public string GeocodingKeyErrorMessage
        {
            get { return spGeocodeKeyError.InnerHtml; }
            set { spGeocodeKeyError.Visible = true; spGeocodeKeyError.InnerHtml = value; }
        }
        /// <summary> Display error message for the premier client ID settings. </summary>
        public string PremierClientIDErrorMessage
        {
            get { return spPremierClientIDError.InnerHtml; }
            set { spPremierClientIDError.Visible = true; spPremierClientIDError.InnerHtml = value; }
        }
        /// <summary> Display error message for the premier private key settings. </summary>
        public string PremierPrivateKeyErrorMessage
        {
            get { return spPremierPrivateKeyError.InnerHtml; }
            set { spPremierPrivateKeyError.Visible = true; spPremierPrivateKeyError.InnerHtml = value; }
        }

        /// <summary>
        /// Empty counts as valid; only a non-empty value without a case-insensitive gme- prefix
        /// fails, so "GME-123" passes and "abc" fails.
        /// </summary>
        public bool PremierClientIDIsValid
        {
            get
            {
                bool b = true;
                if (!string.IsNullOrEmpty(TextBoxPremierClientID.Text) && !TextBoxPremierClientID.Text.StartsWith("gme-", StringComparison.InvariantCultureIgnoreCase))
                {
                    b = false;
                }
                return b;
            }
        }
        public bool PremierPrivateKeyIsValid
        {
            get
            {
                bool b = true;
                // False when the box is empty, still holds the mask set by DoInit, or starts with
                // gme- in any case. The empty test short-circuits the OR, so ToLower is never
                // called on a null text.
                if (
                        !(!string.IsNullOrEmpty(TextBoxPremierPrivateKey.Text) && !TextBoxPremierPrivateKey.Text.Equals("**********")) ||
                            TextBoxPremierPrivateKey.Text.ToLower().StartsWith("gme-")
                    )
                {
                    b = false;
                }

                return b;
            }
        }
        /// <summary> Checks if free key value is valid. </summary>
        public bool FreeKeyIsValid
        {
            get
            {
                bool b = true;
                // Unlike the client ID rule, empty is invalid here, and so is a case-insensitive
                // gme- prefix: "" and "Gme-1" fail, "abc" passes.
                if (string.IsNullOrEmpty(TextBoxFreeKey.Text) ||
                    (!string.IsNullOrEmpty(TextBoxFreeKey.Text) && TextBoxFreeKey.Text.StartsWith("gme-", StringComparison.InvariantCultureIgnoreCase)))
                {
                    b = false;
                }
                return b;
            }
        }
        /// <summary> Checks if geocoding key value is valid. </summary>
        public bool GeocodingKeyIsValid
        {
            get
            {
                bool b = true;
                // Same rule as FreeKeyIsValid, applied to the geocoding key box.
                if (string.IsNullOrEmpty(TextBoxGeocodingKey.Text) ||
                    (!string.IsNullOrEmpty(TextBoxGeocodingKey.Text) && TextBoxGeocodingKey.Text.StartsWith("gme-", StringComparison.InvariantCultureIgnoreCase)))
                {
                    b = false;
                }
                return b;
            }
        }

        /// <summary>
        /// Maps straight onto the checkbox: DoInit sets it from the stored flag, and saving writes
        /// Checked back.
        /// </summary>
        public bool EnableGoogleMapsDitu
        {
            get
            {
                return cbUseDituGoogle.Checked;
            }

            set
            {
                cbUseDituGoogle.Checked = value;
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Logger named after this class, shared by every instance.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
