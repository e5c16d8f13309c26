/*
 * Provides the role editor for the current application. It lists visible roles in a grid and opens
 * an edit panel to create a new role, copy an existing one, or edit one. It also sets the role's
 * users and privileges and saves everything in one transaction. The grid's selected row and the
 * "CloneID" view-state entry together decide which role is current: SelectedTagID wins, and
 * CloneID is used only when no row is selected. Role and user lists are cached per request in
 * fields, and a save or delete clears the role cache before the grid is rebound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Directory;
using Privitix.Web;
using NLog;
using Privitix.License;

namespace WelmeRel.WebControls
{
    public class PrivilegeManagerControl : PrivilegeControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lazily filled by SourceRoleTags; set back to null after a save or delete so the next
        /// read reloads from the store.
        /// </summary>
        private List<RoleTag> m_SourceRoleTags = null;
        /// <summary>
        /// Lazily filled by SourceUsers through the optional filter, and never cleared by this
        /// class.
        /// </summary>
        private List<Online.Directory.GateUserBag> m_SourceUsers = null;

        /// <summary>
        /// Filter delegate.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>true = allow, false = reject.</returns>
        public delegate bool UserSourceFilter(Online.Directory.GateUserBag user);
        /// <summary>
        /// Consulted only while SourceUsers builds its list, so it must be assigned before the
        /// first read of that property.
        /// </summary>
        private UserSourceFilter m_filter = null;

        protected GridView GridViewRoles;
        protected PlaceHolder PlaceHolderTagEdit;
        protected Label LabelAction;
        protected TextBox TextBoxName;
        protected TextBox TextBoxDescription;
        protected CheckBox CheckBoxAutoAlloweNewItems;
        protected CheckBoxList CheckBoxListUsers;
        protected Repeater RepeaterCore;
        protected HtmlGenericControl PlaceHolderPlugins;
        protected Repeater RepeaterPlugins;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected HtmlInputButton btnDelete;
        protected Button ButtonDelete;

        protected Label LabelError;


        public void BindControls()
        {
            // Resets the edit panel and grid selection before binding, so the page starts with
            // only the role list visible.
            CancelView();
            BindGridViewRoles();

            ButtonSave.Text = Lang.Server["RMC_BUTTON_SAVE"];
            ButtonCancel.Text = Lang.Server["RMC_BUTTON_CANCEL"];
            ButtonDelete.Text = Lang.Server["RMC_TAGS_BUTTON_CONFIRM_YES"];
        }


        /// <summary>
        /// Binds the GridView view containing all roles for the application.
        /// </summary>
        protected virtual void BindGridViewRoles()
        {
            GridViewRoles.DataSource = SourceRoleTags;
            GridViewRoles.DataBind();
        }

        /// <summary>
        /// Binds a role tag to the edit or display view for the role.
        /// </summary>
        /// <param name="rt"></param>
        protected void BindRoleTag(RoleTag rt, bool bIsCopy)
        {
            // Clears the fields and restores the editable defaults first, so no state carries over
            // from the role shown before.
            TextBoxName.Text = string.Empty;
            TextBoxDescription.Text = string.Empty;
            CheckBoxAutoAlloweNewItems.Checked = false;

            PlaceHolderTagEdit.Visible = true;
            ButtonDelete.Enabled = true;
            btnDelete.Visible = true;
            btnDelete.Value = Lang.Server["RMC_BUTTON_DELETE"];
            TextBoxName.Enabled = true;
            TextBoxDescription.Enabled = true;

            // Cleared before the branches below so that only the copy branch leaves a clone source
            // for ButtonSave_Clicked and GetCurrentRoleTag.
            ViewState["CloneID"] = null; // Not cloning this role, just make sure it's false.

            if (rt == null)
            {
                // New role
                LabelAction.Text = Lang.Server["RMC_DETAILS_NEW_VIEW"];
                BindCheckBox(SourceUsers, null);
            }
            else if (bIsCopy == true)
            {
                // Clone RoleTag

                LabelAction.Text = Lang.Server["RMC_DETAILS_COPY_VIEW"];
                // Set before BindCheckBox runs, because GetCurrentRoleTag falls back to CloneID
                // once the grid selection is cleared on the next line.
                ViewState["CloneID"] = rt.ID;
                // Clearing the selection makes SelectedTagID return 0, so a later save creates a
                // new role seeded from CloneID instead of overwriting the source.
                GridViewRoles.SelectedIndex = -1;

                TextBoxName.Text = Lang.Server["RMC_COPY_OF"] + rt.Name;
                TextBoxDescription.Text = Lang.Server["RMC_COPY_OF"] + rt.Description;
                CheckBoxAutoAlloweNewItems.Checked = rt.AutoAllowNewItems;
                BindCheckBox(SourceUsers, rt);
            }
            else
            {
                // Edit RoleTag

                if (rt.Name.StartsWith("_"))
                {
                    LabelAction.Text = Lang.Server["RMC_DETAILS_EDIT_VIEW_RO"];
                    ButtonDelete.Enabled = false;
                    btnDelete.Visible = false;
                    TextBoxName.Enabled = false;
                    TextBoxDescription.Enabled = false;
                }
                else
                {
                    LabelAction.Text = Lang.Server["RMC_DETAILS_EDIT_VIEW"];
                }
                TextBoxName.Text = rt.Name;
                TextBoxDescription.Text = rt.Description;
                CheckBoxAutoAlloweNewItems.Checked = rt.AutoAllowNewItems;
                BindCheckBox(SourceUsers, rt);
            }
            LabelError.Text = string.Empty;
        }

        protected void BindCheckBox(List<Online.Directory.GateUserBag> users, RoleTag selected)
        {
            // Binds the core privilege repeater through the base class before the user list is
            // built.
            Core_DataBind(RepeaterCore);
            RoleTag rtCurrent = GetCurrentRoleTag();
            // The plugin section is shown only when the current role (selected, or the copy
            // source) holds the "_UsePlugin" privilege; a new role never shows it.
            PlaceHolderPlugins.Visible = rtCurrent != null && rtCurrent.Privileges.Contains(GetPrivilegeByName("_UsePlugin"));
            if (PlaceHolderPlugins.Visible == true)
            {
                Plugins_DataBind(RepeaterPlugins, PlaceHolderPlugins);
            }
            CheckBoxListUsers.Items.Clear();
            ListItem item2;
            foreach (Online.Directory.GateUserBag user in users)
            {
                item2 = new ListItem(user.Name, user.Id.ToString());
                // A user is ticked only when a role is given and its UsersIDs holds that user's
                // Id; for a new role every box starts unticked.
                item2.Selected = (selected != null && selected.UsersIDs.Contains(user.Id));
                CheckBoxListUsers.Items.Add(item2);
            }
        }

        protected void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // Rejects an empty name, and rejects an underscore prefix only for new roles and
            // copies. For example, saving "_Admin" while an existing row is selected passes this
            // check, but the same name with no selection does not.
            if ((SelectedTagID <= 0 && TextBoxName.Text.StartsWith("_")) ||
                string.IsNullOrEmpty(TextBoxName.Text))
            {
                LabelError.Text = Lang.Server["RMC_ERROR_INVALID_NAME"];
                return;
            }

            RoleTagWriter saver = new RoleTagWriter();
            Transaction t = saver.BeginTransaction();
            try
            {
                // An existing role is loaded by ID; with no selection, a copy is seeded with the
                // source role's users and privileges before the form values are applied.
                if (SelectedTagID > 0)
                    saver.LoadByID(SelectedTagID);
                else if (ViewState["CloneID"] != null)
                {
                    int iCloneID = Convert.ToInt32(ViewState["CloneID"]);
                    if (iCloneID > 0)
                    {
                        RoleTag rtCloneSource = GetTag(iCloneID);
                        saver.UserIDs.AddRange(rtCloneSource.UsersIDs);
                        foreach (Privilege p in rtCloneSource.Privileges)
                        {
                            saver.AddPrivilege(p);
                        }
                    }
                }

                saver.Name = TextBoxName.Text;
                saver.Description = TextBoxDescription.Text;
                saver.AutoAllowNewItems = CheckBoxAutoAlloweNewItems.Checked;
                saver.ApplicationID = WebContext.Application.ID;
                int iUserID;
                // Each listed user is added or removed according to its box. Users not listed (for
                // example, those excluded by UserFilter) keep whatever membership the loaded or
                // cloned role had.
                foreach (ListItem item in CheckBoxListUsers.Items)
                {
                    iUserID = int.Parse(item.Value);
                    if (item.Selected)
                    {
                        saver.UserIDs.Add(iUserID);
                    }
                    else
                    {
                        saver.UserIDs.Remove(iUserID);
                    }
                }
                saver.Update();

                // The plugin repeater is passed only when its section is visible, which matches
                // the condition used in BindCheckBox.
                Save(RepeaterCore, PlaceHolderPlugins.Visible == true ? RepeaterPlugins : null);

                // Check the max users:
                WebContext.Application.CheckMaxUsers();

                // The user-count and licence checks run before Commit, so a LicenseException rolls
                // back the whole save, including the privilege changes.
                LicenseManager lm = new LicenseManager();
                lm.CheckValid();

                t.Commit();
                // After the commit, the current session is removed through AuthenticationManager,
                // and the role cache is cleared so the grid rebinds from the saved data.
                AuthenticationManager.RemoveSession(WebContext.Session.ID);
                m_SourceRoleTags = null;

                CancelView();
                BindGridViewRoles();
            }
            catch (LicenseException le)
            {
                t.Rollback();
                m_nlog.ErrorException(le.GetType().ToString(), le);
                m_nlog.Error("Unable to save privileges");
                LabelError.Text = Lang.Server["EX_LICENSE_ERROR"] + " " + le.Message;
            }
            catch(Exception ex)
            {
                t.Rollback();
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Unable to save privileges");
                LabelError.Text = ex.Message;
            }
        }

        protected void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            // With no row selected nothing is written, but the cache is still cleared and the view
            // reset.
            if (SelectedTagID > 0)
            {
                RoleTagWriter rtw = new RoleTagWriter();
                Transaction t = rtw.BeginTransaction();
                try
                {
                    rtw.LoadByID(SelectedTagID);
                    rtw.Remove();
                    rtw.Update();
                    t.Commit();
                }
                catch
                {
                    t.Rollback();
                }
            }
            m_SourceRoleTags = null;

            CancelView();
            BindGridViewRoles();
        }

        protected void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            CancelView();
        }

        protected void GridViewTags_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iSelectedID = SelectedTagID;
            RoleTag rtCurrent = SourceRoleTags.Find(t => t.ID == iSelectedID);
            // Find returns null when the id is not in the list; that case falls back to the
            // new-role view.
            if (rtCurrent != null && rtCurrent.ID > 0)
            {
                BindRoleTag(rtCurrent, false);
            }
            else
            {
                BindRoleTag(null, false);
            }

        }

        protected void GridViewRoles_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // The command name is compared case-insensitively. The argument is parsed as a role
            // ID, and GetTag returns null for IDs of zero or below or IDs not in the list, which
            // makes BindRoleTag show the new-role view.
            if (e.CommandName.ToUpperInvariant() == "COPY")
            {
                RoleTag rtCurrent = GetTag(Convert.ToInt32(e.CommandArgument));
                BindRoleTag(rtCurrent, true);

            }
        }
        protected virtual List<RoleTag> SourceRoleTags
        {
            get
            {
                // The list is built once per instance from the application's roles, leaving out
                // those marked IsHidden.
                if (m_SourceRoleTags == null)
                {
                    m_SourceRoleTags = new List<RoleTag>();
                    PrivilegeManager rm = new PrivilegeManager();
                    foreach (RoleTag rle in rm.GetRoles(WebContext.Application.ID))
                    {
                        if (rle.IsHidden == false)
                            m_SourceRoleTags.Add(rle);
                    }
                }
                // Sorted on every read, not only when built, by name with invariant culture and
                // ignoring case.
                m_SourceRoleTags.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
                return m_SourceRoleTags;
            }
        }

        /// <summary>
        /// Limits the base privilege list to the privileges held by the application's "_Master"
        /// role, so no role can be given a privilege outside that set.
        /// </summary>
        protected override List<Privilege> GetPrivileges()
        {
            List<Privilege> lstBase = base.GetPrivileges();
            RoleTag rtMaster = new PrivilegeManager().GetRole(this.ApplicationID, "_Master");
            lstBase.RemoveAll(p => !rtMaster.Privileges.Contains(p));
            return lstBase;
        }

        public UserSourceFilter UserFilter
        {
            set { m_filter = value; }
        }
        protected virtual List<Online.Directory.GateUserBag> SourceUsers
        {
            get
            {
                if (m_SourceUsers == null)
                {
                    m_SourceUsers = new List<Online.Directory.GateUserBag>();
                    Online.Directory.GateUserReader gur = new Online.Directory.GateUserReader();
                    // Users are filtered and sorted by name (invariant, case-insensitive) only
                    // when the list is first built.
                    foreach (Online.Directory.GateUserBag guser in gur.GetGateUserByApplication(WebContext.Application.ID, true))
                    {
                        if (m_filter == null || m_filter(guser))
                            m_SourceUsers.Add(guser);
                    }
                    m_SourceUsers.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
                }
                return m_SourceUsers;
            }
        }

        /// <summary>
        /// Returns 0 when no row is selected; otherwise it reads the selected row's data key, which
        /// must hold a boxed int for the cast.
        /// </summary>
        protected int SelectedTagID
        {
            get
            {
                int tagID = 0;
                if (GridViewRoles.SelectedIndex >= 0)
                {
                    tagID = (int)GridViewRoles.DataKeys[GridViewRoles.SelectedIndex].Value;
                }
                return tagID;
            }
        }

        protected RoleTag GetTag(int iTagID)
        {
            RoleTag rt = null;
            if (iTagID > 0)
                rt = SourceRoleTags.Find(t => t.ID == iTagID);
            return rt;
        }

        protected virtual void CancelView()
        {
            try
            {
                ViewState["CloneID"] = null;
                TextBoxName.Text = string.Empty;
                TextBoxDescription.Text = string.Empty;
                GridViewRoles.SelectedIndex = -1;
                PlaceHolderTagEdit.Visible = false;
                LabelError.Text = string.Empty;
            }
            catch
            {
            }
        }

        protected override RoleTag GetCurrentRoleTag()
        {
            // Uses the selected row's ID when there is one, then the copy source from view state,
            // and otherwise 0, which yields null.
            int iTagID = (SelectedTagID > 0 ? SelectedTagID : (ViewState["CloneID"] != null ? (int)ViewState["CloneID"] : 0));
            return iTagID > 0 ? GetTag(iTagID) : null;
        }

        /// <summary>
        /// Always reads the ID of the current application; any value assigned is discarded.
        /// </summary>
        protected override int ApplicationID
        {
            get
            {
                return WebContext.Application.ID;
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Always reads the BO type of the current application; any value assigned is discarded.
        /// </summary>
        protected override string ApplicationBOType
        {
            get
            {
                return WebContext.Application.BOType;
            }
            set
            {
                ;
            }
        }
    }
}
