/*
 * Manages the saved views of the current application: a grid lists them, and a details panel edits
 * one view's name, description, status filter flags, tag list and all-or-any tag matching. The
 * grid's selected index is the shared state: SelectedView maps it through DataKeys to an entry in
 * the cached ViewSource, and BindDetails fills the panel from that view or, with no row selected,
 * from new-view defaults. Save and delete go through a ViewWriter inside a transaction, then clear
 * the selection, hide the panel and rebind the grid. ViewSource and TagSource are loaded once per
 * control instance and sorted by name.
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
 



using WelmeRel.Online.Directory;
using View = WelmeRel.Online.Directory.View;

namespace WelmeRel.WebControls
{
    public class ViewManagerControl : UserControlBase
    {
        #region Members
        protected GridView GridViewViews;
        protected Button ButtonAddNew;
        protected PlaceHolder PlaceHolderViewDetails;
        protected TextBox TextBoxViewName;
        protected TextBox TextBoxViewDescription;
        protected CheckBoxList CheckBoxListStatus;
        protected RadioButton RadionButtonMatchAll;
        protected RadioButton RadionButtonMatchAny;
        protected Label LabelNoTags;
        protected CheckBoxList CheckBoxListTags;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Button ButtonDelete;
        protected RequiredFieldValidator ReqFieldName;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private List<View>      m_listViewSource = null;
        private List<UserTag>   m_listTagSource = null;
        /// <summary>
        /// Cache behind SelectedView; it is filled only when a row maps to a view with a positive
        /// ID, so while it stays null each read retries the lookup.
        /// </summary>
        private View?           m_SelectedView = null;
        #endregion

        #region Public methods
        /// <summary>
        /// Starts in list mode: panel hidden, captions set, grid bound.
        /// </summary>
        public void BindControls()
        {
            PlaceHolderViewDetails.Visible = false;
            Translate();
            BindGridViewViews();
        }
        #endregion

        #region Protected methods
        protected void Translate()
        {
            ButtonAddNew.Text               = Lang.Server["VMC_BUTTON_ADDNEW"];
            ButtonSave.Text                 = Lang.Server["VMC_BUTTON_SAVE"];
            ButtonCancel.Text               = Lang.Server["VMC_BUTTON_CANCEL"];
            ButtonDelete.Text               = Lang.Server["VMC_BUTTON_CONFIRM_YES"]; 
            // Items 0 to 3 of the status list must exist, or this throws; BindDetails reads the
            // same positions for the same four flags.
            CheckBoxListStatus.Items[0].Text= Lang.Server["VMC_CBL_STATUS_SENDING"];
            CheckBoxListStatus.Items[1].Text= Lang.Server["VMC_CBL_STATUS_CONNECTED"];
            CheckBoxListStatus.Items[2].Text= Lang.Server["VMC_CBL_STATUS_OFFLINE"];
            CheckBoxListStatus.Items[3].Text= Lang.Server["VMC_CBL_STATUS_NEVERBEENSEEN"];
            RadionButtonMatchAll.Text       = Lang.Server["VMC_CBL_RADIONBUTTON_MATCHALL"];
            RadionButtonMatchAny.Text       = Lang.Server["VMC_CBL_RADIONBUTTON_MATCHANY"];
            ReqFieldName.ErrorMessage       = Lang.Server["VMC_ERROR_NAME_REQUIRED"];
        }

        protected void BindGridViewViews()
        {
            GridViewViews.DataSource = ViewSource;
            GridViewViews.DataBind();
        }

        protected void BindDetails()
        {
            try
            {
                // The panel is shown before binding, so it stays visible even when binding fails
                // and the error is only logged.
                PlaceHolderViewDetails.Visible = true;
                if (SelectedView.HasValue)
                {
                    View view = SelectedView.Value;
                    // Status ticks are set only for a nonzero ID; otherwise the boxes keep their
                    // previous state.
                    if (view.ID != 0)
                    {
                        // Each box reflects one flag: a filter of Sending | Offline ticks items 0
                        // and 2 and clears items 1 and 3.
                        CheckBoxListStatus.Items[0].Selected = ((view.StatusFilter & GateUserNetStatus.Sending)         != 0);
                        CheckBoxListStatus.Items[1].Selected = ((view.StatusFilter & GateUserNetStatus.Connected)       != 0);
                        CheckBoxListStatus.Items[2].Selected = ((view.StatusFilter & GateUserNetStatus.Offline)         != 0);
                        CheckBoxListStatus.Items[3].Selected = ((view.StatusFilter & GateUserNetStatus.NeverBeenConnected)   != 0);
                    }

                    RadionButtonMatchAll.Checked = view.MatchAllTags;
                    RadionButtonMatchAny.Checked = !view.MatchAllTags;

                    CheckBoxListTags.Items.Clear();
                    foreach (UserTag tag in TagSource)
                    {
                        ListItem item = new ListItem(tag.Name, tag.ID.ToString());
                        item.Selected = view.TagIDs.Contains(tag.ID);
                        CheckBoxListTags.Items.Add(item);
                    }
                    // The label's text is set only when the application has no tags at all.
                    if(CheckBoxListTags.Items.Count == 0)
                        LabelNoTags.Text = Lang.Server["VMC_LABEL_NO_TAGS"];

                    TextBoxViewName.Text = view.Name;
                    TextBoxViewDescription.Text = view.Description;
                }
                else
                {
                    // New-view defaults: empty text, every status ticked, no tag ticked and
                    // match-all chosen.
                    TextBoxViewDescription.Text     = string.Empty;
                    TextBoxViewName.Text            = string.Empty;
                    foreach (ListItem item in CheckBoxListStatus.Items)
                    {
                        item.Selected               = true;
                    }

                    CheckBoxListTags.Items.Clear();
                    foreach (UserTag tag in TagSource)
                    {
                        ListItem item               = new ListItem(tag.Name, tag.ID.ToString());
                        item.Selected               = false;
                        CheckBoxListTags.Items.Add(item);
                    }
                    if (CheckBoxListTags.Items.Count == 0)
                        LabelNoTags.Text            = Lang.Server["VMC_LABEL_NO_TAGS"];

                    RadionButtonMatchAll.Checked    = true;
                    RadionButtonMatchAny.Checked    = false;
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error Binding View to controls.");
            }
        }
        #endregion

        #region Events
        protected void ButtonAddNew_Clicked(object sender, EventArgs e)
        {
            // Clearing the selection before BindDetails leaves SelectedView with no row to map, so
            // the panel opens with new-view defaults.
            GridViewViews.SelectedIndex = -1;
            BindGridViewViews();

            BindDetails();
        }

        protected void GridViewViews_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A deselection to -1 does not rebind the panel.
            if (GridViewViews.SelectedIndex >= 0)
            {
                BindDetails();
            }
        }

        protected void ButtonSave_Clicked(object sender, EventArgs e)
        {
            ViewWriter writer = new ViewWriter();
            Transaction txn = writer.BeginTransaction();
            try
            {
                // Loaded only when a row is selected; otherwise the writer starts without a loaded
                // view and the fields set below are its only content.
                if (SelectedView.HasValue)
                    writer.LoadByID(SelectedView.Value.ID);

                GateUserNetStatus status = 0;

                ListItem item;
                foreach (object obj in CheckBoxListStatus.Items)
                {
                    item = (ListItem)obj;
                    // Ticked item values are ORed as flags: if the ticked items carry 1 and 4,
                    // status becomes 5. A non-numeric value throws and rolls the save back.
                    if (item.Selected) status = status | (GateUserNetStatus)int.Parse(item.Value);
                }

                int iItemID;
                foreach (object obj in CheckBoxListTags.Items)
                {
                    item = (ListItem)obj;
                    // Each shown tag is either added or removed, so for those tags the writer's
                    // list ends up matching the ticks; tags missing from TagSource are left as
                    // loaded.
                    iItemID = int.Parse(item.Value);
                    if (item.Selected)
                    {
                        writer.TagIDs.Add(iItemID);
                    }
                    else
                    {
                        writer.TagIDs.Remove(iItemID);
                    }
                }

                // All fields are set after the lists so one Update writes the whole view.
                writer.StatusFilter = status;
                writer.MatchAllTags = RadionButtonMatchAll.Checked;
                writer.Name = TextBoxViewName.Text;
                writer.Description = TextBoxViewDescription.Text;
                writer.ApplicationID = this.WebContext.Application.ID;
                writer.Update();

                txn.Commit();

                //Update view source list
                if (m_listViewSource != null)
                {
                    // The cache is patched rather than reloaded: List.Remove drops an entry equal
                    // to the saved view, and the saved view goes to the end, so the list is no
                    // longer in name order until it is loaded again.
                    View view = writer.ToView();
                    m_listViewSource.Remove(view);
                    m_listViewSource.Add(view);
                }

                // The panel closes and the grid returns to an unselected list.
                PlaceHolderViewDetails.Visible = false;

                GridViewViews.SelectedIndex = -1;
                BindGridViewViews();
            }
            catch (Exception ex)
            {
                // On failure the panel stays open with the operator's input, and the error is only
                // logged.
                txn.Rollback();
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error saving view");
            }
        }

        protected void ButtonCancel_Clicked(object sender, EventArgs e)
        {
            PlaceHolderViewDetails.Visible = false;

            GridViewViews.SelectedIndex = -1;
            BindGridViewViews();
        }

        protected void ButtonDelete_Clicked(object sender, EventArgs e)
        {
            // With no selected row, nothing is deleted.
            if (GridViewViews.SelectedIndex > -1)
            {
                ViewWriter writer = new ViewWriter();
                Transaction txn = writer.BeginTransaction();
                try
                {
                    // The grid's data key must be the view ID as an int, or this cast throws.
                    int iViewID = (int)GridViewViews.DataKeys[GridViewViews.SelectedIndex].Value;
                    m_nlog.Info("Remove View ID = {0}", iViewID);
                    writer.LoadByID(iViewID);
                    writer.Remove();
                    // Removal takes effect only through Update and the Commit after it; any
                    // failure rolls both back.
                    writer.Update();

                    txn.Commit();

                    GridViewViews.SelectedIndex = -1;
                    BindGridViewViews();

                    PlaceHolderViewDetails.Visible = false;
                }
                catch (Exception ex)
                {
                    txn.Rollback();
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Error deleting view");
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read-only; derived from the grid's selected row. Find returns a default View when no ID
        /// matches, and its ID of 0 fails the positive check, so a stale or missing row yields null
        /// and BindDetails shows new-view defaults.
        /// </summary>
        protected View? SelectedView
        {
            get
            {
                if (m_SelectedView == null)
                {
                    if (GridViewViews.SelectedIndex > -1)
                    {
                        int iViewID = (int)GridViewViews.DataKeys[GridViewViews.SelectedIndex].Value;
                        View view = ViewSource.Find(v => v.ID == iViewID);
                        if (view.ID > 0)
                            m_SelectedView = view;
                    }
                }
                return m_SelectedView;
            }
        }

        /// <summary>
        /// Loaded once per control instance from the application's tags and sorted by name with
        /// string.CompareTo, which follows the current culture; BindDetails reads this list in both
        /// branches.
        /// </summary>
        protected List<UserTag> TagSource
        {
            get
            {
                if (m_listTagSource == null)
                {
                    UserTagReader reader = new UserTagReader();
                    m_listTagSource = new List<UserTag>(reader.GetByApplication(this.WebContext.Application.ID));
                    m_listTagSource.Sort((a, b) => a.Name.CompareTo(b.Name));
                }
                return m_listTagSource;
            }
        }

        /// <summary>
        /// Loaded once per control instance and sorted by name; the grid binds to this list, and
        /// ButtonSave_Clicked edits it in place after a save.
        /// </summary>
        protected List<View> ViewSource
        {
            get
            {
                if (m_listViewSource == null)
                {
                    ViewReader reader = new ViewReader();
                    m_listViewSource = new List<View>(reader.GetByApplication(this.WebContext.Application.ID));
                    m_listViewSource.Sort((a, b) => a.Name.CompareTo(b.Name));
                }
                return m_listViewSource;
            }
        }
        #endregion
    }
}
