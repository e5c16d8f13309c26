using System;
using System.Web.UI.WebControls;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.License;
using Privitix.Web.UI;
using WelmeRel.Online.Directory;
using WelmeRel.SiteAdmin.WebUI;
using WelmeRel.SiteAdmin.WebUI.Controls;
using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Base of SiteAdmin's role editor (SiteAdminRoleEditControl): edits a role of the session's application
    /// (name, description, members, and its privileges through an ApplicationPrivilegesControl), creates a
    /// new role from a copy of another one, or removes a role, and raises Save, Cancel or Delete with the
    /// role ID. The master role, hidden roles and (for removal) the default "_" roles are refused. The
    /// markup of a subclass holds these controls.
    /// </summary>
    public class RoleEditControl : UserControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected TextBox TextBoxName;
        protected TextBox TextBoxDescription;
        protected CheckBoxList CheckBoxListUsers;
        protected ApplicationPrivilegesControl Privileges;
        protected Label LabelErrorMessage;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Button ButtonDelete;

        public event RoleEditEventHandler Save;
        public event RoleEditEventHandler Cancel;
        public event RoleEditEventHandler Delete;

        /// <summary>
        /// The edited role, 0 for a new one (a copy); kept in view state.
        /// </summary>
        protected int RoleID
        {
            // The key includes UniqueID so that two editors on one page keep separate IDs; a
            // missing entry reads as 0, which means a new role.
            get { return ViewState[UniqueID + "_ROLE_ID"] == null ? 0 : (int)ViewState[UniqueID + "_ROLE_ID"]; }
            set { ViewState[UniqueID + "_ROLE_ID"] = value; }
        }

        /// <summary>
        /// The role a new role is copied from; kept in view state.
        /// </summary>
        protected int CloneSourceID
        {
            // A missing entry reads as 0, which means there is no role to copy privileges from.
            get { return ViewState[UniqueID + "_CLONE_ID"] == null ? 0 : (int)ViewState[UniqueID + "_CLONE_ID"]; }
            set { ViewState[UniqueID + "_CLONE_ID"] = value; }
        }

        /// <summary>
        /// Fills the form with the role, or with the role to copy when bCopy.
        /// </summary>
        public void InitControl(int iRoleID, bool bCopy)
        {
            this.LabelErrorMessage.Text = string.Empty;

            Application app = Privitix.Directory.Session.CurrentSession.Application;
            RoleTag role = new RoleManager(app.ID, app.BOType).GetRoleByID(iRoleID);
            // A missing ID, the master role and hidden roles all throw here, before the form is
            // filled, so none of them can be edited or copied.
            if (role == null || role.Kind == RoleTagKind.Master || role.IsHidden)
            {
                throw new InvalidOperationException("Role cannot be modified");
            }

            // A copy starts with RoleID 0 so that Save creates a new role; the source's ID is kept
            // apart only to copy its privileges.
            this.RoleID = bCopy ? 0 : role.ID;
            this.CloneSourceID = bCopy ? role.ID : 0;
            this.TextBoxName.Text = role.Name;
            this.TextBoxDescription.Text = role.Description;
            // A copy has not been stored yet, so there is nothing to remove.
            this.ButtonDelete.Visible = !bCopy;

            // Cleared first because InitControl may run again on the same control, and the items
            // would pile up.
            this.CheckBoxListUsers.Items.Clear();
            foreach (GateUserBag user in new GateUserReader().GetGateUserByApplication(app.ID))
            {
                ListItem item = new ListItem(user.Username, user.Id.ToString());
                item.Selected = role.IsInTag(user.Id);
                this.CheckBoxListUsers.Items.Add(item);
            }

            // role.ID is the source's ID when copying, so a copy opens with the source's
            // privileges already shown.
            this.Privileges.InitControl(app, role.ID, ((SiteAdminPage)this.Page).GetUnfilteredLayout());
        }

        /// <summary>
        /// Saves the form as one transaction and raises Save with the role's ID; any failure is
        /// logged and shown in the label, and Save is not raised.
        /// </summary>
        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            this.LabelErrorMessage.Text = string.Empty;
            try
            {
                string strName = this.TextBoxName.Text.Trim();
                if (strName.Length == 0)
                {
                    this.LabelErrorMessage.Text = "The role must have a name";
                    return;
                }

                Application app = Privitix.Directory.Session.CurrentSession.Application;
                RoleTagWriter role = new RoleTagWriter();

                // Role, members, privileges and both checks commit together; an exception leaves
                // the block without Commit, so nothing is kept.
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    if (this.RoleID > 0)
                    {
                        role.LoadByApplicationAndID(app.ID, this.RoleID);
                        // RoleID comes back from view state, so the refusals made by InitControl
                        // are made again before anything is written.
                        if (role.Kind == RoleTagKind.Master || role.Hidden)
                        {
                            throw new InvalidOperationException("Role cannot be modified");
                        }
                    }
                    else if (this.CloneSourceID > 0)
                    {
                        // A copy takes only the privileges and AutoAllowNewItems from its source;
                        // the name, description and members come from the form.
                        RoleTagWriter sourceRole = new RoleTagWriter();
                        sourceRole.LoadByApplicationAndID(app.ID, this.CloneSourceID);
                        foreach (Privilege priv in sourceRole.Privileges)
                        {
                            role.AddPrivilege(priv);
                        }
                        role.AutoAllowNewItems = sourceRole.AutoAllowNewItems;
                    }

                    // Names starting with '_' mark default roles; only an existing default role keeps one.
                    if ((role.Name == null || !role.Name.StartsWith("_") || this.RoleID == 0) && strName.StartsWith("_"))
                    {
                        // For example, renaming "_Default" to "_Main" passes, but naming a new
                        // role or a copy "_X" fails, even when the source is a default role.
                        throw new InvalidOperationException("Name cannot start with '_'.");
                    }

                    role.Name = strName;
                    role.Description = this.TextBoxDescription.Text.Trim();
                    role.ApplicationID = app.ID;

                    // Unchecked users are removed and checked ones added; the Contains test keeps
                    // a user from being added twice.
                    foreach (ListItem item in this.CheckBoxListUsers.Items)
                    {
                        int iUserID = Convert.ToInt32(item.Value);
                        if (item.Selected && !role.UserIDs.Contains(iUserID))
                        {
                            role.UserIDs.Add(iUserID);
                        }
                        else if (!item.Selected)
                        {
                            role.UserIDs.Remove(iUserID);
                        }
                    }
                    // This must come before SetRoleTag, because the privileges are saved against
                    // role.ID.
                    role.Update();

                    // The privilege editor saves into the role it is pointed at (the master role otherwise).
                    this.Privileges.SetRoleTag(role.ID);
                    this.Privileges.Save();

                    // These checks run before Commit, so if either of them throws, the role, its
                    // members and its privileges are all undone.
                    app.CheckMaxUsers();
                    LicenseManager licMgr = new LicenseManager();
                    licMgr.CheckValid();
                    transaction.Commit();
                }

                // From now on a second Save updates this role; with CloneSourceID back at 0, the
                // copy is not repeated.
                this.RoleID = role.ID;
                this.CloneSourceID = 0;

                if (this.Save != null)
                {
                    this.Save(this, role.ID);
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
                // For a copy that was never saved, this passes 0.
                this.Cancel(this, this.RoleID);
            }
        }

        /// <summary>
        /// Removes the role in a transaction and raises Delete with its ID; failures are logged and
        /// shown, and Delete is not raised.
        /// </summary>
        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            this.LabelErrorMessage.Text = string.Empty;
            int iRoleID = this.RoleID;
            try
            {
                // With RoleID 0 there is nothing stored to remove, yet Delete is still raised.
                if (iRoleID > 0)
                {
                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        RoleTagWriter role = new RoleTagWriter();
                        role.LoadByApplicationAndID(Privitix.Directory.Session.CurrentSession.ApplicationID, iRoleID);
                        if (role.Kind == RoleTagKind.Master || role.Hidden)
                        {
                            throw new InvalidOperationException("Role cannot be deleted");
                        }
                        // The same "_" rule as in Save: default roles keep their name and cannot
                        // be removed.
                        if (role.Name.StartsWith("_"))
                        {
                            throw new InvalidOperationException("Default roles cannot be deleted.");
                        }
                        role.Remove();
                        role.Update();
                        transaction.Commit();
                    }
                    // Runs only after the removal has been committed.
                    AuthenticationManager.Clear();
                }

                if (this.Delete != null)
                {
                    this.Delete(this, iRoleID);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                this.LabelErrorMessage.Text = ex.Message;
            }
        }

        protected override void DisplayMessage(string strMessage, string strCssClass)
        {
            // On a page that is not SiteAdmin, the message is dropped.
            WelmeRel.SiteAdmin.WebUI.SiteAdmin admin = this.Page as WelmeRel.SiteAdmin.WebUI.SiteAdmin;
            if (admin != null)
            {
                admin.DisplayMessage(strMessage, strCssClass);
            }
        }
    }
}
