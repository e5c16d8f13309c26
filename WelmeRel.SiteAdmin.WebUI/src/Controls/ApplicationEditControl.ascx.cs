/*
 * Edits one application in the site admin UI. InitControl checks the _EditApplication privilege,
 * then SetupView picks which sub-panels show from the application's BOType, and only the visible
 * panels are filled; while a merge or batch update is pending, an "updating" panel replaces the
 * form. ButtonSave_Click validates this control, its properties and its quotas, then writes
 * everything inside an AutoTransaction and, after commit, removes administrators through server
 * commands and resets caches. ButtonConfirmDelete_Click sets the deleted flag and then notifies
 * the server, clearing the flag again if that step fails. ApplicationID is kept in ViewState, so
 * InitControl must run before any of the postback handlers.
 */
using Privitix.Directory;
using Privitix.Directory.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    using Privitix.DAO;
    using Privitix.Directory;
    using Privitix.Directory.Security;
    using Privitix.Message;
    using Privitix.Nmea;
    using Privitix.Nmea.Command;
    using Privitix.License;
    using Privitix.Validation;
    using WelmeRel.Online;
    using WelmeRel.Online.Batch.Command;
    using WelmeRel.Online.Command;
    using WelmeRel.Online.Directory;
    using WelmeRel.Online.Directory.Command;
    using WelmeRel.Online.Net.Tcp;
    using NLog;
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

    /// <summary>
    /// Handlers receive the raising control and the application id it was editing.
    /// </summary>
    public delegate void ApplicationEditEventHandler(ApplicationEditControl appControl, int iAppID);

    public partial class ApplicationEditControl : Privitix.Web.UI.UserControlBase, IValidatable
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised from ButtonCancel_Click; an exception thrown by a handler is logged and not
        /// passed on.
        /// </summary>
        public event ApplicationEditEventHandler Cancel = null;

        /// <summary>
        /// Raised at the end of ButtonSave_Click, only when the errors list is empty.
        /// </summary>
        public event ApplicationEditEventHandler Saved = null;

        /// <summary>
        /// Raised after the server accepted the removal command; if a handler throws, the deleted
        /// flag is reset and the delete reports an error.
        /// </summary>
        public event ApplicationEditEventHandler Deleted = null;

        /// <summary>
        /// Resets the error display, stores the id, then fills the summary and every visible
        /// sub-control from the stored application and its settings.
        /// </summary>
        public virtual void InitControl(int iApplicationID)
        {
            // Clear any potential error/warning message
            this.LabelApplicationNameError.Text = string.Empty;
            this.SummaryErrorImage.Visible = false;
            this.VisibleFieldset.Value = "";

            // Stored before the privilege check, so m_IsUpdating and later postbacks read this id
            // even when the check below returns early.
            this.ApplicationID = iApplicationID;

            // Ids of zero or below are only logged; nothing is loaded and the panels keep their
            // previous state.
            if (iApplicationID > 0)
            {
                Application app = (Application)BOItem.CreateBoItem("applications", "application_id", iApplicationID);

                try
                {
                    // On an AuthorizationException the page shows the message and the method
                    // returns before any application data reaches the form.
                    ApplicationTagManager.AssertTaggedApplicationPrivilege("_EditApplication", iApplicationID, app.BOType);
                }
                catch (AuthorizationException ex)
                {
                    ((SiteAdmin)Page).TriggerError(ex.Message);
                    return;
                }

                ApplicationSettings appSettings = SettingsManager.GetApplicationSettings(iApplicationID);

                // Must run before the Visible checks below, because it decides which child
                // controls get initialised at all.
                SetupView(app);

                this.TextBoxApplicatinName.Text = app.Name;
                this.TextBoxDescription.Text = app.Description;

                this.ApplicationSummary.InitControl(app);

                // With a pending update, the name, description and summary are still shown, but
                // the edit form is hidden and no child control is initialised.
                if (m_IsUpdating())
                {
                    PlaceHolderIsUpdating.Visible = true;
                    PlaceHolderWrapper.Visible = false;
                    return;
                }

                this.ApplicationProperties.InitControl();
                this.ApplicationProperties.ExpireUTC = app.Expire;
                this.ApplicationProperties.MaxUsers = app.MaxUsers;
                this.ApplicationProperties.LogoutURL = appSettings.GetValue(Privitix.Web.Application.SettingsKeys.URL_LOGOUT) as string;
                this.ApplicationProperties.PasswordExpiresDays = app.PasswordExpireDays;
                // Falls back to "1" when the LIVE_DATA setting is absent or not a string.
                this.ApplicationProperties.LiveData = appSettings.GetValue(Privitix.Web.Application.SettingsKeys.LIVE_DATA) as string ?? "1";

                if (this.PlaceHolderLocalization.Visible == true)
                {
                    this.LocalizationControl.InitControl(app);
                }

                if (this.PlaceHolderAutoLogout.Visible == true)
                {
                    this.AutoLogoutControl.InitControl(app);
                }

                // SetupView hides this control for SiteAdminApplication, so administrators are
                // only loaded for other types.
                if (this.ApplicationAdministrator.Visible)
                {
                    GateUserReader gateUserReader = new GateUserReader();

                    RoleTagWriter roleTagWriter = new RoleTagWriter();
                    roleTagWriter.LoadByName("_Administrator", iApplicationID);

                    // If no "_Administrator" role tag exists for this application (ID not above
                    // zero), the administrator list starts empty.
                    List<GateUserBag> gateUsers = roleTagWriter.ID > 0
                    ? new List<GateUserBag>(gateUserReader.GetUsersInTags(new int[] { roleTagWriter.ID }, 0, -1, false))
                    : new List<GateUserBag>();

                    this.ApplicationAdministrator.InitControl(gateUsers);
                }

                if (this.PlaceHolderApplicationPrivileges.Visible)
                {
                    this.ApplicationPrivileges.InitControl(app, ((SiteAdmin)Page).GetUnfilteredLayout());
                }

                if (PlaceHolderTemplate.Visible)
                {
                    this.ApplicationTemplate.InitControl(app.ID, app.BOType);
                }

                if (PlaceHolderWorkspace.Visible)
                {
                    this.ApplicationWorkspace.InitControl(app.ID, app.BOType);
                    // A missing LastWorkspace setting converts to 0; ButtonSave_Click removes the
                    // setting again when the selection is 0 or below.
                    this.ApplicationWorkspace.SelectedWorkspace = Convert.ToInt32(appSettings.GetValue("LastWorkspace"));
                }

                if (this.PlaceHolderApplicationTags.Visible)
                {
                    this.ApplicationTags.InitializeControl(app.ID);
                }

                if (this.PlaceHolderApplicationQuotas.Visible)
                {
                    this.ApplicationQuotas.InitControl(app.ID);
                }
            }
            else
            {
                m_nlog.Error("ApplicationEditControl initated with ApplicationID <= 0");
            }
        }

        /// <summary>
        /// The ViewState key is prefixed with the control's ID, so two instances on one page keep
        /// separate values; before any set it returns 0.
        /// </summary>
        public int ApplicationID
        {
            get
            {
                return Convert.ToInt32(ViewState[this.ID + "appid"]);
            }
            set
            {
                ViewState[this.ID + "appid"] = value;
            }
        }

        /// <summary>
        /// Looks at the latest merge and batch-edit queue items for this application. A permanent
        /// failure of the merge item is checked first, then one of the batch item; a failure only
        /// shows an error and returns false, so the form is shown. Otherwise any item not yet
        /// Delivered shows the info message and returns true. Example: merge Delivered, batch still
        /// queued gives true; merge PermanentFailure with batch still queued gives false, because
        /// the first branch wins.
        /// </summary>
        private bool m_IsUpdating()
        {
            bool retValue = false;
            // Check if Merge or Batch Update is in progress
            CmdQueueItemBag item1 = MergeApplicationCmdExe.GetLatestItem(ApplicationID);
            CmdQueueItemBag item2 = BatchEditApplicationCmdExe.GetLatestItem(ApplicationID);
            if (item1 != null && item1.DeliveryStatus == DeliveryStatus.PermanentFailure)
            {
                m_HandleError(item1);
            }
            else if (item2 != null && item2.DeliveryStatus == DeliveryStatus.PermanentFailure)
            {
                m_HandleError(item2);
            }
            else if ((item1 != null && item1.DeliveryStatus != DeliveryStatus.Delivered) ||
                (item2 != null && item2.DeliveryStatus != DeliveryStatus.Delivered))
            {
                ((SiteAdmin)Page).TriggerInfo("Updating... This page will be refreshed automatically when done. Leaving this page will not interrupt the update.");

                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// The error is shown only while the item was queued less than two minutes ago: queued 90
        /// seconds ago it appears, queued 150 seconds ago nothing is shown.
        /// </summary>
        private void m_HandleError(CmdQueueItemBag cqi)
        {
            // Only show an old error for 2 minutes
            DateTime dt = DateTime.UtcNow - TimeSpan.FromMinutes(2.0);
            if (cqi.TimestampQueued > dt)
            {
                ((SiteAdmin)Page).TriggerError("An error occurred: " + HttpUtility.HtmlEncode(cqi.ErrorDesc) + "<br />See the error log for more details. (This error message will disappear within 2 minutes)");
            }
        }

        /// <summary>
        /// Clears the application settings cache and reports success; if loading or the reset
        /// throws, it reports only a permanent failure of the latest merge item. In every case it
        /// ends by navigating to the application search page.
        /// </summary>
        protected void ButtonIsUpdating_Click(object sender, EventArgs e)
        {
            try
            {
                Application app = (Application)BOItem.CreateBoItem("applications", "application_id", this.ApplicationID);
                SettingsManager.ResetApplicationCache(this.ApplicationID);

                ((SiteAdmin)Page).TriggerSuccess("The application was updated successfully.");
                ((SiteAdmin)Page).SwitchState = ApplicationID.ToString();
            }
            catch (Exception)
            {
                CmdQueueItemBag item = MergeApplicationCmdExe.GetLatestItem(ApplicationID);
                if (item != null && item.DeliveryStatus == DeliveryStatus.PermanentFailure)
                {
                    ((SiteAdmin)Page).TriggerError("An error occurred: " + HttpUtility.HtmlEncode(item.ErrorDesc) + "<br />See the error log for more details.");
                }
            }
            ((SiteAdmin)Page).NavigateTo("Applications", "Search and Manage");
        }

        /// <summary>
        /// Starts from defaults (all optional panels hidden, privileges and delete button shown),
        /// then adjusts by BOType, which is compared to the full type names as strings.
        /// </summary>
        protected virtual void SetupView(Application app)
        {
            this.PlaceHolderApplicationTags.Visible = false;
            PlaceHolderApplicationProperties.Visible = false;
            PlaceHolderLocalization.Visible = false;
            PlaceHolderAutoLogout.Visible = false;
            PlaceHolderTemplate.Visible = false;
            PlaceHolderWorkspace.Visible = false;
            PlaceHolderApplicationQuotas.Visible = false;
            this.PlaceHolderApplicationPrivileges.Visible = true;

            btnDelte.Visible = true;

            // VehicleTracker applications get every panel; the delete button then follows the
            // _DeleteApplication privilege instead of always showing.
            if (app.BOType == typeof(WelmeRel.VehicleTracker.VehicleTrackerApplication).FullName)
            {
                PlaceHolderApplicationTags.Visible = true;
                PlaceHolderApplicationProperties.Visible = true;
                this.PlaceHolderLocalization.Visible = true;

                PlaceHolderAutoLogout.Visible = true;
                PlaceHolderTemplate.Visible = true;
                PlaceHolderWorkspace.Visible = true;
                PlaceHolderApplicationQuotas.Visible = true;

                btnDelte.Visible = ApplicationTagManager.CheckTaggedApplicationPrivilege("_DeleteApplication",
                    app.ID, app.BOType);
            }

            // The site admin application itself can never be deleted, and its administrators and
            // privileges are not edited here.
            if (app.BOType == typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName)
            {
                btnDelte.Visible = false;
                ApplicationAdministrator.Visible = false;
                PlaceHolderApplicationPrivileges.Visible = false;
            }
        }

        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            m_nlog.Info("Save application");

            // Collects validation and save errors; Saved is raised only if this is still empty at
            // the end.
            List<ValidationError> errors = new List<ValidationError>();

            try
            {
                // A fresh Validator for each of the three targets; all three run even when an
                // earlier one found errors, so every message is gathered in one pass.
                Validator validator = new Validator();
                errors.AddRange(validator.Validate(this));

                validator = new Validator();
                errors.AddRange(validator.Validate(this.ApplicationProperties));

                validator = new Validator();
                errors.AddRange(validator.Validate(this.ApplicationQuotas));

                if (errors.Count == 0)
                {
                    Application app = (Application)BOItem.CreateBoItem("applications", "application_id", this.ApplicationID);

                    // The privilege is checked again on save, since a postback does not pass
                    // through InitControl's check.
                    ApplicationTagManager.AssertTaggedApplicationPrivilege("_EditApplication", ApplicationID, app.BOType);

                    try
                    {
                        // All database writes up to Commit happen inside this block; an exception
                        // before Commit skips it and lands in the inner catch below.
                        using (AutoTransaction transaction = new AutoTransaction())
                        {
                            ApplicationSettings appSettings = new ApplicationSettings();
                            appSettings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, ApplicationID);

                            // Both lists are taken from the administrator control before anything
                            // is written.
                            var newUsers = this.ApplicationAdministrator.CollectNewUsers();
                            var removedUsers = this.ApplicationAdministrator.CollectRemovedUsers();
                            //Add new users
                            foreach (var guAdd in newUsers)
                            {
                                // Users not yet stored are inserted first; once the transaction
                                // completes successfully, the callback pushes the user to the
                                // server and clears the authentication cache. Callback failures
                                // are only logged.
                                if (guAdd.IsNew)
                                {
                                    guAdd.Update();

                                    TransactionDoneHelper.OnTransactionDone((Transaction trans, bool success) =>
                                    {
                                        if (success)
                                        {
                                            try
                                            {
                                                //Add to store
                                                PushUpdatedUserCmdBuilder cmd = new PushUpdatedUserCmdBuilder(guAdd.ID);
                                                WelmeRelClientTrust.Execute(cmd);
                                                WelmeRelClientTrust.Execute(new Cache(new AuthenticationManager(), ICacheAction.Clear, null));
                                            }
                                            catch (Exception ex)
                                            {
                                                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                                            }
                                        }
                                    });
                                }

                                // Every collected user, new or existing, is attached as
                                // administrator.
                                app.AddAdministrator(guAdd);
                            }

                            app.Name = this.TextBoxApplicatinName.Text;
                            app.Description = this.TextBoxDescription.Text;
                            app.Expire = this.ApplicationProperties.ExpireUTC;
                            app.MaxUsers = this.ApplicationProperties.MaxUsers;
                            app.PasswordExpireDays = this.ApplicationProperties.PasswordExpiresDays;

                            // An empty logout URL removes the setting rather than storing an empty
                            // value.
                            if (!string.IsNullOrEmpty(this.ApplicationProperties.LogoutURL))
                                appSettings.SetValue(Privitix.Web.Application.SettingsKeys.URL_LOGOUT, this.ApplicationProperties.LogoutURL);
                            else
                                appSettings.RemoveValue(Privitix.Web.Application.SettingsKeys.URL_LOGOUT);

                            // The workspace setting is touched only when the workspace control is
                            // visible, which SetupView allows only for VehicleTracker
                            // applications.
                            if (this.ApplicationWorkspace.Visible)
                            {
                                if (this.ApplicationWorkspace.SelectedWorkspace > 0)
                                    appSettings.SetValue("LastWorkspace", this.ApplicationWorkspace.SelectedWorkspace);
                                else
                                    appSettings.RemoveValue("LastWorkspace");
                            }

                            // LIVE_DATA is always written, even when unchanged.
                            appSettings.SetValue(Privitix.Web.Application.SettingsKeys.LIVE_DATA, this.ApplicationProperties.LiveData);
                            app.Update();
                            appSettings.Update();

                            // Removes the LIVE_DATA value from all user settings in this namespace
                            // that carry it, so users fall back to the application's value.
                            if (this.ApplicationProperties.OverrideLiveData)
                            {
                                //Override all users live data so it becomes the same
                                UserSettings sets = new UserSettings();
                                sets.LoadByValueNameAndNamespace(Privitix.Web.Application.SettingsKeys.LIVE_DATA, Settings.WelmeRelServerNamespace);
                                sets.RemoveValues(Privitix.Web.Application.SettingsKeys.LIVE_DATA);
                                sets.Update();
                            }

                            // Visible also reads false when a parent placeholder is hidden, so
                            // these checks follow the choices made in SetupView.
                            if (this.LocalizationControl.Visible)
                            {
                                this.LocalizationControl.Save(app);
                            }

                            if (this.AutoLogoutControl.Visible)
                            {
                                AutoLogoutControl.Save(app);
                            }

                            if (this.ApplicationPrivileges.Visible)
                            {
                                this.ApplicationPrivileges.Save();
                            }

                            if (this.ApplicationQuotas.Visible)
                            {
                                this.ApplicationQuotas.Save(app.ID);
                            }

                            // These checks run after all writes and before Commit, so an exception
                            // from either leaves Commit unreached.
                            app.CheckMaxUsers();

                            LicenseManager licMgr = new LicenseManager();
                            licMgr.CheckValid();

                            transaction.Commit();

                            m_nlog.Info("Saved application {0}", app);

                            // Removals go to the server only after Commit, each over its own
                            // trusted connection. A failure is rethrown into the inner catch,
                            // which skips the remaining users and the cache resets below, although
                            // the database changes are already committed.
                            foreach (GateUser gu in removedUsers)
                            {
                                try
                                {
                                    m_nlog.Info("Deleting User = {0}", gu.ID);
                                    RemoveUserCmdBuilder cmd = new RemoveUserCmdBuilder(gu.ID, this.ApplicationID);

                                    WelmeRelClientTrust client = new WelmeRelClientTrust();
                                    client.ConnectTrusted();
                                    client.CmdToServer(cmd);
                                    client.Disconnect();
                                }
                                catch (Exception ex)
                                {
                                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                                    m_nlog.Error("Exception removing user = {0} from application = {1}", gu.ID, this.ApplicationID);

                                    throw ex;
                                }
                            }

                            // Resets the local application cache, and the mirrorer triggers the
                            // same reset.
                            SettingsManager.ResetApplicationCache(app.ID);

                            SettingsManager.SettingsManagerMirrorer mirrorer = new SettingsManager.SettingsManagerMirrorer();
                            mirrorer.TriggerResetApplicationCache(app.ID);

                            // User settings caches are reset only when per-user LIVE_DATA values
                            // were removed above.
                            if (this.ApplicationProperties.OverrideLiveData)
                            {
                                SettingsManager.ResetUserSettingsCache(0);
                                mirrorer.TriggerResetUserSettingsCache(0);
                            }

                            UserTagStore.GetInstance().ClearApplication(app.ID);

                            // When privileges were saved, the current web session is removed from
                            // AuthenticationManager.
                            if (this.ApplicationPrivileges.Visible)
                            {
                                AuthenticationManager.RemoveSession(WebContext.Session.ID);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        m_nlog.Error("Error saving application. Message = {0}", ex.Message);
                        errors.Add(new ValidationError(ex.Message, Severity.Error));
                    }
                }
            }
            catch (AuthorizationException ex)
            {
                ((SiteAdmin)Page).TriggerError(ex.Message);
            }
            catch (Exception ex)
            {
                // Reached by failures outside the inner block, such as validation or loading the
                // application.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error loading application for save. Message: {0}", ex.Message);
                errors.Add(new ValidationError(ex.Message, Severity.Error));
            }

            try
            {
                // The success message is shown only when a Saved handler is attached; exceptions
                // from handlers are logged and not passed on.
                if (errors.Count == 0 && Saved != null)
                {
                    Saved(this, this.ApplicationID);

                    ((SiteAdmin)Page).TriggerSuccess("Saved application successfully!");
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Exception throwed in Save event. Message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sets the deleted flag first, then sends RemoveApplicationCmdBuilder to the server. If
        /// the server call or a Deleted handler throws, the flag is set back to false and stored,
        /// and the outer catch shows the error.
        /// </summary>
        protected virtual void ButtonConfirmDelete_Click(object sender, EventArgs e)
        {
            try
            {
                Application app = (Application)BOItem.CreateBoItem("applications", "application_id", this.ApplicationID);

                ApplicationTagManager.AssertTaggedApplicationPrivilege("_DeleteApplication", this.ApplicationID, app.BOType);

                app.Deleted = true;
                app.Update();

                m_nlog.Info("Delete application {0}", app);

                try
                {
                    WelmeRelClientTrust client = new WelmeRelClientTrust();
                    client.ConnectTrusted();
                    client.CmdToServer(new RemoveApplicationCmdBuilder(this.ApplicationID));
                    client.Disconnect();

                    if (Deleted != null)
                        Deleted(this, this.ApplicationID);

                    m_nlog.Info("Application deleted");
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Error while delete the application. Message: {0}", ex.Message);
                    app.Deleted = false;
                    app.Update();
                    throw ex;
                }
            }
            catch (AuthorizationException ex)
            {
                ((SiteAdmin)Page).TriggerError(ex.Message);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error loading application for delete. Message: {0}", ex.Message);
                ((SiteAdmin)Page).TriggerError("An error occurred: " + ex.Message);
            }
        }

        protected virtual void ButtonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Only raises the event; nothing is saved or reset here.
                if (Cancel != null)
                    Cancel(this, this.ApplicationID);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Exception throwed in Cancel event. Message: {0}", ex.Message);
            }
        }

        #region IValidatable Members

        /// <summary>
        /// An iterator, so the label and image change only when the caller enumerates it (AddRange
        /// in ButtonSave_Click does). It yields one error for an empty name and nothing otherwise.
        /// </summary>
        [CustomValidation("APP_SAVE")]
        public IEnumerable<ValidationError> Validate()
        {
            if (string.IsNullOrEmpty(this.TextBoxApplicatinName.Text))
            {
                SummaryErrorImage.Visible = true;
                LabelApplicationNameError.Text = "Application name cannot be blank";
                yield return new ValidationError("Application name cannot be blank", Severity.Error);
            }
        }

        #endregion
    }
}
