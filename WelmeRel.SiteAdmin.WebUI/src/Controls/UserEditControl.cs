using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.License;
using Privitix.Nmea.Command;
using Privitix.Web.UI;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.SiteAdmin.WebUI.Controls;
using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Base of SiteAdmin's user editor (SiteAdminUserEditControl): creates (user ID -1) or edits a user of
    /// the session's application (username, name, surname, e-mail, password, roles) or removes it, and
    /// raises Save, Cancel or Delete with the user ID. A new user joins the application as administrator
    /// (the SiteAdmin application's users all are). The markup of a subclass holds these controls.
    /// </summary>
    public class UserEditControl : UserControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected TextBox TextBoxUsername;
        protected TextBox TextBoxName;
        protected TextBox TextBoxSurname;
        protected TextBox TextBoxEmail;
        protected TextBox TextBoxPassword1;
        protected TextBox TextBoxPassword2;
        protected CheckBoxList CheckBoxListRoles;
        protected Label LabelErrorMessage;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Button ButtonDelete;

        public event UserEditEventHandler Save;
        public event UserEditEventHandler Cancel;
        public event UserEditEventHandler Delete;

        /// <summary>
        /// The edited user, -1 for a new one; kept in view state.
        /// </summary>
        protected int UserID
        {
            // A missing entry reads as -1, not 0; IDs of 0 or less all mean a new user.
            get { return ViewState[UniqueID + "_USER_ID"] == null ? -1 : (int)ViewState[UniqueID + "_USER_ID"]; }
            set { ViewState[UniqueID + "_USER_ID"] = value; }
        }

        /// <summary>
        /// Fills the form with the user (empty for -1) and the application's roles, the user's ones checked.
        /// </summary>
        public void InitControl(int iUserID)
        {
            // An ID of 0 or below becomes -1, so later tests only need to check for a value
            // greater than 0.
            this.UserID = iUserID > 0 ? iUserID : -1;
            this.LabelErrorMessage.Text = string.Empty;
            // Passwords are never written back into the form; leaving both boxes empty on Save
            // keeps the stored password.
            this.TextBoxPassword1.Text = string.Empty;
            this.TextBoxPassword2.Text = string.Empty;

            GateUser user = null;
            if (this.UserID > 0)
            {
                user = new GateUser();
                user.LoadByID(this.UserID);
            }
            this.TextBoxUsername.Text = user != null ? user.Username : string.Empty;
            this.TextBoxName.Text = user != null ? user.Name : string.Empty;
            this.TextBoxSurname.Text = user != null ? user.Surname : string.Empty;
            this.TextBoxEmail.Text = user != null ? user.Email : string.Empty;
            // Only a stored user can be removed.
            this.ButtonDelete.Visible = user != null;

            this.CheckBoxListRoles.Items.Clear();
            foreach (RoleTag role in m_GetRoles())
            {
                ListItem item = new ListItem(role.Name, role.ID.ToString());
                // For a new user no role is checked.
                item.Selected = user != null && role.IsInTag(user.ID);
                this.CheckBoxListRoles.Items.Add(item);
            }
        }

        /// <summary>
        /// Validates the form, writes the user and its role memberships in one transaction, then
        /// notifies the service and raises Save; failures are logged and shown.
        /// </summary>
        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            this.LabelErrorMessage.Text = string.Empty;
            try
            {
                string strError = m_Validate();
                if (strError != null)
                {
                    this.LabelErrorMessage.Text = strError;
                    return;
                }

                Application app = Privitix.Directory.Session.CurrentSession.Application;
                GateUser user = new GateUser();
                // Both -1 and 0 count as new.
                bool bNew = this.UserID <= 0;

                using (AutoTransaction transaction = new AutoTransaction())
                {
                    if (!bNew)
                    {
                        user.LoadByID(this.UserID);
                    }
                    user.Username = this.TextBoxUsername.Text.Trim();
                    user.Name = this.TextBoxName.Text.Trim();
                    user.Surname = this.TextBoxSurname.Text.Trim();
                    user.Email = this.TextBoxEmail.Text.Trim();
                    // An empty box leaves the stored password alone; for a new user, m_Validate
                    // has already required a valid one.
                    if (this.TextBoxPassword1.Text.Length > 0)
                    {
                        user.Password = this.TextBoxPassword1.Text;
                    }
                    if (bNew)
                    {
                        // Only a new user is activated here; an existing user's state is left as
                        // it is.
                        user.IsActivated = true;
                    }
                    // This must run before AddAdministrator and the role loop, which both use
                    // user.ID.
                    user.Update();

                    if (bNew)
                    {
                        app.AddAdministrator(user);
                    }

                    // Each listed role is loaded, and written only when its membership of this
                    // user changes; the master role and hidden roles are not listed, so they are
                    // never touched.
                    foreach (ListItem item in this.CheckBoxListRoles.Items)
                    {
                        RoleTagWriter role = new RoleTagWriter();
                        role.LoadByApplicationAndID(app.ID, Convert.ToInt32(item.Value));
                        bool bInRole = role.UserIDs.Contains(user.ID);
                        if (item.Selected && !bInRole)
                        {
                            role.UserIDs.Add(user.ID);
                            role.Update();
                        }
                        else if (!item.Selected && bInRole)
                        {
                            role.UserIDs.Remove(user.ID);
                            role.Update();
                        }
                    }

                    // These run before Commit, so if the user limit or the license check throws,
                    // the new user and its roles are undone.
                    app.CheckMaxUsers();
                    LicenseManager licMgr = new LicenseManager();
                    licMgr.CheckValid();
                    transaction.Commit();
                }

                // This runs after Commit; m_NotifyServer catches its own errors, so a failed
                // notification never undoes the save.
                m_NotifyServer(user.ID, false);
                // A new user now has its stored ID, so the next Save updates it instead of
                // creating another user.
                this.UserID = user.ID;

                if (this.Save != null)
                {
                    this.Save(this, user.ID);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                this.LabelErrorMessage.Text = ex.Message;
            }
        }

        protected void ButtonCancel_Click(object sender, EventArgs e)
        {
            if (this.Cancel != null)
            {
                this.Cancel(this, this.UserID);
            }
        }

        /// <summary>
        /// Takes the user out of the application (roles, tags, groups), which removes the account left in no group.
        /// </summary>
        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            this.LabelErrorMessage.Text = string.Empty;
            int iUserID = this.UserID;
            try
            {
                if (iUserID > 0)
                {
                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        GateUser user = new GateUser();
                        user.LoadByID(iUserID);
                        Privitix.Directory.Session.CurrentSession.Application.RemoveUserFromApplication(user, Privitix.Directory.Session.CurrentSession.User, true);
                        transaction.Commit();
                    }
                    // bRemoved is true, so no update is pushed for a user that no longer exists.
                    m_NotifyServer(iUserID, true);
                }

                if (this.Delete != null)
                {
                    this.Delete(this, iUserID);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                this.LabelErrorMessage.Text = ex.Message;
            }
        }

        /// <summary>
        /// The roles a user may be given: those of the application but the master role and hidden ones.
        /// </summary>
        private List<RoleTag> m_GetRoles()
        {
            Application app = Privitix.Directory.Session.CurrentSession.Application;
            List<RoleTag> lstRoles = new RoleManager(app.ID, app.BOType).GetRoles().FindAll(
                rt => rt.Kind != RoleTagKind.Master && !rt.IsHidden);
            // Names are compared case-insensitively and without regard to culture; for example,
            // "admin" sorts before "Drivers".
            lstRoles.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            return lstRoles;
        }

        /// <summary>
        /// The first fault of the form, or null.
        /// </summary>
        private string m_Validate()
        {
            string strUsername = this.TextBoxUsername.Text.Trim();
            // The checks run in order and the first failure is the message shown.
            if (!User.IsValidUsername(strUsername))
            {
                return "Invalid username";
            }
            // An empty e-mail address is allowed; only a non-empty one must be valid.
            if (this.TextBoxEmail.Text.Trim().Length > 0 && !User.IsValidEmail(this.TextBoxEmail.Text.Trim()))
            {
                return "Invalid e-mail address";
            }
            // The two boxes are compared untrimmed, so a trailing space counts as a difference.
            if (this.TextBoxPassword1.Text != this.TextBoxPassword2.Text)
            {
                return "The passwords do not match";
            }
            // A new user must pass IsValidPassword even with empty boxes; an existing user is
            // checked only when a new password is typed. For example, editing with both boxes
            // empty passes.
            if ((this.UserID <= 0 || this.TextBoxPassword1.Text.Length > 0) && !User.IsValidPassword(this.TextBoxPassword1.Text))
            {
                return "Invalid password";
            }

            User other = new User();
            try
            {
                // UserNotFoundException means the name is free.
                other.LoadByUsername(strUsername);
            }
            catch (Privitix.Directory.DAO.UserNotFoundException)
            {
                other = null;
            }
            // Finding the edited user's own name is not a conflict; a new user has ID -1, so any
            // stored match conflicts.
            if (other != null && other.ID > 0 && other.ID != this.UserID)
            {
                return "The username is already in use";
            }
            return null;
        }

        /// <summary>
        /// Tells the service about the changed user (a removed one has none to push) and clears the authentication
        /// caches; best effort.
        /// </summary>
        private void m_NotifyServer(int iUserID, bool bRemoved)
        {
            // This sits outside the try, so the local clear happens even when the service cannot
            // be reached.
            AuthenticationManager.Clear();
            try
            {
                if (!bRemoved)
                {
                    WelmeRelClientTrust.Execute(new PushUpdatedUserCmdBuilder(iUserID));
                }
                WelmeRelClientTrust.Execute(new Cache(new AuthenticationManager(), ICacheAction.Clear, (string)null));
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller never learns that the notification failed.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        protected override void DisplayMessage(string strMessage, string strCssClass)
        {
            WelmeRel.SiteAdmin.WebUI.SiteAdmin admin = this.Page as WelmeRel.SiteAdmin.WebUI.SiteAdmin;
            if (admin != null)
            {
                admin.DisplayMessage(strMessage, strCssClass);
            }
        }
    }
}
