/*
 * Builds the page where a signed-in user answers buddy-group invitations and manages the members
 * of the group they own. Page_Load runs on every request; on the first request only, it removes a
 * cached entry and binds both grids. Grid events then change the data and rebind: the invites grid
 * reads live on each bind, while the buddy list is read through a timed cache that lasts two
 * minutes. Phrases come from the master page's language module, and the master page also supplies
 * the session, the application and the menu. The time from PreInit to Unload is logged on every
 * request.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WelmeRel;
using Privitix;
using Privitix.Web.UI;

using WelmeRel.BuddyTracker;
using Privitix.Cache;
using Privitix.Configuration;
using System.Data;

using Privitix.Directory;
using NLog;

namespace WelmeRel.BuddyTracker.WebUI
{
    public class Invite : PageBase
    {
        #region Consts
        /// <summary>
        /// Name of the TimeoutCache instance used for the removal, the lookup and the insert of the
        /// buddy-list DataView.
        /// </summary>
        const string DATASET_CACHE_NAME = "dsInviteCache";
        #endregion

        protected Literal BT_INVITE_MANAGEINVITE_TITLE;
        protected Label LabelInviteMessage;
        protected PlaceHolder PlaceHolderInvites;
        protected Literal BT_INVITE_INVITEWIZ_ACCEPTINFOTEXT;
        protected GridView GridViewInvites;
        protected Label LabelErrorMessage;
        protected Literal BT_INVITE_MANAGEBUDDY_TITLE;
        protected GridView GridViewBuddyList;
        protected Label LabelErrorMessageManageBuddys;
        protected Literal BT_INVITE_INVITEWIZ_INVITESTEP1OF2TITLE;
        protected Literal BT_INVITE_INVITEWIZ_STEP1TEXT1;
        protected Literal BT_INVITE_INVITEWIZ_STEP1TEXT2;
        protected Literal BT_INVITE_INVITEWIZ_STEP1TEXT3;
        protected Literal BT_INVITE_INVITEWIZ_STEP1TEXT4;
        protected Literal BT_INVITE_INVITEWIZ_INVITESTEP2OF2TITLE;
        protected Literal BT_INVITE_INVITEWIZ_INVITESTEP2OF2EMAIL;
        protected HtmlInputText tbInviteEmail;
        protected Literal BT_INVITE_INVITEWIZ_INVITESTEP2OF2TEXT1;
        protected Literal BT_INVITE_INVITEWIZ_INVITESTEP2OF2MEASSAGE;
        protected Literal BT_INVITE_INVITEWIZ_COMPLETE;

        /// <summary>
        /// Set when the page object is built and set again in OnPreInit, so the logged load time
        /// starts at the beginning of the page life cycle.
        /// </summary>
        private DateTime m_PageLoadTime = DateTime.UtcNow;
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected void Page_Load(object sender, EventArgs e)
        {
            m_MasterPage.CurrentPage = CurrentWelmeRelSubPage.Invite;
            // The label is cleared before any postback event handler runs, so it only shows a
            // message set during this request.
            LabelErrorMessage.Text = string.Empty;

            m_MasterPage.AddPhraseBook();
            m_MasterPage.AddStartupScripts();

            if (!IsPostBack)
            {
                try
                {
                    // On the first request the entry keyed by session hash code + "_bl" +
                    // application ID is removed, so the grids are built from current data and not
                    // from a cached view left by an earlier visit.
                    CacheFactory<TimeoutCache>
                        .GetCacheInstance(DATASET_CACHE_NAME)
                        .Remove(m_MasterPage.PrivitixSession.GetHashCode().ToString() + "_bl" + m_MasterPage.BuddyTrackerApp.ID);

                    m_BindInvitesGrid();
                    m_BindBuddyListGrid();
                }
                catch (Exception ex)
                {
                    // A failure while binding is logged and shown in the buddy-management label,
                    // and the page still renders.
                    m_nlog.ErrorException(ex.Message, ex);
                    LabelErrorMessageManageBuddys.Text = ex.Message;
                }
            }

            m_MasterPage.AddPrivitixSessionClientScript();
            // Runs on every request, including postbacks, after the grids are bound.
            m_SetTexts();
        }

        private void m_SetTexts()
        {
            // Each phrase has "\n" replaced with "<br/>" so that multi-line phrases show as
            // separate lines in the HTML.
            BT_INVITE_INVITEWIZ_ACCEPTINFOTEXT.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_ACCEPTINFOTEXT"].Replace("\n", "<br/>");
            BT_INVITE_MANAGEINVITE_TITLE.Text = m_MasterPage.Lang.Server["BT_INVITE_MANAGEINVITE_TITLE"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_COMPLETE.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_COMPLETE"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_INVITESTEP1OF2TITLE.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_INVITESTEP1OF2TITLE"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_INVITESTEP2OF2EMAIL.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_INVITESTEP2OF2EMAIL"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_INVITESTEP2OF2MEASSAGE.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_INVITESTEP2OF2MEASSAGE"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_INVITESTEP2OF2TEXT1.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_INVITESTEP2OF2TEXT1"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_INVITESTEP2OF2TITLE.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_INVITESTEP2OF2TITLE"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_STEP1TEXT1.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_STEP1TEXT1"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_STEP1TEXT2.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_STEP1TEXT2"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_STEP1TEXT3.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_STEP1TEXT3"].Replace("\n", "<br/>");
            BT_INVITE_INVITEWIZ_STEP1TEXT4.Text = m_MasterPage.Lang.Server["BT_INVITE_INVITEWIZ_STEP1TEXT4"].Replace("\n", "<br/>");
            BT_INVITE_MANAGEBUDDY_TITLE.Text = m_MasterPage.Lang.Server["BT_INVITE_MANAGEBUDDY_TITLE"].Replace("\n", "<br/>");
            BT_INVITE_MANAGEINVITE_TITLE.Text = m_MasterPage.Lang.Server["BT_INVITE_MANAGEINVITE_TITLE"].Replace("\n", "<br/>");
        }

        #region Protected page events
        protected override void OnPreInit(EventArgs e)
        {
            m_PageLoadTime = DateTime.UtcNow;
            base.OnPreInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            m_nlog.Debug("OnPreInit Page");
            base.OnPreRender(e);
        }

        protected override void OnUnload(EventArgs e)
        {
            // The tick difference becomes milliseconds. For example, 2,500,000 ticks gives 250 MS.
            TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - m_PageLoadTime.Ticks);
            m_nlog.Info("LoadTime = {0}MS", ts.TotalMilliseconds);
            base.OnUnload(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            m_nlog.Debug("After Render Page");
        }
        #endregion

        private void m_BindInvitesGrid()
        {
            // Read directly on every bind; this list is never cached.
            DataView dv = m_MasterPage.BuddyTrackerApp.GetBuddyListInvitesByUser(m_MasterPage.PrivitixSession.User);

            // When there are no invitations, the grid is not bound and its placeholder is hidden,
            // so only the "no new invites" text shows.
            if (dv.Count > 0)
            {
                LabelInviteMessage.Text = m_MasterPage.Lang.Server["BT_INVITE_LABELINVITEMESSAGE_NEWINVITES"];
                PlaceHolderInvites.Visible = true;
                GridViewInvites.DataSource = dv;
                GridViewInvites.DataBind();
            }
            else
            {
                LabelInviteMessage.Text = m_MasterPage.Lang.Server["BT_INVITE_LABELINVITEMESSAGE_NONEWINVITES"];
                PlaceHolderInvites.Visible = false;
            }
        }

        /// <summary>
        /// CommandArgument holds the buddy group ID. The group and the current user are loaded
        /// before the command is checked. A missing user shows a localized message, other
        /// DirectoryExceptions leave the error label empty, and any other exception shows its
        /// message.
        /// </summary>
        protected void GridViewInvites_RowCommand(object sender, GridViewCommandEventArgs args)
        {
            GridView gridview = sender as GridView;
            if (gridview != null)
            {
                // Throws a FormatException outside the try if the argument is not an integer.
                int id = int.Parse(args.CommandArgument.ToString());
                BTBuddyGroup buddyGroup = new BTBuddyGroup();
                buddyGroup.LoadByID(id);
                WelmeRel.Online.GateUser user = new WelmeRel.Online.GateUser();
                user.LoadByID(this.m_MasterPage.PrivitixSession.User.ID);

                try
                {
                    // Any command name other than "Accept" or "Deny" changes nothing, but the
                    // steps after the try still run.
                    switch (args.CommandName)
                    {
                        case "Accept":
                            m_nlog.Info("Accept GateUser = {0} In group = {1}", user, buddyGroup);
                            buddyGroup.AcceptMembership(user);
                            break;
                        case "Deny":
                            m_nlog.Info("Deny GateUser = {0} In group = {1}", user, buddyGroup);
                            buddyGroup.DeclineMembership(user);
                            break;
                    }
                }
                catch (Privitix.Directory.DAO.UserNotFoundException) // The user might have been removed.
                {
                    this.LabelErrorMessage.Text = m_MasterPage.Lang.Server["BT_INVITE_LABELERROR_USERCANCELED"];
                }
                catch (DirectoryException)
                {
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("Exception when accept/deny buddy", ex);
                    this.LabelErrorMessage.Text = ex.Message;
                }

                // These steps run after any outcome: the menu is rebuilt, the cached buddy-list
                // entry is removed and the invites grid is rebound.
                m_MasterPage.m_setupMenu();
                CacheFactory<TimeoutCache>
                    .GetCacheInstance(DATASET_CACHE_NAME)
                    .Remove(m_MasterPage.PrivitixSession.GetHashCode().ToString() + "_bl" + m_MasterPage.BuddyTrackerApp.ID);
                m_BindInvitesGrid();
            }
        }

        private WelmeRelComMaster m_master = null;
        /// <summary>
        /// Lazily casts Page.Master to WelmeRelComMaster the first time it is used. If the master
        /// page is another type, the cast throws.
        /// </summary>
        public WelmeRelComMaster m_MasterPage
        {
            get
            {
                if (m_master == null)
                {
                    m_master = (WelmeRelComMaster)Page.Master;
                }

                return m_master;
            }
        }

        protected void GridViewBuddyList_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridView gridview = sender as GridView;
            if (gridview != null)
            {
                // -1 takes the grid out of edit mode, and the rebind then draws every row
                // read-only.
                gridview.EditIndex = -1;
                m_BindBuddyListGrid();
            }
        }

        protected void GridViewBuddyList_RowEditing(object sender, GridViewEditEventArgs e)
        {
            GridView gridview = sender as GridView;
            if (gridview != null)
            {
                gridview.EditIndex = e.NewEditIndex;
                m_BindBuddyListGrid();
            }
        }

        /// <summary>
        /// Removes a buddy from the group the current user owns by declining that buddy's
        /// membership. Any exception is logged and its message goes in the buddy-management label;
        /// otherwise the label shows a localized confirmation with the buddy's username.
        /// </summary>
        protected void GridViewBuddyList_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            string errorMessage = string.Empty;
            try
            {
                GridView gridview = sender as GridView;
                if (gridview != null)
                {
                    BTBuddyGroup myGroup = new BTBuddyGroup();
                    myGroup.LoadByOwner(m_MasterPage.PrivitixSession.User, m_MasterPage.BuddyTrackerApp);
                    // The buddy is taken from the data key of the row being edited, not from
                    // e.RowIndex, so the row must be in edit mode. With EditIndex at -1 the
                    // indexer throws, and the catch shows the message.
                    int gateUserIDofBuddy = int.Parse(gridview.DataKeys[gridview.EditIndex].Value.ToString());
                    WelmeRel.Online.GateUser buddy = new WelmeRel.Online.GateUser();
                    buddy.LoadByID(gateUserIDofBuddy);

                    myGroup.DeclineMembership(buddy);

                    m_nlog.Info("Info Removing User = {0} From BuddyList = {1}", buddy, myGroup);
                    // Edit mode is left before the rebind so the grid is drawn read-only.
                    gridview.EditIndex = -1;

                    m_BindBuddyListGrid();
                    errorMessage = m_MasterPage.Lang.Server["BT_INVITE_LABELMANAGEBUDDIES_MESSAGE"] + ": " + buddy.Username;
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.Message, ex);
                errorMessage = ex.Message;
            }

            LabelErrorMessageManageBuddys.Text = errorMessage;
        }

        /// <summary>
        /// Shared paging handler; it always rebinds the buddy list, whichever grid raised the
        /// event.
        /// </summary>
        protected void GridViewUniversal_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GridView gridview = sender as GridView;
            if (gridview != null)
            {
                gridview.PageIndex = e.NewPageIndex;
                m_BindBuddyListGrid();
            }
        }

        /// <summary>
        /// Returns the owned group's members as a filtered, sorted DataView, taking it from the
        /// cache when an entry is found. The lookup key uses PrivitixSession.ID, while the insert
        /// and the removals use PrivitixSession.GetHashCode().
        /// </summary>
        private DataView m_getBuddyList
        {
            get
            {
                if (this.m_MasterPage.BuddyTrackerApp == null)
                    m_MasterPage.LogOut();

                DataView dv = CacheFactory<TimeoutCache>
                    .GetCacheInstance(DATASET_CACHE_NAME)
                    .GetItem(this.m_MasterPage.PrivitixSession.ID + "_bl" + this.m_MasterPage.BuddyTrackerApp.ID) as DataView;
                if (dv == null)
                {
                    BTBuddyGroup myGroup = new BTBuddyGroup();
                    myGroup.LoadByOwner(m_MasterPage.PrivitixSession.User, m_MasterPage.BuddyTrackerApp);
                    // The table is copied, so the view's filter and sort act on a private copy of
                    // the rows.
                    dv = new DataView(this.m_MasterPage.BuddyTrackerApp.GetGateUsersByGroup(myGroup).Tables[0].Copy());
                    // Rows whose right is 'Owner' are hidden. The rest are sorted by right name in
                    // descending order.
                    dv.RowFilter = "admin_right_name NOT = 'Owner'";
                    dv.Sort = "admin_right_name DESC";
                    // Cached with a local-time expiry two minutes from now.
                    CacheFactory<TimeoutCache>
                        .GetCacheInstance(DATASET_CACHE_NAME)
                        .Insert(m_MasterPage.PrivitixSession.GetHashCode().ToString() + "_bl" + m_MasterPage.BuddyTrackerApp.ID, dv, DateTime.Now.AddMinutes(2d));
                }

                return dv;
            }
        }

        private void m_BindBuddyListGrid()
        {
            GridViewBuddyList.DataSource = m_getBuddyList;
            GridViewBuddyList.DataBind();
        }

        protected void GridViewBuddyList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Label labelAdminRight = e.Row.FindControl("LabelAdminRightName") as Label;
                if (labelAdminRight != null)
                {
                    DataRowView drv = e.Row.DataItem as DataRowView;
                    string rightName = drv["admin_right_name"] as string;
                    // The raw right name is mapped to a language key by the master page, and the
                    // localized text is shown in place of the database value.
                    labelAdminRight.Text = m_master.Lang.Server[m_MasterPage.GetAdminRightLanguageKey(rightName)];
                }
            }
        }
    }
}
