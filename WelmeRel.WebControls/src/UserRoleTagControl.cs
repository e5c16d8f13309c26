/*
 * Shows one user's role-tag membership as a checkbox list and writes the ticked state back.
 * BindControls stores the user ID in view state through SelectedUser, sets the button caption and
 * fills the list with the non-hidden role tags of the current session, ticking those the user
 * belongs to. ButtonSave_Click later walks the same list inside one application transaction,
 * adding or removing the user on each tag. It then runs the user-count and license checks before
 * committing, so an exception anywhere in the save rolls back every membership change together.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using NLog;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Web.UI;
 

using Privitix.License;
using Privitix.Directory.Security;
using WelmeRel.Online.Directory;

namespace WelmeRel.WebControls
{
    public class UserRoleTagControl : UserControlBase
    {
        protected Label LabelUsername;
        protected CheckBoxList CheckBoxListRoleTags;
        protected Button ButtonSave;
        protected Label LabelSuccess;
        protected Label LabelError;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Must run before a save, because ButtonSave_Click reads the user only from SelectedUser,
        /// which lives in view state across the postback. Exceptions are logged and swallowed, so
        /// the control can be left partly bound.
        /// </summary>
        public void BindControls(int iUserID, string strName)
        {
            try
            {
                LabelUsername.Text = strName;
                SelectedUser = iUserID;
                
                Translate();

                BindCheckBoxListTags();

                // Both result labels are hidden and emptied so a message from an earlier save does
                // not show for a newly bound user.
                LabelSuccess.Visible = false;
                LabelError.Visible = false;

                LabelSuccess.Text = string.Empty;
                LabelError.Text = string.Empty;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        protected void Translate()
        {
            ButtonSave.Text = Lang.Server["UTMC_BUTTON_SAVE"];
        }

        /// <summary>
        /// Rebuilds the list from scratch; each item's value is the role tag ID as text, which
        /// ButtonSave_Click converts back. Hidden tags get no item, so a save never adds or removes
        /// the user on them.
        /// </summary>
        protected void BindCheckBoxListTags()
        {
            try
            {
                CheckBoxListRoleTags.Items.Clear();
                RoleTagReader roleReader = new RoleTagReader();
                foreach (RoleTag role in roleReader.GetRolesBySession(this.WebContext.Application.ID, this.WebContext.Session))
                {
                    if (role.IsHidden == false)
                    {
                        ListItem item = new ListItem(role.Name, role.ID.ToString());
                        // With no stored user, SelectedUser is 0, and that ID is what gets
                        // checked.
                        item.Selected = role.IsInTag(this.SelectedUser);
                        CheckBoxListRoleTags.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged; the list may be left partly filled.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not bind role tags for user = {0}", SelectedUser);
            }
        }

        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            LabelSuccess.Visible = false;
            LabelError.Visible = false;

            LabelSuccess.Text = string.Empty;
            LabelError.Text = string.Empty;

            // One transaction covers every tag update and both checks below; it is committed or
            // rolled back once for the whole save.
            BOBase bo = (BOBase)WebContext.Application;
            Transaction txn = bo.BeginTransaction();

            try
            {
                foreach (ListItem item in CheckBoxListRoleTags.Items)
                {
                    int iRoleTagID = Convert.ToInt32(item.Value);
                    // IDs of zero or below are skipped; a non-numeric value makes Convert.ToInt32
                    // throw, which rolls back the whole save.
                    if (iRoleTagID > 0)
                    {
                        RoleTagWriter writerTag = new RoleTagWriter();
                        // Each listed tag is reloaded and written back, even when its membership
                        // did not change.
                        writerTag.LoadByID(iRoleTagID);

                        if (item.Selected)
                        {
                            writerTag.UserIDs.Add(this.SelectedUser);
                        }
                        else
                        {
                            writerTag.UserIDs.Remove(this.SelectedUser);
                        }

                        writerTag.Update();
                    }
                }

                // These run before Commit, so if either throws, the catch rolls back the
                // memberships changed in the loop above.
                WebContext.Application.CheckMaxUsers();
                LicenseManager licMan = new LicenseManager();
                licMan.CheckValid();

                txn.Commit();
                AuthenticationManager.RemoveSession(WebContext.Session.ID); //clear session
                LabelSuccess.Text = Lang.Server["VT_ADMIN_UPDATED_OK"];
                LabelSuccess.Visible = true;
                
                AuthenticationManager.RemoveSession(Privitix.Directory.Session.CurrentSession.ID); 

            }
            catch (Exception ex)
            {
                txn.Rollback();
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not save RoleTag membership for user = {0}", SelectedUser);
                // The raw exception message is what the user sees.
                LabelError.Text = ex.Message;
                LabelError.Visible = true;
            }
        }

        /// <summary>
        /// Returns 0 until BindControls has stored a user; the value survives postbacks in view
        /// state under a key built from UniqueID.
        /// </summary>
        protected int SelectedUser
        {
            get
            {
                int iUserID = 0;
                if (this.ViewState[this.UniqueID + "SelectedUsers"] != null)
                {
                    iUserID = (int)this.ViewState[this.UniqueID + "SelectedUsers"];
                }
                return iUserID;
            }
            set
            {
                this.ViewState[this.UniqueID + "SelectedUsers"] = value;
            }
        }
    }
}
