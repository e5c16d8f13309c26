/*
 * Lets an operator choose which user tags one user belongs to and create new tags. BindControls
 * stores the user in view state and fills the checkbox list from the inherited TagSource, ticking
 * the IDs that GetTagIDByUser returns for that user. Save compares each item against the
 * membership fetched at save time and writes only tags whose state differs, each in its own
 * transaction, so an error partway leaves earlier tags committed. ButtonAddTag_Click creates a
 * tag, clears TagSource and rebinds the list with the new tag ticked, but the user's membership in
 * it is only written by a later Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
 



namespace WelmeRel.WebControls
{
    public class UserTagControl : TagManagerBase
    {
        #region Members
        protected Label LabelUsername;
        protected CheckBoxList CheckBoxListTags;
        protected TextBox TextBoxTagName;
        protected Button ButtonAddTag;
        protected Button ButtonSave;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private bool m_bSaveVisible = true;
        #endregion

        #region Properties
        /// <summary>
        /// Read only in BindControls, so a change shows up on the next BindControls call.
        /// </summary>
        public bool SaveButtonVisible
        {
            get
            {
                return m_bSaveVisible;
            }
            set
            {
                m_bSaveVisible = value;
            }
        }

        /// <summary>
        /// Returns 0 until BindControls stores a user; the value survives postbacks in view state
        /// under a key built from ID.
        /// </summary>
        public int SelectedUser
        {
            get
            {
                int iUserID = 0;
                if (this.ViewState[this.ID + "SelectedUsers"] != null)
                {
                    iUserID = (int)this.ViewState[this.ID + "SelectedUsers"];
                }
                return iUserID;
            }
            set
            {
                this.ViewState[this.ID + "SelectedUsers"] = value;
            }
        }
        #endregion

        #region Public methods
        public void BindControls(int iUserID, string strName)
        {
            try
            {
                ButtonSave.Visible = SaveButtonVisible;

                LabelUsername.Text = strName;
                SelectedUser = iUserID;
                Translate();

                // Passing false means only tags the user already has start ticked.
                BindCheckBoxListTags(this.TagSource, GetTagIDByUser(iUserID), false);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }
        #endregion

        #region Protected methods
        protected void Translate()
        {
            ButtonAddTag.Text = this.Lang.Server["UTMC_BUTTON_ADDNEW"];
            ButtonSave.Text = Lang.Server["UTMC_BUTTON_SAVE"];
        }

        /// <summary>
        /// An item is ticked when bDefaultChecked is true or its ID is in listSelectedID; a null
        /// list leaves bDefaultChecked alone deciding. Example: tags 3, 5, 8 with list {5} and
        /// false tick only 5; with true all three are ticked.
        /// </summary>
        protected void BindCheckBoxListTags(List<UserTag> sourceTags, List<int> listSelectedID, bool bDefaultChecked)
        {
            CheckBoxListTags.Items.Clear();
            ListItem item;
            foreach (UserTag tag in sourceTags)
            {
                item = new ListItem(tag.Name, tag.ID.ToString());
                if (listSelectedID != null)
                    item.Selected = bDefaultChecked || listSelectedID.Contains(tag.ID);
                else
                    item.Selected = bDefaultChecked;
                CheckBoxListTags.Items.Add(item);
            }
        }
        #endregion

        #region Events
        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Save changes made in CheckBoxListTags
        /// </summary>
        public void Save()
        {
            try
            {
                // Membership is fetched again here, not taken from what was shown at bind time, so
                // the comparison is against the stored state at save time.
                List<int> listTagsSelected = GetTagIDByUser(this.SelectedUser);

                foreach (ListItem item in CheckBoxListTags.Items)
                {
                    int iTagID = int.Parse(item.Value);
                    bool bAdd = false;
                    bool bRemove = false;
                    // Worked case: stored {2, 4} and ticked items 2 and 7 out of 2, 4, 7 give an
                    // add for 7 and a remove for 4, while 2 is neither written nor loaded.
                    if (item.Selected && !listTagsSelected.Contains(iTagID))
                    {
                        bAdd = true;
                    }
                    else if (!item.Selected && listTagsSelected.Contains(iTagID))
                    {
                        bRemove = true;
                    }

                    if (bAdd || bRemove)
                    {
                        // Each changed tag gets its own writer and transaction, so a failure on a
                        // later tag does not undo earlier commits.
                        UserTagWriter user = new UserTagWriter();

                        Transaction txn = user.BeginTransaction();
                        try
                        {
                            user.LoadByID(iTagID);

                            if (bAdd) user.UserIDs.Add(this.SelectedUser);
                            else if (bRemove) user.UserIDs.Remove(this.SelectedUser);

                            user.Update();

                            txn.Commit();
                        }
                        catch (Exception ex)
                        {
                            // The failing tag's own changes are rolled back before rethrowing.
                            txn.Rollback();
                            // Rethrowing reaches the outer catch, which logs the error and passes
                            // it on to the caller.
                            throw ex;
                        }
                    }
                }

                // Reached only when every changed tag saved; the new-tag box is cleared as well.
                TextBoxTagName.Text = string.Empty;
                AuthenticationManager.RemoveSession(Privitix.Directory.Session.CurrentSession.ID); //clear session
            }
            catch (Exception ex)
            {
                // Logged and rethrown; ButtonSave_Click does not catch it, so it propagates to the
                // page.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error(string.Format("Error saving tags"));
                throw;
            }
        }

        /// <summary>
        /// An empty name creates nothing and only clears the box.
        /// </summary>
        protected void ButtonAddTag_Click(object sender, EventArgs e)
        {
            try
            {
                string strTagName = TextBoxTagName.Text;
                if (!string.IsNullOrEmpty(strTagName))
                {
                    UserTagWriter tag = new UserTagWriter();

                    Transaction txn = tag.BeginTransaction();
                    try
                    {
                        tag.Name = strTagName;
                        tag.ApplicationID = this.WebContext.Application.ID;
                        tag.Update();

                        txn.Commit();

                        TagSource = null; //Refreh Tag Source

                        List<int> listSelectedID = GetTagIDByUser(this.SelectedUser);
                        // The new tag is ticked on screen only; the user joins it when Save runs.
                        listSelectedID.Add(tag.ID);
                        // The ticks are rebuilt from stored membership plus the new tag, so any
                        // unsaved changes the operator made to other items are lost here.
                        BindCheckBoxListTags(this.TagSource, listSelectedID, false);
                    }
                    catch
                    {
                        txn.Rollback();
                        throw;
                    }
                }
                TextBoxTagName.Text = string.Empty;

            }
            catch (Exception ex)
            {
                // Add failures are logged and swallowed, so the page shows no error.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error(string.Format("Error adding Tag: {0}", TextBoxTagName.Text));
            }
        }
        #endregion
    }
}
