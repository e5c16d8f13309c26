/*
 * Code-behind for an ASP.NET Web Forms preferences page. Its MultiView has four views: a manually
 * set map position, password and e-mail, the user's devices, and track recorder settings with
 * per-group track visibility. The link buttons only switch the active view.
 * MultiViewPreferencesMain_ActiveViewChanged and the View Activate handlers then load that view's
 * data for the session user and mark the chosen link bold. Each Click handler reads the form,
 * writes through the user, GateUser, Device, TrackRecorder or Group objects, and shows a
 * phrase-book message in a label. Every member reaches the session and localized strings through
 * m_MasterPage, and page time is logged from OnPreInit to OnUnload.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix.Directory;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privitix.Nmea;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;
using System.Configuration;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using Privitix.Geo;
using Privitix.Directory;
using WelmeRel.Tracks;
using System.Data;
using Privitix.Mail;
using System.Configuration;
using System.Web.UI.WebControls;
using System.Drawing;
using WelmeRel.Online;
using WelmeRel.Online.Directory;

namespace WelmeRel.BuddyTracker.WebUI
{
    /// <summary>
    /// Page class for the preferences screen. Handlers and bind helpers share no state except the
    /// logger and m_PageLoadTime. Each request reloads the user through the session held by the
    /// master page.
    /// </summary>
    public class Preferences : Privitix.Web.UI.PageBase
    {
#region Constructor and fields
        /// <summary>
        /// One static logger shared by all instances of the page. It is used for request timing,
        /// handler tracing and error reports.
        /// </summary>
        private static Logger m_logger = LogManager.GetCurrentClassLogger();
        //___________________________________________________________________________________________
        //
        private DateTime m_PageLoadTime = DateTime.UtcNow;

        /// <summary>
        /// Hidden inputs that carry map state posted back from the client. Page_Load reads hiddZoom
        /// on each request.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddZoom;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddMapType;
        protected System.Web.UI.WebControls.LinkButton LinkButtonClickPosition;
        protected System.Web.UI.WebControls.LinkButton LinkButtonChangePassword;
        protected System.Web.UI.WebControls.LinkButton LinkButtonAddDevices;
        protected System.Web.UI.WebControls.LinkButton LinkButtonTrackSettings;
        protected System.Web.UI.WebControls.MultiView MultiViewPreferencesMain;
        protected System.Web.UI.WebControls.View ViewClickPossition;
        /// <summary>
        /// Read-only display of the user's current longitude and latitude. m_bindLatLon fills it
        /// either from the stored GateUser position or from the values just typed.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbCurrLon;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbCurrLat;
        /// <summary>
        /// Editable coordinate inputs for the click-position view. m_bindLatLon prefills them when
        /// they are empty, and ButtonChangeClickPosition_Click parses them.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputText tbNewLon;
        protected System.Web.UI.HtmlControls.HtmlInputText tbNewLat;
        protected System.Web.UI.WebControls.Button ButtonChangeClickPosition;
        protected System.Web.UI.WebControls.Label LabelClickPositionMessage;
        /// <summary>
        /// Validators for the coordinate inputs. m_SetTexts gives all four the same
        /// BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD message.
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ValidReqLat;
        protected System.Web.UI.WebControls.RequiredFieldValidator ValidReqLon;
        protected System.Web.UI.WebControls.RegularExpressionValidator ValidateCoordsLon;
        protected System.Web.UI.WebControls.RegularExpressionValidator ValidateCoordsLat;
        protected System.Web.UI.WebControls.View ViewChangePassword;
        /// <summary>
        /// Password form. ButtonChangePassword_Click checks TextBoxOldPassword against the stored
        /// credentials and saves only TextBoxNewPassword1. The comparison with TextBoxNewPassword2
        /// is left to CompareValidator1.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox TextBoxOldPassword;
        protected System.Web.UI.WebControls.TextBox TextBoxNewPassword1;
        protected System.Web.UI.WebControls.TextBox TextBoxNewPassword2;
        protected System.Web.UI.WebControls.Button ButtonChangePassword;
        protected System.Web.UI.WebControls.Label LabelMessage;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegExpValPassword;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorPassword;
        protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected System.Web.UI.WebControls.Label LabelErrorMessage;
        /// <summary>
        /// E-mail field. ViewChangePassword_Activate prefills it, and ButtonSaveUserInfo_Click
        /// saves it after User.IsValidEmail accepts it.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox TextBoxEmailAddress;
        protected System.Web.UI.WebControls.RegularExpressionValidator EmailValidator;
        protected System.Web.UI.WebControls.Button ButtonSaveUserInfo;
        protected System.Web.UI.WebControls.Label LabelChangeEmailMessage;
        protected System.Web.UI.WebControls.View ViewDevices;
        /// <summary>
        /// Inputs for registering a device by IMEI and name. btCreateDevice_Click reads both, and
        /// gvDevices lists the user's devices.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox tbIMEINr;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorDevIMEI;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorDevIMEI;
        protected System.Web.UI.WebControls.TextBox tbDevName;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorDevName;
        protected System.Web.UI.WebControls.Button btAddDevice;
        protected System.Web.UI.WebControls.GridView gvDevices;
        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected System.Web.UI.WebControls.View ViewTrackSettings;
        protected System.Web.UI.WebControls.RadioButton RadioButtonTr102;
        protected System.Web.UI.WebControls.RadioButton RadioButtonGeneric;
        /// <summary>
        /// Track recorder filter inputs, each paired with a RangeValidator.
        /// m_bindTrackRecorderSettings fills them from the TrackRecorder, and
        /// ButtonTrackSettings_Click parses them back as doubles.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox inputtime;
        protected System.Web.UI.WebControls.RangeValidator RangeValidatorTrackSettingsTimeFilter;
        protected System.Web.UI.WebControls.TextBox inputdistance;
        protected System.Web.UI.WebControls.RangeValidator RangeValidatorTrackSettingsDistanceFilter;
        protected System.Web.UI.WebControls.TextBox inputspeed;
        protected System.Web.UI.WebControls.RangeValidator RangeValidatorSpeedFilter;
        protected System.Web.UI.WebControls.TextBox inputdirection;
        protected System.Web.UI.WebControls.RangeValidator RangeValidatorDirectionFilter;
        protected System.Web.UI.WebControls.TextBox inputdirectiondistancethreshold;
        protected System.Web.UI.WebControls.RangeValidator RangeValidatorDirectionThreshold;
        protected System.Web.UI.WebControls.Button ButtonTrackSettings;
        protected System.Web.UI.WebControls.Label savedTrackSettingsMessage;
        /// <summary>
        /// Grid with one row per public group. Each row has RadioButtonVisible and
        /// RadioButtonHidden controls that GridViewTrackVisibility_DataBound sets and
        /// ButtonChangeTrackVisSettings_Click reads back.
        /// </summary>
        protected System.Web.UI.WebControls.GridView GridViewTrackVisibility;
        protected System.Web.UI.WebControls.Button ImageButtonChangeTrackVisSettings;
        protected System.Web.UI.WebControls.Label LabelTrackVisibilityMessage;
        protected System.Web.UI.WebControls.Label LabelTrackVisibilityErrorMessage;
#endregion

#region Event handling and overloading

        /// <summary>
        /// The current-page marker and the default button are set only on the first GET. The phrase
        /// book and control texts are applied on every request, postbacks included.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // On the first request the click-position button becomes the form's default. On
                // later requests MultiViewPreferencesMain_ActiveViewChanged sets the default
                // button.
                m_MasterPage.CurrentPage = CurrentWelmeRelSubPage.Preferences;
                m_SetDefaultButton(this.ButtonChangeClickPosition.UniqueID);
            }

            // AddPhraseBook runs before m_SetTexts, which reads every caption and validator
            // message from m_MasterPage.Lang.Server.
            m_MasterPage.AddPhraseBook();
            m_SetTexts();
            
            string strZ = hiddZoom.Value;
        }

        /// <summary>
        /// Localizes button captions and validator error messages by key lookup in the master
        /// page's server phrase book. It covers every view at once, whichever view is active.
        /// </summary>
        private void m_SetTexts()
        {
            this.ButtonChangeClickPosition.Text = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_BUTTONCHANGETEXT"];
            this.ValidReqLat.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD"];
            this.ValidReqLon.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD"];
            this.ValidateCoordsLat.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD"];
            this.ValidateCoordsLon.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD"];
            this.ButtonChangePassword.Text = m_MasterPage.Lang.Server["BT_PREFS_SETPASSWORD_BUTTONCHANGETEXT"];
            this.RegExpValPassword.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_SETPASSWORD_INVALIDPWD"];
            this.RequiredFieldValidatorPassword.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_SETPASSWORD_REQUIREPWD"];
            this.CompareValidator1.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_SETPASSWORD_NOMATCHPWD"];
            this.ButtonSaveUserInfo.Text = m_MasterPage.Lang.Server["BT_PREFS_SETEMAIL_BUTTONCHANGETEXT"];
            this.EmailValidator.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_SETEMAIL_INVALIDEMAIL"];
            this.btAddDevice.Text = m_MasterPage.Lang.Server["BT_PREFS_DEVICE_BUTTONADDTEXT"];
            this.RequiredFieldValidatorDevIMEI.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_DEVICE_REQUIREIMEI"];
            this.RegularExpressionValidatorDevIMEI.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_DEVICE_INVALIDIMEI"];
            this.RegularExpressionValidatorDevName.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_DEVICE_INVALIDDEVNAME"];
            this.ButtonTrackSettings.Text = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_BUTTONCHANGETEXT"];
            this.RangeValidatorTrackSettingsTimeFilter.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_VALIDATOR_TIMETHREASHOLD"];
            this.RangeValidatorTrackSettingsDistanceFilter.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_VALIDATOR_DISTTHREASHOLD"];
            this.RangeValidatorSpeedFilter.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_VALIDATOR_SPEEDCHANGE"];
            this.RangeValidatorDirectionFilter.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_VALIDATOR_DIRCHANGE"];
            this.RangeValidatorDirectionThreshold.ErrorMessage = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_VALIDATOR_DISTCHANGE"];
            this.ImageButtonChangeTrackVisSettings.Text = m_MasterPage.Lang.Server["BT_PREFS_TRACKDISPLAY_BUTTONCHANGETEXT"];
        }



        /// <summary>
        /// Resets the timing start to the earliest page lifecycle stage before calling the base
        /// class. The logged load time therefore spans PreInit to Unload.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            m_PageLoadTime = DateTime.UtcNow;
            base.OnPreInit(e);
        }

        /// <summary>
        /// Only writes a debug trace line and defers to the base PreRender.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            m_logger.Debug("OnPreInit Page");
            base.OnPreRender(e);
        }

        /// <summary>
        /// Logs the request duration as a difference of UTC ticks. For example, 2,500,000 ticks is
        /// 250 ms and is logged as "LoadTime = 250MS".
        /// </summary>
        protected override void OnUnload(EventArgs e)
        {
            TimeSpan tsForPage = new TimeSpan(DateTime.UtcNow.Ticks - m_PageLoadTime.Ticks);
            m_logger.Info("LoadTime = {0}MS", tsForPage.TotalMilliseconds);
            base.OnUnload(e);
        }

        /// <summary>
        /// Writes a debug line before the base class renders the page markup.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            m_logger.Debug("After Render Page");
            base.Render(writer);
            
        }

        #region Button click events
        // Password
        protected void ButtonChangePassword_Click(object sender, EventArgs e)
        {
            // Clears the success label first, so a failed attempt never shows a previous success
            // message.
            LabelMessage.Text = string.Empty;
            Privitix.Directory.User currUser = m_MasterPage.PrivitixSession.User;
            string oldPassword = this.TextBoxOldPassword.Text;

            // A wrong old password stops here. The error label is set and no new password is
            // assigned or saved.
            if (currUser.Credentials.CheckPassword(oldPassword) == false)
            {
                m_logger.Info("Set password failed. OldPassword does not match");
                LabelErrorMessage.Text = m_MasterPage.Lang.Server["BT_PREFS_SETPASSWORD_ERROR_OLDPWDNOTCORRECT"];
                return;
            }

            try
            {
                // Set the new password
                currUser.Password = this.TextBoxNewPassword1.Text;
                // The new password is persisted through User.Update. The success text and log line
                // follow only if Update returns without throwing.
                currUser.Update();

                LabelErrorMessage.Text = string.Empty;
                LabelMessage.Text = m_MasterPage.Lang.Server["BT_PREFS_SETPASSWORD_CHANGEDMESSAGE"];
                m_logger.Info("New Password set for User = {0}", currUser.Username);
            }
            catch (DirectoryException directoryException)
            {
                m_logger.ErrorException("Exception when setting new password", directoryException);
                // Directory errors show the localized text for the exception's LanguageKey
                // followed by the raw exception message.
                LabelErrorMessage.Text = m_MasterPage.Lang.Server[directoryException.LanguageKey] + "Details: " + directoryException.Message;
            }
            catch (WelmeRel.Online.CallaVexException callaVexException)
            {
                m_logger.ErrorException("Exception when setting new password", callaVexException);
                LabelErrorMessage.Text = m_MasterPage.Lang.Server[callaVexException.LanguageKey] + "Details: " + callaVexException.Message;
            }
            catch (Exception exc)
            {
                m_logger.ErrorException("Exception when setting new password", exc);
                // For other exceptions the exception message itself is used as the phrase-book
                // key.
                LabelErrorMessage.Text = m_MasterPage.Lang.Server[exc.Message];
            }
        }

        // User Info
        protected void ButtonSaveUserInfo_Click(object sender, EventArgs e)
        {
            // One label is used for both outcomes. errMsg ends up holding the success text, the
            // validation error or the exception text, and is written once at the end.
            string errMsg = string.Empty;
            try
            {
                string email = this.TextBoxEmailAddress.Text;
                // The address is checked with User.IsValidEmail before the session user is
                // touched. An invalid address leaves the stored e-mail unchanged.
                if (Privitix.Directory.User.IsValidEmail(email))
                {
                    Privitix.Directory.User u = m_MasterPage.PrivitixSession.User;
                    u.Email = email;

                    // Persists the changed address on the session's User object.
                    u.Update();
                    errMsg = m_MasterPage.Lang.Server["BT_PREFS_SETEMAIL_CHANGEDMESSAGE"];
                }
                else
                {
                    errMsg = m_MasterPage.Lang.Server["BT_PREFS_SETEMAIL_ERROR_NOTVALID"];
                }
            }
            catch (DirectoryException directoryException)
            {
                m_logger.ErrorException("Exception when setting new e-mail", directoryException);
                errMsg = m_MasterPage.Lang.Server[directoryException.LanguageKey] + "Details: " + directoryException.Message;
            }
            catch (WelmeRel.Online.CallaVexException callaVexException)
            {
                m_logger.ErrorException("Exception when setting new e-mail", callaVexException);
                errMsg = m_MasterPage.Lang.Server[callaVexException.LanguageKey] + "Details: " + callaVexException.Message;
            }
            catch (Exception exc)
            {
                m_logger.ErrorException("Exception when setting new e-mail", exc);
                errMsg = m_MasterPage.Lang.Server[exc.Message];
            }

            LabelChangeEmailMessage.Text = errMsg;
        }

        // Track settings
        protected void ButtonTrackSettings_Click(object sender, EventArgs e)
        {
            // Without a session nothing is saved and no message is shown.
            Privitix.Directory.Session session = m_MasterPage.PrivitixSession;
            if (session == null)
            {
                return;
            }

            try
            {
                // Loads a fresh GateUser by the session user's ID. Its LifeTrackRecorder is the
                // object whose filters are changed and saved.
                WelmeRel.Online.GateUser u = new WelmeRel.Online.GateUser();
                u.LoadByID(session.User.ID);

                // Save to the DB
                m_logger.Info("New TrackSettings for User = {0}", u);
                WelmeRel.Tracks.TrackRecorder tr = u.LifeTrackRecorder;

                // All five inputs are parsed before any property is assigned. A bad value, such as
                // an empty box or text like "abc", throws before the recorder is modified, and the
                // catch block shows the save-failed message.
                double timeFilter = double.Parse(this.inputtime.Text);
                double distanceFilter = double.Parse(this.inputdistance.Text);
                double speedFilter = double.Parse(this.inputspeed.Text);
                double directionFilter = double.Parse(this.inputdirection.Text);
                double directionThreshold = double.Parse(this.inputdirectiondistancethreshold.Text);

                tr.TimeFilter = timeFilter;
                tr.DistanceFilter = distanceFilter;
                tr.SpeedFilter = speedFilter;
                tr.DirectionFilter = directionFilter;
                tr.DirectionThreshold = directionThreshold;

                // Persists the five filter values through TrackRecorder.Update.
                tr.Update();

                m_logger.Info("TrackSettings Updated TimeFile = {0}, DistanceFilter = {1}, SpeedFilter = {2}, DirectionFilter = {3}, DirectionThreshold = {4}",
                              timeFilter, distanceFilter, speedFilter, directionFilter, directionThreshold);

                this.savedTrackSettingsMessage.Text = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_CHANGEDMESSAGE"];
            }
            catch(Exception exc)
            {
                m_logger.ErrorException("Exception thrown in ButtonTrackSettings_Click. Most likely a format error", exc);
                this.savedTrackSettingsMessage.Text = m_MasterPage.Lang.Server["BT_PREFS_TRACKRECORDER_ERROR_SAVIEFAILED"];
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Typed access to the master page. It yields null when the page's Master is not a
        /// WelmeRelComMaster. Every handler and bind method reads the session, phrase book, map
        /// setup and group data through it.
        /// </summary>
        public WelmeRelComMaster m_MasterPage
        {
            get { return Master as WelmeRelComMaster; }
        }

        /// <summary>
        /// Adds the map to the master page and fills the current-position labels. The labels come
        /// from the stored user position when either input box is empty. Otherwise they echo the
        /// values already in the boxes.
        /// </summary>
        private void m_bindLatLon()
        {
            m_MasterPage.AddGoogleMap();
            if (this.tbNewLat.Value == string.Empty || this.tbNewLon.Value == string.Empty)
            {
                Privitix.Directory.Session session = m_MasterPage.PrivitixSession;
                if (session != null)
                {
                    WelmeRel.Online.GateUser gateUser = new WelmeRel.Online.GateUser();
                    // Reloads the GateUser so the position shown is the one stored for the session
                    // user, not a value cached on the page.
                    gateUser.LoadByID(session.User.ID);
                    Position currPos = gateUser.Position;

                    // Coordinates are rounded to five decimal places. For example, 59.123456789
                    // becomes 59.12346.
                    double lat = Math.Round(currPos.Latitude, 5);
                    double lon = Math.Round(currPos.Longitude, 5);

                    // Number formatting follows the current culture, so a comma decimal separator
                    // is replaced with a dot. For example, "59,12346" becomes "59.12346", which
                    // matches what ButtonChangeClickPosition_Click later normalises to.
                    lbCurrLat.InnerText = lat.ToString().Replace(',', '.');
                    lbCurrLon.InnerText = lon.ToString().Replace(',', '.');

                    tbNewLat.Value = lat.ToString().Replace(',', '.');
                    tbNewLon.Value = lon.ToString().Replace(',', '.');
                }
            }
            else
            {
                // After a postback the typed coordinates are shown as the current position.
                lbCurrLat.InnerText = tbNewLat.Value;
                lbCurrLon.InnerText = tbNewLon.Value;
            }
        }

        /// <summary>
        /// Copies the user's TrackRecorder filter values into the five text boxes. It is called
        /// when the track settings view becomes active.
        /// </summary>
        private void m_bindTrackRecorderSettings()
        {
            Privitix.Directory.Session session = m_MasterPage.PrivitixSession;
            if (session == null)
            {
                return;
            }

            try
            {
                WelmeRel.Online.GateUser u = new WelmeRel.Online.GateUser();
                u.LoadByID(session.User.ID);
                WelmeRel.Tracks.TrackRecorder tr = u.LifeTrackRecorder;



                this.inputtime.Text = tr.TimeFilter.ToString();
                this.inputdistance.Text = tr.DistanceFilter.ToString();
                this.inputspeed.Text = tr.SpeedFilter.ToString();
                this.inputdirection.Text = tr.DirectionFilter.ToString();
                this.inputdirectiondistancethreshold.Text = tr.DirectionThreshold.ToString();
            }
            catch (Exception exc)
            {
                // Load failures are only logged, and the text boxes keep whatever they held
                // before.
                m_logger.ErrorException("Exception thrown in m_bindTrackRecorderSettings", exc);
            }

            // Clears any earlier save message, even when loading failed.
            this.savedTrackSettingsMessage.Text = "";


        }

        /// <summary>
        /// Binds the visibility grid to the public groups in the master page's group DataSet. It
        /// does nothing without a session.
        /// </summary>
        private void m_bindTrackVisibilityGridView()
        {
            if (this.m_MasterPage.PrivitixSession != null)
            {
                DataSet facDS = m_MasterPage.GroupDataByUserFullRelations;
                DataView groupDV = new DataView(facDS.Tables["groups"]);

                // The filter column depends on the database type. On MSSQL this gives "public_flag
                // = 1", on any other type "public = 1".
                groupDV.RowFilter = "" + m_PublicFieldName() + " = 1";    // All groups that are public in the database

                GridViewTrackVisibility.DataSource = groupDV;
                GridViewTrackVisibility.DataBind();
            }
        }

        /// <summary>
        /// Runs for each grid row as it is bound. It sets the row's Visible/Hidden radio pair from
        /// the current user's membership row of that group.
        /// </summary>
        protected void GridViewTrackVisibility_DataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and other non-data rows are skipped.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView dataRow = e.Row.DataItem as DataRowView;
                if (dataRow != null)
                {
                    // Follows the "group_to_user_groups" relation from the group row to its
                    // membership rows. These are filtered to the session user's ID.
                    DataView parentView = dataRow.CreateChildView("group_to_user_groups");
                    parentView.RowFilter = "user_id = " + m_MasterPage.PrivitixSession.User.ID;
                    // Exactly one membership row is expected. With zero or several rows the radios
                    // are left as they are and an error is logged.
                    if (parentView.Count == 1)
                    {
                        DataRowView drv = parentView[0];
                        string strVal = drv["enable_public_tracks"].ToString();
                        // Only the string "1" counts as visible. Any other value checks the Hidden
                        // radio.
                        bool isVisible = strVal == "1";
                        RadioButton rbVis = e.Row.FindControl("RadioButtonVisible") as RadioButton;
                        RadioButton rbInv = e.Row.FindControl("RadioButtonHidden") as RadioButton;

                        if (rbInv != null && rbVis != null)
                        {
                            rbVis.Checked = isVisible;
                            rbInv.Checked = !isVisible;
                        }
                    }
                    else
                    {
                        m_logger.Error("Should have exactly one row in the view, Found = {0}", parentView.Count);
                    }
                }
                else
                {
                    m_logger.Error("Error binding TrackVisibility list. DataRowView should not be NULL");
                }
            }                       
        }


        /// <summary>
        /// Compares each grid row's Visible radio with the stored membership value. Only groups
        /// whose setting differs are written back, through Group.SetTracksPrivacyToUser.
        /// </summary>
        protected void ButtonChangeTrackVisSettings_Click(object sender, EventArgs e)
        {            
            string errMsg = string.Empty;
            string infoMsg = string.Empty;
            try
            {
                DataSet facDS = m_MasterPage.GroupDataByUserFullRelations;
                DataView groupDV = new DataView(facDS.Tables["groups"]);
                // This initial filter is replaced inside the loop by one that also matches the
                // row's group_id.
                groupDV.RowFilter = "" + m_PublicFieldName() + " = 1"; // All groups that are public in the database

                foreach (GridViewRow row in GridViewTrackVisibility.Rows)
                {
                    RadioButton rbVis = row.FindControl("RadioButtonVisible") as RadioButton;
                    if (rbVis != null)
                    {
                        bool isVisible = rbVis.Checked;
                        
                        // The group ID comes from the grid's DataKeys at the row's DataItemIndex.
                        string groupId = GridViewTrackVisibility.DataKeys[row.DataItemIndex].Value.ToString();

                        // First check if the row has changed
                        groupDV.RowFilter = "" + m_PublicFieldName() + " = 1 AND group_id = " + groupId;
                        // The group must still be public and appear exactly once in the DataSet.
                        // Otherwise the loop stops at this row.
                        if (groupDV.Count == 1) // The Group should be public, and only appear once in the list.
                        {
                            // The group should only have one "membership" (specific to this user) in the user_to_group file
                            DataView parentGroupDV = groupDV[0].CreateChildView("group_to_user_groups");
                            parentGroupDV.RowFilter = "user_id = " + m_MasterPage.PrivitixSession.User.ID;
                            // A missing or duplicated membership row also stops the loop. Groups
                            // updated in earlier rows stay saved, and later rows are not
                            // processed.
                            if (parentGroupDV.Count == 1) // should be only one row for each group
                            {
                                string strVal = parentGroupDV[0].Row["enable_public_tracks"].ToString();
                                bool isOriginalValueVisible = strVal == "1";

                                // For example, a stored "1" with the Visible radio unchecked gives
                                // true != false, so the group is reloaded by ID and set to hidden
                                // for the session user.
                                if (isOriginalValueVisible != isVisible) // if they are equal - no value has to be changed
                                {
                                    m_logger.Info("Track visibility updated for group = {0} to Visible = {1}", groupId, isVisible);

                                    Privitix.Directory.Group g = new Privitix.Directory.Group();
                                    g.LoadByID(int.Parse(groupId));
                                    g.SetTracksPrivacyToUser(m_MasterPage.PrivitixSession.User, isVisible);

                                    // The saved message is set if at least one group changed. If
                                    // nothing differed, the info label is cleared.
                                    infoMsg = m_MasterPage.Lang.Server["BT_PREFS_TRACKDISPLAY_GROUPLIST_SAVEDMESSAGE"];
                                }
                            }
                            else
                            {
                                m_logger.Error("Error in updating track settings, no group_right row in database found for group = {0} ", groupId);
                                break;
                            }
                        }
                        else
                        {
                            m_logger.Error("Error in updating track settings, no row in db found for group = {0} ", groupId);
                            break;
                        }
                    }                    
                }                
            }
            catch (DirectoryException directoryException)
            {
                m_logger.ErrorException("Error in updating track visibility", directoryException);
                errMsg = m_MasterPage.Lang.Server[directoryException.LanguageKey] + "\nDetails: " + directoryException.Message;
            }
            catch (WelmeRel.Online.CallaVexException callaVexException)
            {
                m_logger.ErrorException("Error in updating track visibility", callaVexException);
                errMsg = m_MasterPage.Lang.Server[callaVexException.LanguageKey] + "\nDetails: " + callaVexException.Message;
            }
            catch (Exception exc)
            {
                // Unknown exceptions use their message as the phrase-book key.
                errMsg = m_MasterPage.Lang.Server[exc.Message];
                m_logger.ErrorException("Error in updating track visibility", exc);
            }            
            // Both labels are written on every click, so a stale success or error text from an
            // earlier click is replaced.
            LabelTrackVisibilityErrorMessage.Text = errMsg;
            LabelTrackVisibilityMessage.Text = infoMsg;
            m_logger.Trace("Exit ErrorMessage = {0}, Message = {1}", errMsg, infoMsg);
        }


        /// <summary>
        /// The link-button handlers only switch the view. Data loading and link highlighting happen
        /// in MultiViewPreferencesMain_ActiveViewChanged and the Activate handlers.
        /// </summary>
        protected void LinkButtonChangePassword_Click(object sender, EventArgs e)
        {
            this.MultiViewPreferencesMain.SetActiveView(this.ViewChangePassword);
        }

        protected void LinkButtonClickPosition_Click(object sender, EventArgs e)
        {
            this.MultiViewPreferencesMain.SetActiveView(this.ViewClickPossition);
        }

        protected void LinkButtonAddDevice_Click(object sender, EventArgs e)
        {
            this.MultiViewPreferencesMain.SetActiveView(this.ViewDevices);
        }

        protected void LinkButtonTrackSettings_Click(object sender, EventArgs e)
        {            
            // Clears the track visibility message before the track settings view is shown.
            LabelTrackVisibilityMessage.Text = string.Empty;
            this.MultiViewPreferencesMain.SetActiveView(this.ViewTrackSettings);
        }

        /// <summary>
        /// Rebinds the device list each time the devices view is activated.
        /// </summary>
        protected void ViewDevice_Activate(object sender, EventArgs e)
        {
            m_bindDeviceGrid();
        }

        /// <summary>
        /// Prefills the e-mail box each time the password view is activated.
        /// </summary>
        protected void ViewChangePassword_Activate(object sender, EventArgs e)
        {
            m_bindUserProperties();
        }

        /// <summary>
        /// Handles the delete event from the gridview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gvDevices_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Only the "DeleteDevice" command is handled. The command argument is parsed as the
            // device's integer ID.
            if (e.CommandName == "DeleteDevice")
            {                
                Device device = new Device();
                device.LoadByID(int.Parse(e.CommandArgument.ToString()));

                Privitix.Directory.Session session = m_MasterPage.PrivitixSession;
                // A device is removed only when a session exists and the device's owner ID equals
                // the session user's ID. In every other case the grid is rebound and nothing else
                // changes.
                if (session == null || device.DeviceOwner == null || device.DeviceOwner.ID != session.User.ID)
                {
                    m_logger.Error("Device = {0} is not owned by the current user, not removed", e.CommandArgument);
                    m_bindDeviceGrid();
                    return;
                }

                m_logger.Info("Removing Device = {0}, IMEI = {1}", device.DeviceName, device.IMEI);

                // Remove is followed by Update, and then the grid is rebound so the list reflects
                // the result.
                device.Remove();
                device.Update();
                m_bindDeviceGrid();
            }
        }

        protected void btCreateDevice_Click(object sender, EventArgs e)
        {
            string errMsg = string.Empty;
            try
            {
                // Builds a new Device owned by the freshly loaded GateUser of the session user,
                // then saves it with Update. The grid is rebound only if Update did not throw.
                Device newDevice = new Device();
                GateUser gateUser = new GateUser();
                gateUser.LoadByID(m_MasterPage.PrivitixSession.User.ID);
                newDevice.DeviceOwner = gateUser;
                newDevice.IMEI = tbIMEINr.Text;
                newDevice.DeviceName = tbDevName.Text;

                newDevice.Update();

                m_bindDeviceGrid();

                m_logger.Info("New Device = {0} IMEI = {1} added for user = {2}", newDevice.DeviceName, newDevice.IMEI, gateUser);
            }
            catch (DirectoryException directoryException)
            {
                m_logger.ErrorException("Exception when creating new Device", directoryException);
                errMsg = m_MasterPage.Lang.Server[directoryException.LanguageKey] + "\nDetails: " + directoryException.Message;
            }
            catch (WelmeRel.Online.CallaVexException callaVexException)
            {
                m_logger.ErrorException("Exception when creating new Device", callaVexException);
                errMsg = m_MasterPage.Lang.Server[callaVexException.LanguageKey] + "\nDetails: " + callaVexException.Message;
            }
            catch (Privitix.DAO.DAOException daoException)
            {
                // Data-access errors are reported with their LanguageKey text and details, like
                // directory errors.
                m_logger.ErrorException("Exception when creating new Device", daoException);
                errMsg = m_MasterPage.Lang.Server[daoException.LanguageKey] + "\nDetails: " + daoException.Message;
            }
            catch (Exception exc)
            {
                errMsg = m_MasterPage.Lang.Server[exc.Message];
                m_logger.ErrorException("Exception when creating new Device", exc);
            }
            // The label is cleared on success, because errMsg stays empty when no exception
            // occurs.
            this.lblErrorMessage.Text = errMsg;
        }

        /// <summary>
        /// Runs whenever the active view changes. The index order 0 to 3 is tied to the click
        /// position, password, devices and track settings controls used in each case. Each case
        /// sets the form's default button and bolds only its own link.
        /// </summary>
        protected void MultiViewPreferencesMain_ActiveViewChanged(object sender, EventArgs e)
        {
            switch (this.MultiViewPreferencesMain.ActiveViewIndex)
            {
                case 0:
                    // The click-position view rebinds the map and coordinates on every activation.
                    m_bindLatLon();
                    m_SetDefaultButton(this.ButtonChangeClickPosition.UniqueID);
                    this.LinkButtonChangePassword.Font.Bold = false;
                    this.LinkButtonAddDevices.Font.Bold = false;
                    this.LinkButtonClickPosition.Font.Bold = true;
                    this.LinkButtonTrackSettings.Font.Bold = false;
                    break;
                case 1:
                    m_SetDefaultButton(this.ButtonChangePassword.UniqueID);
                    this.LinkButtonChangePassword.Font.Bold = true;
                    this.LinkButtonClickPosition.Font.Bold = false;
                    this.LinkButtonAddDevices.Font.Bold = false;
                    this.LinkButtonTrackSettings.Font.Bold = false;
                    break;
                case 2:
                    m_SetDefaultButton(this.btAddDevice.UniqueID);
                    this.LinkButtonChangePassword.Font.Bold = false;
                    this.LinkButtonClickPosition.Font.Bold = false;
                    this.LinkButtonAddDevices.Font.Bold = true;
                    this.LinkButtonTrackSettings.Font.Bold = false;
                    break;
                case 3:
                    // Both the recorder filters and the visibility grid are reloaded each time the
                    // track settings view is shown.
                    m_bindTrackRecorderSettings();
                    m_bindTrackVisibilityGridView();
                    m_SetDefaultButton(this.ButtonTrackSettings.UniqueID);
                    this.LinkButtonChangePassword.Font.Bold = false;
                    this.LinkButtonClickPosition.Font.Bold = false;
                    this.LinkButtonAddDevices.Font.Bold = false;
                    this.LinkButtonTrackSettings.Font.Bold = true;
                    break;
            }
        }

        // Click position
        protected void ButtonChangeClickPosition_Click(object sender, EventArgs e)
        {
            m_logger.Trace("Enter");
            // isError starts true, so every path except a complete update shows its message in
            // red.
            bool isError = true;
            string message = string.Empty;
            Privitix.Directory.Session session = m_MasterPage.PrivitixSession;
            if (session != null)
            {
                try
                {
                    // Commas are replaced with dots before parsing. Input "18,5" and input "18.5"
                    // are therefore handled alike.
                    string strLon = this.tbNewLon.Value.Replace(',', '.');
                    string strLat = this.tbNewLat.Value.Replace(',', '.');
                    double lon = Privitix.Nmea.Parser.ParseNmeaDouble(strLon);
                    double lat = Privitix.Nmea.Parser.ParseNmeaDouble(strLat);
                    // Position takes longitude first, then latitude.
                    Position newPos = new Position(lon, lat);
                    // The manual position is reported as a stationary track point, with zero
                    // velocity and the current UTC time.
                    TrackPoint newTrackPoint = new TrackPoint(newPos, new Velocity(0.0, 0.0), DateTime.Now.ToUniversalTime());
                    m_reportPosition(newTrackPoint);
                    // Rebinding after the save refreshes the current-position labels. Because the
                    // input boxes are not empty, they show the values just entered.
                    m_bindLatLon();
                    message = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_UPDATEDMESSAGE"];
                    isError = false;
                }
                catch (InvalidCastException)
                {
                    message = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD"];
                }
                catch (FormatException)
                {
                    message = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDCOORD"];
                }
                catch (GeoArgumentException geoArgumentException)
                {
                    message = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_INVALIDGEOARGUMENTS"] + "\nDetails:" + geoArgumentException.Message;
                }
                catch (Exception exc)
                {
                    message = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_SETTINGPOS"] + "\nDetails:" + exc.Message;
                }
            }
            else
            {
                // Without a session the position is not changed and the generic error text is
                // shown.
                message = m_MasterPage.Lang.Server["BT_PREFS_CLICKPOS_ERROR_SETTINGPOS"];
            }

            if (isError)
            {
                LabelClickPositionMessage.ForeColor = Color.Red;
            }
            else
            {
                LabelClickPositionMessage.ForeColor = Color.Black;
            }
            LabelClickPositionMessage.Text = message;
            m_logger.Trace("Exit");
        }

        /// <summary>
        /// Loads the session user's devices through DeviceSearch and binds the resulting DataSet to
        /// gvDevices. It does nothing without a session.
        /// </summary>
        private void m_bindDeviceGrid()
        {
            if (this.m_MasterPage.PrivitixSession != null)
            {
                DeviceSearch deviceSearch = new DeviceSearch();
                deviceSearch.LoadByUserID(m_MasterPage.PrivitixSession.User.ID);
                gvDevices.DataSource = deviceSearch.ToDataSet();
                gvDevices.DataBind();
            }
        }

        /// <summary>
        /// Copies the session user's stored e-mail into the text box. It does nothing without a
        /// session.
        /// </summary>
        private void m_bindUserProperties()
        {
            if (this.m_MasterPage.PrivitixSession != null)
            {
                this.TextBoxEmailAddress.Text = m_MasterPage.PrivitixSession.User.Email;
            }
        }

        /// <summary>
        /// Writes the track point's position and velocity to a freshly loaded GateUser and saves
        /// it. The stored timestamp is the current UTC time, not the track point's time.
        /// </summary>
        private void m_reportPosition(TrackPoint tpNewPosition)
        {
            Privitix.Directory.Session session = m_MasterPage.PrivitixSession;
            if (session != null)
            {
                WelmeRel.Online.GateUser gateUser = new WelmeRel.Online.GateUser();
                gateUser.LoadByID(session.User.ID);
                gateUser.Position = tpNewPosition.Position;
                gateUser.Velocity = tpNewPosition.Velocity;
                gateUser.UtcTimeStamp = DateTime.Now.ToUniversalTime();
                gateUser.Update();
                m_logger.Info("New position set for User = {0}, New TrackPoint = {1}", gateUser, tpNewPosition);
            }
        }

        /// <summary>
        /// Sets both the default button and the default focus of the master page's form to the same
        /// control. The Enter key then submits that button and the cursor starts there. Nothing
        /// happens if the page has no form.
        /// </summary>
        private void m_SetDefaultButton(string uniqueID)
        {
            if (m_MasterPage.Page.Form != null)
            {
                m_MasterPage.Page.Form.DefaultButton = uniqueID;
                m_MasterPage.Page.Form.DefaultFocus = uniqueID;
            }
        }

        /// <summary>
        /// The following settings are loaded from the web.config.
        /// </summary>
        public string getServerAddress
        {
            get
            {
                // Returns the "ServiceAddress" app setting. When the key is absent, "localhost" is
                // returned instead.
                string sReturn = null;
                if (ConfigurationManager.AppSettings["ServiceAddress"] != null)
                {
                    sReturn = ConfigurationManager.AppSettings["ServiceAddress"];
                }
                if (sReturn == null)
                {
                    sReturn = "localhost";
                }
                return sReturn;
            }
        }

        public int getServicePort
        {
            get
            {
                // -1 marks "no port read". A missing key, or a configured value of -1, falls back
                // to 30175.
                int iReturn = -1;
                if (ConfigurationManager.AppSettings["NmeaPort"] != null)
                {
                    try
                    {
                        iReturn = int.Parse(ConfigurationManager.AppSettings["NmeaPort"]);
                    }
                    catch (FormatException)
                    {
                        throw new ConfigurationErrorsException(string.Format("NmeaPort settings are in wrong format, only numbers are allowed. Found setting: {0}", ConfigurationManager.AppSettings["NmeaPort"]));
                    }
                }
                if (iReturn == -1)
                {
                    iReturn = 30175;
                }
                return iReturn;
            }
            
        }

        /// <summary>
        /// Important as the public flag field is different depending on the database type
        /// </summary>
        /// <returns></returns>
        private string m_PublicFieldName()
        {
            // string.Compare here is case-sensitive. Only an exact "MSSQL" selects "public_flag",
            // and any other value, including null, selects "public".
            if (string.Compare(DAOFactory.DatabaseType, "MSSQL") == 0)
            {
                return "public_flag";
            }
            else
            {
                return "public";
            }
        }
    }
}
