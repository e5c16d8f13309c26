/*
 * Lets the user list, create, edit and delete user tags for the current application, with a grid
 * of tags and an edit panel. Selecting a row or pressing Add New fills the panel with that tag or
 * a blank form. Save and delete each run in one transaction. After success they clear the base
 * class's tag cache and rebind the grid. Save replaces the tag's whole user set with the boxes
 * ticked on the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelmeRel.WebControls
{
    public class TagManagerControl : TagManagerBase
    {
        protected GridView GridViewTags;
        protected Button ButtonAddNew;
        protected PlaceHolder PlaceHolderTagEdit;
        protected TextBox TextBoxTagName;
        protected TextBox TextBoxDescription;
        protected CheckBoxList CheckBoxListUsers;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Button ButtonDelete;
        protected Label LabelError;
        protected RequiredFieldValidator RequiredName;

        public void BindControls()
        {
            Translate();
            BindGridViewTags();
        }


        /// <summary>
        /// Applies localized texts to the buttons and to the name validator's error message.
        /// </summary>
        protected void Translate()
        {
            ButtonAddNew.Text = Lang.Server["TMC_TAGS_BUTTON_ADDNEW"];
            ButtonSave.Text = Lang.Server["TMC_TAGS_BUTTON_SAVE"];
            ButtonCancel.Text = Lang.Server["TMC_TAGS_BUTTON_CANCEL"];
            ButtonDelete.Text = Lang.Server["TMC_TAGS_BUTTON_CONFIRM_YES"];
            RequiredName.ErrorMessage = Lang.Server["TMC_ERROR_NAME_REQUIRED"];
        }

        protected void GridViewTags_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iSelectedID = SelectedTagID;
            Privitix.Directory.UserTag tagCurrent = TagSource.Find(t => t.ID == iSelectedID);
            if (tagCurrent.ID > 0)
            {
                BindEditInsertTagView(tagCurrent);
            }
            else
            {
                BindEditInsertTagView(null);
            }
        }

        protected void BindGridViewTags()
        {
            GridViewTags.DataSource = TagSource;
            GridViewTags.DataBind();
        }

        /// <summary>
        /// Resets the name and description before filling them, so a blank form follows when no tag
        /// is given.
        /// </summary>
        protected void BindEditInsertTagView(Privitix.Directory.UserTag tag)
        {
            PlaceHolderTagEdit.Visible = true;
            TextBoxTagName.Text = string.Empty;
            TextBoxDescription.Text = string.Empty;

            if (tag != null)
            {
                TextBoxTagName.Text = tag.Name;
                TextBoxDescription.Text = tag.Description;
                // An existing tag ticks only its own members, while a new tag (the other branch)
                // ticks every user by default.
                BindCheckBoxListUsers(UserSource, new List<int>(tag.UsersIDs), false);
            }
            else
            {
                BindCheckBoxListUsers(UserSource, null, true);
            }

            // Marks the name validator valid so that an earlier validation message does not show
            // on the newly bound form.
            RequiredName.IsValid = true;
        }

        protected void BindCheckBoxListUsers(List<Online.Directory.GateUserBag> sourceUsers, List<int> listSelectedID, bool bDefaultChecked)
        {
            CheckBoxListUsers.Items.Clear();
            // The items come from UserSource; a box is ticked when bDefaultChecked is true or the
            // user's Id is in listSelectedID.
            foreach (Online.Directory.GateUserBag user in UserSource)
            {
                ListItem item = new ListItem(user.Name, user.Id.ToString());
                if (listSelectedID != null)
                    item.Selected = bDefaultChecked ||listSelectedID.Contains(user.Id);
                else
                    item.Selected = bDefaultChecked;;
                CheckBoxListUsers.Items.Add(item);
            }
        }

        protected void ButtonAddNew_Clicked(object sender, EventArgs e)
        {
            try
            {
                TextBoxTagName.Text = string.Empty;
                TextBoxDescription.Text = string.Empty;
                GridViewTags.SelectedIndex = -1;
                BindGridViewTags();
                BindEditInsertTagView(null);
            }
            catch (Exception ex)
            {
                LabelError.Text = ex.Message;
            }
        }

        protected void ButtonSave_Clicked(object sender, EventArgs e)
        {
            Privitix.Directory.UserTagWriter tagSaver = new Privitix.Directory.UserTagWriter();
            Privitix.DAO.Transaction trans = tagSaver.BeginTransaction();
            try
            {
                if (SelectedTagID > 0)
                {
                    tagSaver.LoadByID(SelectedTagID);
                }
                tagSaver.Name = TextBoxTagName.Text;
                tagSaver.ApplicationID = WebContext.Application.ID;
                tagSaver.Description = TextBoxDescription.Text;
                // The user list is emptied before the ticked users are added, so members not
                // ticked, including any missing from the list, are removed.
                tagSaver.UserIDs.Clear();
                foreach (ListItem item in CheckBoxListUsers.Items)
                {
                    if (item.Selected == true)
                    {
                        tagSaver.UserIDs.Add(int.Parse(item.Value));
                    }
                }
                tagSaver.Update();
                trans.Commit();

                // Clearing the cache makes BindGridViewTags reload the tags, so the grid shows the
                // saved change.
                TagSource = null;
                CancelView();
                BindGridViewTags();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                LabelError.Text = ex.Message;
            }
        }

        protected void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            CancelView();
        }

        protected void CancelView()
        {
            try
            {
                TextBoxTagName.Text = string.Empty;
                TextBoxDescription.Text = string.Empty;
                GridViewTags.SelectedIndex = -1;
                // Rebinds a blank form with every user ticked before hiding the panel, so the
                // panel is fresh the next time it is shown.
                BindEditInsertTagView(null);
                PlaceHolderTagEdit.Visible = false;
            }
            catch (Exception ex)
            {
                LabelError.Text = ex.Message;
            }
        }
        protected void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            Privitix.Directory.UserTagWriter tagSaver = new Privitix.Directory.UserTagWriter();
            Privitix.DAO.Transaction trans = tagSaver.BeginTransaction();
            try
            {
                // With no row selected, an empty transaction is committed and the view is still
                // reset.
                if (SelectedTagID > 0)
                {
                    tagSaver.LoadByID(SelectedTagID);
                    tagSaver.Remove();
                    tagSaver.Update();
                }
                trans.Commit();

                TagSource = null;
                TextBoxTagName.Text = string.Empty;
                TextBoxDescription.Text = string.Empty;
                GridViewTags.SelectedIndex = -1;
                PlaceHolderTagEdit.Visible = false;
                BindGridViewTags();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                LabelError.Text = ex.Message;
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
                if (GridViewTags.SelectedIndex >= 0)
                    tagID = (int)GridViewTags.DataKeys[GridViewTags.SelectedIndex].Value;
                return tagID;
            }
        }
    }
}
