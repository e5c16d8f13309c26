/*
 * Lets a signed-in user browse, search, create and manage groups. There is a pane of the user's
 * own groups, a search-or-list tab plus a create form, and a centre area that shows the selected
 * group's info, map or member lists, or top lists when no group is selected. The selected group id
 * is read and written through the master page, so it is shared with the master and with the groups
 * control rather than held in this class. On the first request Page_Load takes an optional groupid
 * query value and binds the select pane, then the info pane. Later postback handlers change the
 * selection, tab or membership and then rebind those same two panes. Role checks read the user's
 * admin right name from the group DataSet through the relations "group_to_user_groups" and
 * "admin_rights_to_user_groups". Every membership or group change resets the master's cached
 * groups before rebinding, so the panes read fresh data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory.DAO;
using Privitix.Directory;
using System.Text;
using System.Data;
using Privitix.Web.UI;
using NLog;
using System.Configuration;

namespace WelmeRel.BuddyTracker.WebUI
{
    /// <summary>
    /// Code-behind for the group browser page. State that must outlive a request is kept in the
    /// master page (selected group, cached group data, session) or in the controls' own view state,
    /// such as the active view indexes of the two MultiViews.
    /// </summary>
    public class GroupBrowser : PageBase
    {
        protected Literal BT_GROUPS_LEFTPANE_MYGROUPSTITLE;
        protected WelmeRel.WebControls.MyGroupsControl MyGroupsControl1;
        protected Literal BT_GROUPS_LEFTPANE_NEWPROSPECTS;
        protected PlaceHolder PlaceHolderGroupTabs;
        protected Label LabelSelectedGroup;
        protected LinkButton LinkButtonGroupBrowserGroupInfo;
        protected Literal BT_GROUPS_GROUPDETAILS_MENUINFO;
        protected PlaceHolder PlaceHolderGroupDetailsTabs;
        protected LinkButton LinkButtonGroupBrowserGroupMap;
        protected Literal BT_GROUPS_GROUPDETAILS_MENUMAP;
        protected LinkButton LinkButtonGroupBrowserGroupMembers;
        protected Literal BT_GROUPS_GROUPDETAILS_MENUMEMBERLIST;
        /// <summary>
        /// Index 0 is the info view, 1 the map and 2 the member lists, as set by the three
        /// link-button handlers. m_BindGroupInfoPane turns index 3 back into 0.
        /// </summary>
        protected MultiView MultiViewGroupDetails;
        protected View ViewGroupInfo;
        protected FormView FormViewGroupInfo;
        protected View ViewGroupMap;
        protected View ViewGroupsMembers;
        protected GridView GridViewGroupOwners;
        protected GridView GridViewGroupOperators;
        protected GridView GridViewGroupMembers;
        protected PlaceHolder PlaceHolderOperatorPanel;
        protected GridView GridViewProspects;
        protected Label LabelGroupMembersMessage;
        protected View ViewTopLists;
        protected GridView GridViewNewGroups;
        protected GridView GridViewPopularGroups;
        protected Literal BT_GROUPS_RIGHTPANE_SEARCHTITLE;
        protected LinkButton LinkButtonSearchGroupView;
        protected Literal BT_GROUPS_RIGHTPANE_SEARCHTABLINK;
        protected LinkButton LinkButtonListGroups;
        protected Literal BT_GROUPS_RIGHTPANE_LISTGROUPSTABLINK;
        /// <summary>
        /// Index 0 is the search view and 1 the full group list; m_BindGroupSelectPane binds only
        /// the grid of the active index.
        /// </summary>
        protected MultiView MultiViewGroupSearchTab;
        protected View ViewSearchGroups;
        protected TextBox TextBoxSearchString;
        /// <summary>
        /// When checked, the search filter gets an extra "AND public = 1" clause.
        /// </summary>
        protected CheckBox CheckBoxSearchPubli;
        protected Button ButtonSearch;
        protected Label LabelSearchResult;
        protected GridView GridViewSearchResult;
        protected View ViewListGroups;
        protected GridView GridViewListGroups;
        protected Literal BT_GROUPS_RIGHTPANE_CREATEGROUPTITLE;
        protected TextBox TextBoxGroupName;
        protected TextBox TextBoxDescription;
        protected RadioButton RadioButtonPublic;
        protected RadioButton RadioButtonPrivate;
        protected Button ButtonCreateGroup;
        protected Label LabelErrorMessage;
        protected RegularExpressionValidator RegularExpressionValidatorGroupName;
        protected RequiredFieldValidator RequiredFieldValidatorGroupName;
        protected RegularExpressionValidator RegularExpressionValidatorGroupDescription;

        /// <summary>
        /// Set when the page object is constructed and set again in OnPreInit; OnUnload logs the
        /// difference as the page's load time.
        /// </summary>
        private DateTime m_PageLoadTime = DateTime.UtcNow;
        /// <summary>
        /// One logger shared by all requests to this page type.
        /// </summary>
        private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Entry point for every request. Scripts are registered first. Control text, translation
        /// and (on the first request only) binding follow, and only when the master resolved an
        /// application.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Tells the master page which sub page is showing.
            this.m_MasterPage.CurrentPage = CurrentWelmeRelSubPage.GroupBrowser;
            // When the map view was already active from an earlier request, the map script has to
            // be added again on this request. The map click handler only covers the request in
            // which the tab is chosen.
            if (MultiViewGroupDetails.ActiveViewIndex == 1)
            {
                this.m_MasterPage.AddGoogleMap();
            }
            this.m_MasterPage.AddStartupScripts();
            this.m_MasterPage.AddPrivitixSessionClientScript();
            // Without an application nothing is translated or bound, and the page renders with its
            // controls empty.
            if (this.m_MasterPage.BuddyTrackerApp != null)
            {
                try
                {
                    // The groups control is given the same language module before Translate and
                    // any binding use it.
                    MyGroupsControl1.LanguageModule = this.m_MasterPage.Lang;
                    // Pressing Enter anywhere in the form submits the search button.
                    this.Form.DefaultButton = ButtonSearch.UniqueID;
                    // Runs on every request, postbacks included, before any binding.
                    Translate();
                    // First request only; on postbacks the event handlers do the rebinding after
                    // they change the selection or tab.
                    if (!IsPostBack)
                    {
                        // An optional groupid in the query string preselects a group. A
                        // non-numeric value such as "abc" makes Int32.Parse throw, the empty catch
                        // swallows it, and the earlier selection is kept.
                        if (Request.QueryString["groupid"] != null)
                        {
                            try
                            {
                                int iGroupIdByQS = Int32.Parse(Request.QueryString["groupid"]);
                                // Goes through the property setter, which stores the id on the
                                // master and hides the details tabs when the user has no access.
                                this.m_selectedGroupId = iGroupIdByQS;
                            }
                            catch
                            {
                            }
                        }
                        this.m_MasterPage.AddPrivitixSessionClientScript();
                        // Binds the user's groups and search tab, then the group details. When the
                        // selected id is -1 or lower, the details pane shows the top lists
                        // instead.
                        this.m_BindGroupSelectPane();
                        this.m_BindGroupInfoPane();
                    }
                }
                catch (Privitix.Directory.SessionExpiredException)
                {
                    // An expired directory session during translation or binding signs the user
                    // out; other exceptions are not caught here.
                    this.m_MasterPage.LogOut();
                }
            }
        }
        /// <summary>
        /// Copies localized strings from the master's server language table into the pane titles,
        /// the tab links, the create button and the three validator messages. Each literal is
        /// looked up under a key equal to its own control ID. The search button's text is set in
        /// ViewSearchGroups_Activate instead.
        /// </summary>
        private void Translate()
        {
            BT_GROUPS_LEFTPANE_MYGROUPSTITLE.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_LEFTPANE_MYGROUPSTITLE"];
            BT_GROUPS_LEFTPANE_NEWPROSPECTS.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_LEFTPANE_NEWPROSPECTS"];
            BT_GROUPS_GROUPDETAILS_MENUINFO.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPDETAILS_MENUINFO"];
            BT_GROUPS_GROUPDETAILS_MENUMAP.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPDETAILS_MENUMAP"];
            BT_GROUPS_GROUPDETAILS_MENUMEMBERLIST.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPDETAILS_MENUMEMBERLIST"];            
            BT_GROUPS_RIGHTPANE_LISTGROUPSTABLINK.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_LISTGROUPSTABLINK"];
            BT_GROUPS_RIGHTPANE_SEARCHTABLINK.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_SEARCHTABLINK"];
            BT_GROUPS_RIGHTPANE_SEARCHTITLE.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_SEARCHTITLE"];
            BT_GROUPS_RIGHTPANE_CREATEGROUPTITLE.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_CREATEGROUPTITLE"];
            ButtonCreateGroup.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_CREATEGROUPBUTTONTXT"];
            RegularExpressionValidatorGroupDescription.ErrorMessage = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_CREATEGROUPINVALIDDESC"];
            RegularExpressionValidatorGroupName.ErrorMessage = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_CREATEGROUPINVALIDNAME"];
            RequiredFieldValidatorGroupName.ErrorMessage = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_CREATEGROUPMISSINGNAME"];
        }

        /// <summary>
        /// Restarts the timer at the start of the page life cycle, so the logged load time covers
        /// PreInit through Unload.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            m_PageLoadTime = DateTime.UtcNow;
            base.OnPreInit(e);
        }

        /// <summary>
        /// Debug marker only; rendering itself is left to the base class.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            m_nlog.Debug("OnPreRender");
            base.OnPreRender(e);
        }

        protected override void OnUnload(EventArgs e)
        {
            // Elapsed time from tick counts; a difference of 12,500,000 ticks gives 1,250 ms.
            TimeSpan loadTime = new TimeSpan(DateTime.UtcNow.Ticks - m_PageLoadTime.Ticks);
            m_nlog.Info("LoadTime = {0}MS", loadTime.TotalMilliseconds);
            base.OnUnload(e);
        }

        /// <summary>
        /// Logs after the whole page has been written to the output.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);            
            m_nlog.Debug("After Render");
        }
        /// <summary>
        /// Bolds the Info link and selects view 0; rebinding for the new view is left to
        /// MultiViewGroupDetails_ActiveViewChanged.
        /// </summary>
        protected void LinkButtonGroupBrowserGroupInfo_Click(object sender, EventArgs e)
        {
            this.m_SetActiveGroupInfoLinkButton(sender as LinkButton);
            this.MultiViewGroupDetails.ActiveViewIndex = 0;
        }

        /// <summary>
        /// Page_Load checked the active view before this click changed it, so the map script is
        /// added here for the request that first shows the map.
        /// </summary>
        protected void LinkButtonGroupBrowserGroupMap_Click(object sender, EventArgs e)
        {
            this.m_MasterPage.AddGoogleMap();
            this.m_SetActiveGroupInfoLinkButton(sender as LinkButton);
            this.MultiViewGroupDetails.ActiveViewIndex = 1;
        }

        /// <summary>
        /// Bolds the Members link and selects view 2, the owner, moderator, member and prospect
        /// lists.
        /// </summary>
        protected void LinkButtonGroupBrowserGroupMembers_Click(object sender, EventArgs e)
        {
            this.m_SetActiveGroupInfoLinkButton(sender as LinkButton);
            this.MultiViewGroupDetails.ActiveViewIndex = 2;
        }

        /// <summary>
        /// Switches the right pane to the search view, index 0.
        /// </summary>
        protected void LinkButtonSearchGroupView_Click(object sender, EventArgs e)
        {
            this.m_SetActiveGroupSearchLinkButton(sender as LinkButton);
            this.MultiViewGroupSearchTab.ActiveViewIndex = 0;
        }

        /// <summary>
        /// Switches the right pane to the full group list, index 1.
        /// </summary>
        protected void LinkButtonListGroups_Click(object sender, EventArgs e)
        {
            this.m_SetActiveGroupSearchLinkButton(sender as LinkButton);
            this.MultiViewGroupSearchTab.ActiveViewIndex = 1;
        }

        /// <summary>
        /// Clears bold on all three detail links and then bolds the given one. The argument must
        /// not be null; the click handlers pass their sender and the bind methods pass the fields.
        /// </summary>
        private void m_SetActiveGroupInfoLinkButton(LinkButton LinkButtonSetBold)
        {
            this.LinkButtonGroupBrowserGroupInfo.Font.Bold = false;
            this.LinkButtonGroupBrowserGroupMap.Font.Bold = false;
            this.LinkButtonGroupBrowserGroupMembers.Font.Bold = false;
            LinkButtonSetBold.Font.Bold = true;
        }

        /// <summary>
        /// Same bolding rule for the two search-pane links.
        /// </summary>
        private void m_SetActiveGroupSearchLinkButton(LinkButton LinkButtonSetBold)
        {
            this.LinkButtonSearchGroupView.Font.Bold = false;
            this.LinkButtonListGroups.Font.Bold = false;
            LinkButtonSetBold.Font.Bold = true;
        }

        /// <summary>
        /// On a postback, a tab change rebinds the select pane so the grid that just became visible
        /// gets data.
        /// </summary>
        protected void MultiViewGroupSearchTab_ActiveViewChanged(object sender, EventArgs e)
        {            
            if(IsPostBack)
            {               
                this.m_BindGroupSelectPane();             
            }
        }

        /// <summary>
        /// Sets the search button's text when the search view becomes active. The button is found
        /// by ID inside the view and skipped when not found.
        /// </summary>
        protected void ViewSearchGroups_Activate(object sender, EventArgs e)
        {
            Button btn = ((View)sender).FindControl("ButtonSearch") as Button;
            if(btn != null)
                btn.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_SEARCBUTTONTEXT"];
            
        }

        /// <summary>
        /// On a postback, a change of details view rebinds the info pane, and so binds the newly
        /// active view.
        /// </summary>
        protected void MultiViewGroupDetails_ActiveViewChanged(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                this.m_BindGroupInfoPane();
            }
        }

        /// <summary>
        /// Reacts to a group picked in the user's groups control. If that group has pending
        /// invites, the members view is chosen first, so the rebind that follows binds the member
        /// and prospect lists.
        /// </summary>
        protected void MyGroupsControl1_OnSelectedGroupChanged(object sender, WelmeRel.WebControls.GroupEventArgs e)
        {
            m_nlog.Trace("Enter");
            this.m_selectedGroupId = e.GroupID;
            if (e.SelectedGroupHasInvites)
            {
                this.MultiViewGroupDetails.SetActiveView(this.ViewGroupsMembers);
            }
            this.m_BindGroupInfoPane();
            this.m_BindGroupSelectPane();
            m_nlog.Trace("Exit");
        }

        /// <summary>
        /// Copies the clicked row index into SelectedIndex, so the SelectedIndexChanged handler can
        /// read SelectedDataKey for that row.
        /// </summary>
        protected void GridViewUniversal_SelectedIndexChanging(object sender, GridViewSelectEventArgs e)
        {
            GridView grid = sender as GridView;
            grid.SelectedIndex = e.NewSelectedIndex;
        }

        /// <summary>
        /// Reads "group_id" and "group_name" from the selected row's data keys, so the grid's
        /// DataKeyNames must include both. If the sender is not a GridView, both panes are still
        /// rebound with the previous selection.
        /// </summary>
        protected void GridViewSelectGroup_SelectedIndexChanged(object sender, EventArgs e)
        {             
            GridView grid = sender as GridView;
            if (grid != null)
            {                                
                int iGroupId = Int32.Parse(grid.SelectedDataKey["group_id"].ToString());
                string sGroupName = grid.SelectedDataKey["group_name"].ToString();
                this.LabelSelectedGroup.Text = sGroupName;
                this.m_selectedGroupId = iGroupId;
            }
            this.m_BindGroupInfoPane();         
            this.m_BindGroupSelectPane();
        }
               
        /// <summary>
        /// Runs after the form view binds a group row. It works out the user's role and the group's
        /// visibility, then shows or hides tabs, buttons, referrers and the public link to match.
        /// </summary>
        protected void FormViewGroupInfo_DataBound(object sender, EventArgs e)
        {
            m_nlog.Trace("Enter");
            // All flags start false. With no data item, the details tabs are not shown, Join stays
            // visible, Quit is hidden and the public link is hidden.
            bool isModerator = false, isMember = false, isOwner = false, isPublic = false;
            
            FormView fv = (FormView)sender;
            DataRowView drv = fv.DataItem as DataRowView;
            if (drv != null)
            {                
                // Visibility is read from a freshly loaded Group rather than from the bound row.
                Group grp = new Group();
                grp.LoadByID(Int32.Parse(drv.Row["group_id"].ToString()));
                
                Label labelGroupIsPublic = this.FormViewGroupInfo.FindControl("LabelGroupIsPublic") as Label;
                if (labelGroupIsPublic != null)
                {
                    // Shows the private text when the group is not public, the public text
                    // otherwise.
                    labelGroupIsPublic.Text = !grp.IsPublic ? this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFO_GROUPPRIVATE"] : this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFO_GROUPPUBLIC"];
                }
                CheckBox checkSetPublic = this.FormViewGroupInfo.FindControl("CheckBoxSetPublic") as CheckBox;
                if (checkSetPublic != null)
                {
                    // The edit template's checkbox mirrors the current setting, so an Update posts
                    // back the unchanged value unless the owner toggles it.
                    checkSetPublic.Checked = grp.IsPublic;                                            
                }
                
                if (grp.IsPublic)
                {
                    isPublic = true;
                }

                try
                {
                    Session PrivitixSession = this.m_MasterPage.PrivitixSession;
                    if (PrivitixSession != null)
                    {
                        // Uses the relations the group DataSet must already contain. Only the
                        // first user-group row for this user is used.
                        DataView dv = drv.CreateChildView("group_to_user_groups");
                        // The user id is numeric, so the filter for user 42 is "user_id = 42".
                        dv.RowFilter = string.Format("user_id = {0}", PrivitixSession.User.ID);
                        DataRow dr = null;
                        if (dv.Count > 0)
                        {
                            DataRowView drvDataView = dv[0] as DataRowView;
                            dr = drvDataView.Row.GetParentRow("admin_rights_to_user_groups");                         
                        }
                        if (dr != null)
                        {
                            // Exactly one role flag is set, from the admin right name; any other
                            // name, such as "Prospect", sets none.
                            if (dr["admin_right_name"].ToString() == "Owner")
                            {
                                isOwner = true;
                            }
                            else if (dr["admin_right_name"].ToString() == "Moderator")
                            {
                                isModerator = true;
                            }
                            else if (dr["admin_right_name"].ToString() == "Member")
                            {
                                isMember = true;
                            }
                        }
                    }
                    m_nlog.Trace("Exit User = {0} IsOwner = {1}, IsModerator = {2}, IsMember = {3}", PrivitixSession.User, isOwner, isModerator, isMember);
                }
                catch(DataException ex)
                {
                    m_nlog.ErrorException(ex.Message, ex);
                    // A data error while reading roles also clears the public flag, so the details
                    // tabs appear only if a role was found before the failure.
                    isPublic = false;
                }
            }
            if (isPublic || isOwner || isModerator || isMember)
            {
                // This handler only ever turns the details tabs on; hiding them is done by
                // m_BindGroupInfoPane and the selected-group setter.
                PlaceHolderGroupDetailsTabs.Visible = true;
            }

            // Buttons are looked up in whichever template is current; a button missing from that
            // template is null and skipped below.
            Button ButtonJoinGroup = this.FormViewGroupInfo.FindControl("ButtonJoinGroup") as Button;
            Button ButtonQuitGroup = this.FormViewGroupInfo.FindControl("ButtonQuitGroup") as Button;
            Button ButtonEditGroup = this.FormViewGroupInfo.FindControl("ButtonEditGroup") as Button;
            Button ButtonEditGroupUpdate = this.FormViewGroupInfo.FindControl("ButtonEditGroupUpdate") as Button;
            Button ButtonEditGroupCancel = this.FormViewGroupInfo.FindControl("ButtonEditGroupCancel") as Button;
            Button ButtonAddReferrer = this.FormViewGroupInfo.FindControl("ButtonAddReferrer") as Button;
            
            if (ButtonJoinGroup != null) ButtonJoinGroup.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFO_JOINGROUP"];
            if (ButtonQuitGroup != null) ButtonQuitGroup.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFO_QUITGROUP"];
            if (ButtonEditGroup != null) ButtonEditGroup.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFO_EDITGROUP"];
            if (ButtonEditGroupUpdate != null) ButtonEditGroupUpdate.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFOEDIT_GROUPUPDATE"];
            if (ButtonEditGroupCancel != null) ButtonEditGroupCancel.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPINFOEDIT_GROUPCANCEL"];
            if (ButtonAddReferrer != null) ButtonAddReferrer.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPREFERRER_ADDBUTTON"];

            // Anyone holding a role loses the Join button; a pending prospect still sees it.
            if (isMember || isModerator || isOwner)
            {
                if (ButtonJoinGroup != null)
                {
                    m_nlog.Trace("Hide Join");
                    ButtonJoinGroup.Visible = false;                
                }
            }
            // Quit is shown only to members and moderators who are not owners. Owners and users
            // without a role have it hidden.
            if (isOwner || (!isMember && !isModerator))
            {
                if (ButtonQuitGroup != null)
                {
                    m_nlog.Trace("Hide Quit");
                    ButtonQuitGroup.Visible = false;
                }
            }


            PlaceHolder placeHolderOperatorControls = fv.FindControl("PlaceHolderOperatorControls") as PlaceHolder;
            if (isOwner)
            {
                if (placeHolderOperatorControls != null)
                {
                    m_nlog.Trace("Hide Operator panel");
                    // Owners get the operator controls inside the form view.
                    placeHolderOperatorControls.Visible = true;                    
                }

                // The referrer list appears only for public groups the user owns, and only when
                // both the grid and its placeholder exist in the template. It is filled from the
                // group's referrers loaded by id.
                if (isPublic)
                {
                    GridView gridViewReferrers = fv.FindControl("GridViewReferrers") as GridView;
                    PlaceHolder placeHolderHPI = fv.FindControl("tableHPI") as PlaceHolder;
                    if (gridViewReferrers != null && placeHolderHPI != null)
                    {
                        placeHolderHPI.Visible = true;
                        int groupId = Int32.Parse(drv.Row["group_id"].ToString());
                        Privitix.Directory.GroupReferrers grpRefs = new GroupReferrers();
                        grpRefs.LoadByGroupId(groupId);                        
                        gridViewReferrers.DataSource = grpRefs;
                        gridViewReferrers.DataBind();
                    }
                }

                
            }


            // For public groups, builds an absolute address to the group's public page and shows
            // it as both the link target and the link text.
            PlaceHolder placeHolderPublicLink = fv.FindControl("PlaceHolderPublicLink") as PlaceHolder;
            if (placeHolderPublicLink != null)
            {
                if (isPublic)
                {
                    placeHolderPublicLink.Visible = true;
                    HyperLink linkGroupURL = fv.FindControl("HyperLinkGroupURL") as HyperLink;
                    if (linkGroupURL != null)
                    {
                       
                        // The EnableURLReWriting setting and its base directory are copied into
                        // the session the first time, and stored as false when the setting is
                        // absent. The value must parse with bool.Parse, such as "true" or "False".
                        if (Session["purl"] == null)
                        {
                            if (ConfigurationManager.AppSettings["EnableURLReWriting"] != null)
                            {
                                Session["purl"] = ConfigurationManager.AppSettings["EnableURLReWriting"];
                                Session["purlBase"] = ConfigurationManager.AppSettings["URLRewritingBaseDir"];
                            }
                            else
                            {
                                Session["purl"] = false;
                            }
                        }
                        bool purl = bool.Parse(Session["purl"].ToString());

                        // Host and scheme come from the current request. The port is copied only
                        // when it is not 80; for example a request on 8080 keeps ":8080" in the
                        // built address.
                        UriBuilder ur = new UriBuilder();
                        ur.Host = Request.Url.Host;
                        ur.Scheme = Request.Url.Scheme;
                        if (Request.Url.Port != 80)
                        {
                            ur.Port = Request.Url.Port;
                        }

                        if (purl)
                        {
                            // Rewritten form: base directory, a "/" only if the base lacks a
                            // trailing one, then the group name. Base "/groups" with group
                            // "Riders" gives path "/groups/Riders".
                            ur.Path =  Session["purlBase"].ToString()
                                + (Session["purlBase"].ToString().EndsWith("/")?string.Empty:"/") 
                                + drv["group_name"].ToString();
                        }
                        else
                        {
                            string s = Request.Url.AbsolutePath;
                            // Drops the last path segment. For "/app/GroupBrowser.aspx" this
                            // leaves "/app", and the public page name is appended after a "/".
                            s = s.Substring(0, s.LastIndexOf("/"));
                            ur.Path = s + "/" + this.m_MasterPage.PublicGroupURL;
                            // The non-rewritten form passes the application id and group name as
                            // query values.
                            ur.Query = string.Format("appid={0}&groupname={1}", this.m_MasterPage.BuddyTrackerApp.ID, drv["group_name"].ToString());
                        }

                        linkGroupURL.NavigateUrl = ur.ToString();
                        linkGroupURL.Text = ur.ToString();
                    }
                }
                else
                {
                    placeHolderPublicLink.Visible = false;
                }
            }
            // Whatever put the form view into another mode, a non-owner is returned to read-only
            // and the row is rebound. That rebind raises this handler again, now in read-only
            // mode, so the condition is false and it does not repeat.
            if (fv.CurrentMode != FormViewMode.ReadOnly && !(isOwner))
            {
                fv.ChangeMode(FormViewMode.ReadOnly);
                this.m_BindGroupView(Int32.Parse(fv.DataKey.Value.ToString()));
            }         
        }

        /// <summary>
        /// Dispatches the form view's commands. Edit, Update and AddReferer check ownership against
        /// the cached group data, while Join and Quit act for the session user. Nothing happens
        /// without a session. The outcome is written to the message literal and error label only
        /// when both exist in the current template.
        /// </summary>
        protected void FormViewGroupInfo_ItemCommand(object sender, FormViewCommandEventArgs e)
        {
            FormView fv = sender as FormView;
            Session privitixSession = this.m_MasterPage.PrivitixSession;

            string successMessage = string.Empty, errorMessage = string.Empty;

            if (privitixSession != null && fv != null)
            {                
                // The group id comes from the form view's data key, set when m_BindGroupView bound
                // the row.
                Int32 groupId = Int32.Parse(fv.DataKey.Value.ToString());
                m_nlog.Trace("Enter ItemCommand = {0} GroupId = {1}", e.CommandName, groupId);
                if (e.CommandName == "Edit")
                {
                    // Switches to edit mode only for owners; otherwise the mode is left as it was.
                    if (this.IsOwner(privitixSession.User.ID, groupId))
                    {
                        fv.ChangeMode(FormViewMode.Edit);
                    }                   
                }
                else if (e.CommandName == "Cancel")
                {
                    fv.ChangeMode(FormViewMode.ReadOnly);
                }
                else if (e.CommandName == "Update")
                {
                    // The ownership test guards the whole try block: description and visibility
                    // are copied from the edit template onto a freshly loaded group and saved with
                    // Update.
                    if (this.IsOwner(privitixSession.User.ID, groupId))
                    try
                    {
                        Group grp = new Group();
                        grp.LoadByID(groupId);
                        m_nlog.Info("Update Group = {0}", grp);

                        TextBox textBoxDescription = fv.FindControl("TextBoxEditGroupDescription") as TextBox;
                        if (textBoxDescription != null)
                        {

                            m_nlog.Info("Update group description old = {0} New = {1}", grp.Description, textBoxDescription.Text);                            
                            grp.Description = textBoxDescription.Text;
                        }
                        CheckBox checkBoxIsPublic = fv.FindControl("CheckBoxSetPublic") as CheckBox;
                        if (checkBoxIsPublic != null)
                        {
                            m_nlog.Info("Update group visibility old = {0} New = {1}", grp.IsPublic, checkBoxIsPublic.Checked);
                            grp.IsPublic = checkBoxIsPublic.Checked;
                        }

                        grp.Update();
                        successMessage = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPEDIT_UPDATEDMESSAGE"];
                        m_nlog.Info("Group updated OK. User = {0}, Group {1} ", privitixSession.User, grp);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.Message, ex);
                        errorMessage = ex.Message;
                    }
                    // Runs whether or not the user was an owner or the save succeeded, so later
                    // reads rebuild the group data.
                    this.m_MasterPage.m_ResetCachedGroups();
                }
                else if (e.CommandName == "Join")
                {
                    try
                    {
                        WelmeRel.Online.VehicleGroup grp = new WelmeRel.Online.VehicleGroup();
                        grp.LoadByID(groupId);
                        // Applies the session user to the group. Cache reset and rebinding follow,
                        // so both panes show the new membership state.
                        grp.ApplyToGroup(privitixSession.User);

                        this.m_MasterPage.m_ResetCachedGroups();
                        this.m_BindGroupInfoPane();
                        this.m_BindGroupSelectPane();
                        // Newlines in the localized join text become HTML breaks, because the text
                        // goes into a literal.
                        successMessage = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_JOINMESSAGE"].Replace("\n", "<br/>");
                        m_nlog.Info("User = {0} has joined Group = {1}", privitixSession.User, grp);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.Message, ex);
                        errorMessage = ex.Message;
                    }
                }
                else if (e.CommandName == "Quit")
                {
                    try
                    {
                        WelmeRel.Online.VehicleGroup grp = new WelmeRel.Online.VehicleGroup();
                        grp.LoadByID(groupId);
                        // Denies membership with the session user as both the affected user and
                        // the acting user; this is how a user leaves.
                        grp.DenyMembership(privitixSession.User, privitixSession.User);
                        this.m_MasterPage.m_ResetCachedGroups();
                        this.m_BindGroupInfoPane();
                        this.m_BindGroupSelectPane();
                        successMessage = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_QUITMESSAGE"];
                        m_nlog.Info("User = {0} has quit group = {1}", privitixSession.User, grp);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.Message, ex);
                        errorMessage = ex.Message;
                    }
                }                
                else if (e.CommandName == "AddReferer")
                {
                    if (this.IsOwner(privitixSession.User.ID, groupId))
                    try
                    {
                        TextBox textbox = fv.FindControl("TextBoxAddReferrer") as TextBox;
                        
                        if (textbox != null)
                        {
                            string referer = textbox.Text;
                            if (!referer.Contains("://"))
                            {
                                referer = "http://" + referer;
                            }
                            Uri uri = new Uri(referer);                            
                            Privitix.Directory.GroupReferrers groupReferrers = new GroupReferrers();
                            groupReferrers.LoadByGroupId(groupId);
                            groupReferrers.AddAllowedRefererSite(uri);
                            // Loads the group's current referrers, adds the site, saves, then
                            // rebinds so the grid lists it.
                            groupReferrers.Update();
                            m_BindGroupInfoPane();

                            m_nlog.Info("Referrer added group_id = {0} referrer = {1}", groupId,uri);
                        }
                    }
                    catch (Privitix.Directory.DirectoryException ex)
                    {
                        m_nlog.Error("Error adding Referrer", ex.Message);
                        // Library exceptions carry a language key, which is turned into localized
                        // text.
                        errorMessage = this.m_MasterPage.Lang.Server[ex.LanguageKey];
                    }
                    catch (WelmeRel.Online.CallaVexException ex)
                    {
                        m_nlog.Error("Error adding Referrer", ex.Message);
                        errorMessage = this.m_MasterPage.Lang.Server[ex.LanguageKey];
                    }
                    catch(Exception ex)
                    {
                        m_nlog.Error("Error adding Referrer", ex.Message);
                        // For any other exception the message itself is used as the language
                        // lookup key.
                        errorMessage = this.m_MasterPage.Lang.Server[ex.Message];
                    }
                }
                Literal literalMessage = fv.FindControl("LiteralGroupFormViewMessage") as Literal;
                Label labelError = fv.FindControl("LabelGroupFormViewError") as Label;
                if (labelError != null && literalMessage != null)
                {
                    literalMessage.Text = successMessage;
                    labelError.Text = errorMessage;
                }
            }
        }

        /// <summary>
        /// The same Update button raises ItemCommand first, which already saved the group. This
        /// handler only returns the form view to read-only and rebinds the row.
        /// </summary>
        protected void FormViewGroupInfo_ItemUpdating(object sender, FormViewUpdateEventArgs e)
        {
            FormView fv = (FormView)sender;
            fv.ChangeMode(FormViewMode.ReadOnly);
            this.m_BindGroupView(Int32.Parse(fv.DataKey.Value.ToString()));
        }

        /// <summary>
        /// Rebinds the group row on every mode change so the template being switched to has data.
        /// </summary>
        protected void FormViewGroupInfo_ModeChanging(object sender, FormViewModeEventArgs e)
        {
            FormView fv = sender as FormView;
            this.m_BindGroupView(Int32.Parse(fv.DataKey.Value.ToString()));
        }
        
        /// <summary>
        /// Handles the grid's delete event with no action; the removal itself is done in
        /// GridViewReferrers_RowCommand.
        /// </summary>
        protected void GridViewReferrers_RowDeleteing(object sender, GridViewDeleteEventArgs e)
        {
        }

        /// <summary>
        /// The command argument is the referrer address to remove. Removal happens only for the
        /// lowercase "delete" command, with a session, when the user owns the group in the form
        /// view. The info pane is rebound after any command.
        /// </summary>
        protected void GridViewReferrers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            m_nlog.Trace("Enter CommandName = {0} CommandArgument = {1}", e.CommandName, e.CommandArgument);
            string sDeleteMessage = string.Empty;
            try
            {
               
                if (e.CommandName == "delete" && this.m_MasterPage.PrivitixSession != null
                    && this.IsOwner(this.m_MasterPage.PrivitixSession.User.ID, Int32.Parse(FormViewGroupInfo.DataKey.Value.ToString())))
                {
                    Int32 iGroupId = Int32.Parse(FormViewGroupInfo.DataKey.Value.ToString());
                    Privitix.Directory.GroupReferrers grpRefs = new GroupReferrers();
                    grpRefs.LoadByGroupId(iGroupId);
                    // Parses the argument as a Uri, removes it from the loaded referrers and
                    // saves.
                    grpRefs.RemoveAllowedReferrerSite(new Uri(e.CommandArgument.ToString()));
                    grpRefs.Update();
                    m_nlog.Info("Referrer was deleted from group_id = {0}, ReferrerUrl = {1}", iGroupId, e.CommandArgument);
                    sDeleteMessage = e.CommandArgument + " was removed";
                }
                this.m_BindGroupInfoPane();                
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error when deleting referrer", ex);
                sDeleteMessage = ex.Message;                
            }
            m_nlog.Trace("Exit");          
        }

        /// <summary>
        /// For each data row, localizes the management links and sets the status image. The image's
        /// ImageUrl is used as a format string whose {0} becomes "offline" or "sending".
        /// </summary>
        protected void GridViewGroupMembers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView drv = e.Row.DataItem as DataRowView;
                if (drv != null)
                {
                    LinkButton btn1 = e.Row.FindControl("LinkButtonChangeToMember") as LinkButton;
                    LinkButton btn2 = e.Row.FindControl("LinkButtonRemoveMember") as LinkButton;
                    LinkButton btn3 = e.Row.FindControl("LinkButtonChangeToModerator") as LinkButton;
                    LinkButton btn4 = e.Row.FindControl("LinkButtonAccept") as LinkButton;
                    LinkButton btn5 = e.Row.FindControl("LinkButtonDeny") as LinkButton;

                    if (btn1 != null) btn1.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_CHANGETOMEMBERLINK"];
                    if (btn2 != null) btn2.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_REMOVEMEMBERLINK"];
                    if (btn3 != null) btn3.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_CHANGETOMODERATORLINK"];
                    if (btn2 != null) btn2.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_REMOVEMEMBERLINK"];
                    if (btn4 != null) btn4.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_ACCEPTPROSPECT"];
                    if (btn5 != null) btn5.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_GROUPMEMBERS_DENYPROSPECT"];

                    DateTime lastReportTimeStamp = DateTime.MinValue;
                    try
                    {
                        // A DBNull or non-date "time_stamp" throws InvalidCastException, which is
                        // ignored, so the stamp stays at MinValue and the row shows offline.
                        lastReportTimeStamp = ((DateTime)drv.Row["time_stamp"]);
                    }
                    catch (InvalidCastException)
                    {
                    }
                    catch (FormatException)
                    {
                    }

                    // The status image is looked up in the row's second cell only.
                    Image img = e.Row.Cells[1].FindControl("ImageDataStatus") as Image;
                    if (img != null)
                    {
                        // Offline when the last report is more than 20 minutes old. At 12:00 UTC,
                        // a stamp of 11:45 gives "sending" and 11:30 gives "offline".
                        img.ImageUrl = string.Format(img.ImageUrl, (lastReportTimeStamp.CompareTo(DateTime.UtcNow.AddMinutes(-20)) < 0) ? "offline" : "sending");
                    }
                }
            }
        }

        /// <summary>
        /// Runs membership commands against the selected group, with the row's command argument as
        /// the target user's id. Paging commands are skipped because
        /// GridViewInfoView_PageIndexChanging handles them.
        /// </summary>
        protected void GridViewGroupMembers_OnRowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName != "Page")
            {
                GridView grv = sender as GridView;
                if (grv != null)
                {
                    string sOperationMessage = string.Empty;

                    WelmeRel.Online.VehicleGroup vGroup = null;
                    Privitix.Directory.User gUser = null;
                    try
                    {
                        int iUserId = int.Parse(e.CommandArgument.ToString());

                        vGroup = new WelmeRel.Online.VehicleGroup();
                        vGroup.LoadByID(m_selectedGroupId);                        
                        gUser = new Privitix.Directory.User();
                        gUser.LoadByID(iUserId);

                        switch(e.CommandName)
                        {
                            case "Accept":
                                // Accept, AcceptAsModerator and Deny settle a pending request, and
                                // each turns off the master's group icon glow.
                                vGroup.AcceptAsMember(gUser, m_MasterPage.PrivitixSession.User);
                                m_MasterPage.GroupIconGlow = false;
                                break;
                            case "AcceptAsModerator":
                                vGroup.AcceptAsModerator(gUser, m_MasterPage.PrivitixSession.User);
                                m_MasterPage.GroupIconGlow = false;
                                break;
                            case "Deny":
                                vGroup.DenyMembership(gUser, m_MasterPage.PrivitixSession.User);
                                m_MasterPage.GroupIconGlow = false;
                                break;
                            case "Remove":
                                vGroup.RemoveUserFromGroup(gUser, m_MasterPage.PrivitixSession.User);
                                break;
                            // A role change is done in three steps: remove the user, apply again,
                            // then accept with the new role.
                            case "ChangeAdminRightsToModerator":
                                vGroup.RemoveUserFromGroup(gUser, m_MasterPage.PrivitixSession.User);
                                vGroup.ApplyToGroup(gUser);
                                vGroup.AcceptAsModerator(gUser, m_MasterPage.PrivitixSession.User);
                                break;
                            case "ChangeAdminRightsToMember":
                                vGroup.RemoveUserFromGroup(gUser, m_MasterPage.PrivitixSession.User);
                                vGroup.ApplyToGroup(gUser);
                                vGroup.AcceptAsMember(gUser, m_MasterPage.PrivitixSession.User);
                                break;
                        }

                        // Runs after any command name, unknown ones included: caches are reset and
                        // both panes rebound.
                        m_MasterPage.m_ResetCachedGroups();
                        this.m_BindGroupInfoPane();
                        this.m_BindGroupSelectPane();

                        m_nlog.Info("Group Operation = {0} on Group = {1} User = {2}", e.CommandName, vGroup, gUser);
                    }
                    catch (DirectoryException ex)
                    {
                        m_nlog.ErrorException(ex.Message, ex);
                        // Builds a localized message from the exception's language key plus the
                        // user's name and the group's name.
                        sOperationMessage = this.m_MasterPage.Lang.Server[ex.LanguageKey] + " "
                            + this.m_MasterPage.Lang.Server["BT_GENERAL_USER"] + ": " + gUser.Username  + " "
                            + this.m_MasterPage.Lang.Server["BT_GENERAL_GROUP"] + ": " + vGroup.Name;

                    }
                    catch (WelmeRel.Online.CallaVexException ex)
                    {
                        m_nlog.ErrorException("Exception in group member management", ex);
                        sOperationMessage = this.m_MasterPage.Lang.Server[ex.LanguageKey] + " "
                            + this.m_MasterPage.Lang.Server["BT_GENERAL_USER"] + ": " + gUser.Username + " "
                            + this.m_MasterPage.Lang.Server["BT_GENERAL_GROUP"] + ": " + vGroup.Name;
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.Message, ex);
                        sOperationMessage = ex.Message;
                    }
                    // Set after the rebind, because m_BindGroupMembersView clears this label.
                    LabelGroupMembersMessage.Text = sOperationMessage;
                }
            }
        }

        /// <summary>
        /// Copies the clicked row index into SelectedIndex.
        /// </summary>
        protected void GridViewGroupOperators_SelectedIndexChanging(object sender, GridViewSelectEventArgs e)
        {
            GridView grid = sender as GridView;
            if (grid != null)
            {
                grid.SelectedIndex = e.NewSelectedIndex;
            }
        }

        /// <summary>
        /// Runs the search with the current text box value.
        /// </summary>
        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            this.m_BindSearchGroups();            
        }

        /// <summary>
        /// The grids are bound from code, so a page change must set the new index and rebind the
        /// pane.
        /// </summary>
        protected void GridViewSelectView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            ((GridView)sender).PageIndex = e.NewPageIndex;
            this.m_BindGroupSelectPane();
        }

        /// <summary>
        /// Same paging rule for the grids in the details pane.
        /// </summary>
        protected void GridViewInfoView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            ((GridView)sender).PageIndex = e.NewPageIndex;
            this.m_BindGroupInfoPane();
        }
             

        /// <summary>
        /// Binds the centre pane for the selected group. It sets the group name label, decides from
        /// access whether the details tabs show, and binds only the active view. With no selection,
        /// it hides the group tabs and shows the top lists.
        /// </summary>
        private void m_BindGroupInfoPane()
        {
            Int32 iGroupId = m_selectedGroupId;
            if (m_selectedGroupId > -1)
            {
                // The master must return a DataSet containing a "groups" table; the label is left
                // unchanged when that table has no row.
                DataView dvGroups = new DataView(m_MasterPage.m_getGroupData(iGroupId).Tables["groups"]);
                if (dvGroups.Count > 0)
                {
                    DataRowView drv = dvGroups[0];
                    LabelSelectedGroup.Text = drv.Row["group_name"].ToString() ;
                }
                // Without a session only the group name label is set here.
                Session PrivitixSession = this.m_MasterPage.PrivitixSession;
                if (PrivitixSession != null)
                {
                    PlaceHolderGroupTabs.Visible = true;
                    if (this.HasAccess(PrivitixSession.User.ID, iGroupId))
                    {
                        PlaceHolderGroupTabs.Visible = true;
                        PlaceHolderGroupDetailsTabs.Visible = true;                                          
                    }
                    else
                    {
                        // Users without access are forced back to the info view and lose the Map
                        // and Members tabs.
                        MultiViewGroupDetails.ActiveViewIndex = 0;
                        PlaceHolderGroupDetailsTabs.Visible = false;
                        
                    }

                    // View index 3 is switched to 0, and this call binds nothing for it.
                    if (MultiViewGroupDetails.ActiveViewIndex == 3)
                    {
                        MultiViewGroupDetails.ActiveViewIndex = 0;
                    }
                    else
                    {
                        switch (MultiViewGroupDetails.ActiveViewIndex)
                        {
                            case 0:
                                this.m_SetActiveGroupInfoLinkButton(this.LinkButtonGroupBrowserGroupInfo);
                                this.m_BindGroupView(iGroupId);
                                break;
                            case 1:
                                this.m_SetActiveGroupInfoLinkButton(this.LinkButtonGroupBrowserGroupMap);
                                // The map view needs no server-side data; only the session script
                                // is registered.
                                this.m_MasterPage.AddPrivitixSessionClientScript();
                                break;
                            case 2:
                                this.m_SetActiveGroupInfoLinkButton(this.LinkButtonGroupBrowserGroupMembers);
                                m_BindGroupMembersView(iGroupId);
                                break;
                            case 3:
                                break;

                        }
                    }
                }
            }
            else
            {                
                // A selected id of -1 or lower means no group is chosen: the tabs are hidden and
                // the popular and newest group lists are bound.
                PlaceHolderGroupTabs.Visible = false;
                this.m_BindGroupsTopLists();                
            }            
        }

        /// <summary>
        /// Always rebinds the user's own groups, then binds only the grid of the active search tab.
        /// </summary>
        private void m_BindGroupSelectPane()
        {
            Int32 iGroupId = m_selectedGroupId;
            m_bindMyGroups();            
            switch (MultiViewGroupSearchTab.ActiveViewIndex)
            {
                case 0:
                    this.m_SetActiveGroupSearchLinkButton(this.LinkButtonSearchGroupView);
                    m_BindSearchGroups();
                    break;
                case 1:
                    this.m_SetActiveGroupSearchLinkButton(this.LinkButtonListGroups);
                    m_BindListGroups();
                    break;
            }
            
        }

        /// <summary>
        /// Binds the form view to the group row, which raises FormViewGroupInfo_DataBound. The
        /// owner label is looked up afterwards because binding recreates the template's controls.
        /// When there is no row, the form view is left as it was.
        /// </summary>
        private void m_BindGroupView(Int32 iGroupId)
        {
            DataView dvGroups = new DataView(this.m_MasterPage.m_getGroupData(iGroupId).Tables["groups"]);
            if (dvGroups.Count > 0)
            {                
                FormViewGroupInfo.DataSource = dvGroups;
                FormViewGroupInfo.DataBind();               
            }
            // set owner
            Label LabelGroupOwner = FormViewGroupInfo.FindControl("LabelGroupOwner") as Label;
            WelmeRel.Online.GateUser gUser = m_GetGroupOwner(iGroupId);
            if (LabelGroupOwner != null && gUser != null)
            {
                LabelGroupOwner.Text = gUser.Username;
            }
        }

        /// <summary>
        /// Fills the owner, moderator, member and prospect grids for a group from the "gate_user"
        /// table, with management columns set by the user's role.
        /// </summary>
        private void m_BindGroupMembersView(Int32 iGroupId)
        {
            this.LabelGroupMembersMessage.Text = string.Empty;
            DataTable dtBrowserGroupMembers = this.m_GroupMembers(iGroupId).Tables["gate_user"];
            Session PrivitixSession = this.m_MasterPage.PrivitixSession;
            if (PrivitixSession != null)
            {
                // Roles are checked for the selected group, not the iGroupId argument; callers
                // pass the selected id.
                bool isOwner = IsOwner(PrivitixSession.User.ID, this.m_selectedGroupId);
                bool isModerator = IsModerator(PrivitixSession.User.ID, this.m_selectedGroupId);
                if (isOwner || isModerator)
                {
                    if (GridViewGroupMembers.Columns[3] != null &&
                        GridViewGroupOperators.Columns[3] != null &&
                        GridViewGroupMembers.Columns[2] != null &&
                        GridViewGroupOperators.Columns[2] != null)
                    {
                        
                        // Owners and moderators get the members grid's fourth column. Only owners
                        // also get the moderators grid's fourth column and the second column of
                        // both grids.
                        GridViewGroupMembers.Columns[3].Visible = true; 
                        if (isOwner)
                        {
                            GridViewGroupOperators.Columns[3].Visible = true;
                            GridViewGroupMembers.Columns[2].Visible = true; 
                            GridViewGroupOperators.Columns[2].Visible = true;
                        }

                    }
                    DataView dvGroupProspects = new DataView(dtBrowserGroupMembers);
                    // Prospects, users whose right name is "Prospect", are bound only for owners
                    // and moderators.
                    dvGroupProspects.RowFilter = string.Format("admin_right_name = '{0}'", "Prospect");

                    GridViewProspects.DataSource = dvGroupProspects;
                    GridViewProspects.DataBind();
                }
                else
                {
                    if (GridViewGroupMembers.Columns[3] != null &&
                        GridViewGroupOperators.Columns[3] != null &&
                        GridViewGroupMembers.Columns[2] != null &&
                        GridViewGroupOperators.Columns[2] != null)
                    {
                        GridViewGroupMembers.Columns[3].Visible = false;
                        GridViewGroupOperators.Columns[3].Visible = false;
                        GridViewGroupMembers.Columns[2].Visible = false;
                        GridViewGroupOperators.Columns[2].Visible = false;
                    }
                    // Users without a management role have all four management columns and the
                    // operator panel hidden.
                    PlaceHolderOperatorPanel.Visible = false;
                }

                DataView dvGroupMembers = new DataView(dtBrowserGroupMembers);
                dvGroupMembers.RowFilter = string.Format("admin_right_name = '{0}'", "Member");
                // Members and moderators are sorted by username; owners keep table order.
                dvGroupMembers.Sort = "username ASC";

                GridViewGroupMembers.DataSource = dvGroupMembers;
                GridViewGroupMembers.DataBind();

                DataView dvModerators = new DataView(dtBrowserGroupMembers);
                dvModerators.RowFilter = string.Format("admin_right_name = '{0}'", "Moderator");
                dvModerators.Sort = "username ASC";
                GridViewGroupOperators.DataSource = dvModerators;
                GridViewGroupOperators.DataBind();

                DataView dvOwners = new DataView(dtBrowserGroupMembers);
                dvOwners.RowFilter = string.Format("admin_right_name = '{0}'", "Owner");
                GridViewGroupOwners.DataSource = dvOwners;
                GridViewGroupOwners.DataBind();
            }
        }
       
        /// <summary>
        /// Hands the master's per-user group data to the groups control, with null as the second
        /// argument, and binds it.
        /// </summary>
        private void m_bindMyGroups()
        {           
            MyGroupsControl1.SetDataSource(this.m_MasterPage.GroupDataByUserFullRelations, null);
            MyGroupsControl1.Bind();            
        }

        /// <summary>
        /// Binds every group from the master's full group data, reading the "groups" table through
        /// DataMember.
        /// </summary>
        private void m_BindListGroups()
        {
            GridViewListGroups.DataSource = this.m_MasterPage.GetGroupDataFullRelations;
            GridViewListGroups.DataMember = "groups";
            GridViewListGroups.DataBind();            
        }

        /// <summary>
        /// Runs the search only when the typed text is longer than two characters. "ab" shows the
        /// minimum-length message, while "abc" filters group names and descriptions containing it.
        /// The length is checked on the raw text, before escaping.
        /// </summary>
        private void m_BindSearchGroups()
        {
            string sSearchString = this.TextBoxSearchString.Text;
            
            // check firts if search parameters is long enough
            if (sSearchString.Length > 2)
            {
                DataView dvSearchGroups = new DataView(this.m_MasterPage.GetGroupDataFullRelations.Tables["groups"]);
                // The escaped text is placed inside a LIKE '%…%' pattern for both columns. The
                // public clause is added only when the checkbox is ticked.
                dvSearchGroups.RowFilter = string.Format("(group_name LIKE '%{0}%' OR group_description LIKE '%{0}%') {1}", m_EscapeLikeValue(TextBoxSearchString.Text), CheckBoxSearchPubli.Checked ? "AND public = 1" : "");
                
                this.GridViewSearchResult.DataSource =  dvSearchGroups;
                this.GridViewSearchResult.DataBind();
                // The hit count is the filtered view's row count followed by the localized word
                // for hits.
                this.LabelSearchResult.Text = dvSearchGroups.Count + " " + this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_SEARCHGROUPSHITS"];
            }
            else
            {
                this.LabelSearchResult.Text = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_SEARCHGROUPSMINSEARCHSTRING"];
            }
        }

        /// <summary>
        /// Escapes text for a DataView LIKE expression. The wildcard and bracket characters *, %, [
        /// and ] are wrapped in brackets so they match literally, and single quotes are doubled.
        /// "50%'s" becomes "50[%]''s".
        /// </summary>
        private static string m_EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                    sb.Append('[').Append(ch).Append(']');
                else if (ch == '\'')
                    sb.Append("''");
                else
                    sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Binds the first table of the master's member-count and newest-group top lists.
        /// </summary>
        private void m_BindGroupsTopLists()
        {
            GridViewPopularGroups.DataSource = this.m_MasterPage.GetGroupMemberTopList.Tables[0];
            GridViewPopularGroups.DataBind();
                     
            GridViewNewGroups.DataSource = this.m_MasterPage.GetLastCreatedTopList.Tables[0];
            GridViewNewGroups.DataBind();
         }

        /// <summary>
        /// Passes straight through to the master's member data for the group.
        /// </summary>
        private DataSet m_GroupMembers(int iGroupId)
        {
            return this.m_MasterPage.m_GroupMembers(iGroupId);
        }

        /// <summary>
        /// Adds an "admin_rights" relation from admin_rights.admin_right_id to
        /// groups.admin_right_id. It is added only once, and it is built without constraints, so
        /// rows need not match for the relation to be added.
        /// </summary>
        private void AddAdminRightRelation(DataSet dsGroups)
        {
            if (!dsGroups.Relations.Contains("admin_rights"))
            {
                DataRelation dr = new DataRelation("admin_rights", dsGroups.Tables["admin_rights"].Columns["admin_right_id"], dsGroups.Tables["groups"].Columns["admin_right_id"], false);
                dsGroups.Relations.Add(dr);
            }
        }
        
        /// <summary>
        /// Same pattern for a "group_rights" relation on group_right_id.
        /// </summary>
        private void AddGroupRightRelation(DataSet dsGroups)
        {
            if (!dsGroups.Relations.Contains("group_rights"))
            {
                DataRelation dr = new DataRelation("group_rights", dsGroups.Tables["group_rights"].Columns["group_right_id"], dsGroups.Tables["groups"].Columns["group_right_id"], false);
                dsGroups.Relations.Add(dr);
            }
        }


        /// <summary>
        /// The page's master cast to WelmeRelComMaster; any other master type throws
        /// InvalidCastException.
        /// </summary>
        public WelmeRelComMaster m_MasterPage
        {
            get
            {
                return (WelmeRelComMaster)this.Master;
            }
        }

        /// <summary>
        /// The selected group id, stored on the master page. The setter also hides the details tabs
        /// when there is a session and the user has no access to the new group; it never shows
        /// them.
        /// </summary>
        private Int32 m_selectedGroupId
        {
            get
            {
                return this.m_MasterPage.SelectedGroupID;
            }
            set
            {
                this.m_MasterPage.SelectedGroupID = value;

                Session PrivitixSession = this.m_MasterPage.PrivitixSession;
                if (PrivitixSession != null)
                {                    
                    if (!this.HasAccess(PrivitixSession.User.ID, value))
                    {                        
                        PlaceHolderGroupDetailsTabs.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the user's first user-group row for the group has the right name
        /// "Moderator". False when the group is missing from the cached data or the user has no
        /// row.
        /// </summary>
        private bool IsModerator(Int32 iUserId, Int32 iGroupId)
        {
            bool isModerator = false;
            DataView dvGroups = new DataView(this.m_MasterPage.m_getGroupData(iGroupId).Tables["groups"]);
            if (dvGroups.Count > 0)
            {
                DataRowView drvGroups = dvGroups[0];
                DataView dvUsers = drvGroups.CreateChildView("group_to_user_groups");
                dvUsers.RowFilter = string.Format("user_id = {0}", iUserId);
                if (dvUsers.Count > 0)
                {
                    DataRowView drv = dvUsers[0];
                    DataRow dRight = drv.Row.GetParentRow("admin_rights_to_user_groups");
                    if (dRight != null)
                    {
                        if (dRight["admin_right_name"].ToString() == "Moderator")
                        {
                            isModerator = true;
                        }
                    }
                }
            }
            return isModerator;
        }

        /// <summary>
        /// Same lookup as IsModerator, matching "Owner".
        /// </summary>
        private bool IsOwner(Int32 iUserId, Int32 iGroupId)
        {
            bool isOwner = false;
            DataView dvGroups = new DataView(this.m_MasterPage.m_getGroupData(iGroupId).Tables["groups"]);
            if (dvGroups.Count > 0)
            {
                DataRowView drvGroups = dvGroups[0];
                DataView dvUsers = drvGroups.CreateChildView("group_to_user_groups");
                dvUsers.RowFilter = string.Format("user_id = {0}", iUserId);
                if (dvUsers.Count > 0)
                {
                    DataRowView drv = dvUsers[0];
                    DataRow dRight = drv.Row.GetParentRow("admin_rights_to_user_groups");
                    if (dRight != null)
                    {
                        if (dRight["admin_right_name"].ToString() == "Owner")
                        {
                            isOwner = true;
                        }
                    }
                }
            }
            return isOwner;
        }

        /// <summary>
        /// Public groups give access to every user. Visibility is read from a freshly loaded Group,
        /// while the role check uses the cached rows. In a private group, Owner, Moderator or
        /// Member gives access, and a "Prospect" does not.
        /// </summary>
        private bool HasAccess(Int32 iUserId, Int32 iGroupId)
        {
            bool hasAccess = false;
            DataView dvGroups = new DataView(this.m_MasterPage.m_getGroupData(iGroupId).Tables["groups"]);
            if (dvGroups.Count > 0)
            {
                DataRowView drvGroups = dvGroups[0];
                Group g = new Group();
                g.LoadByID(iGroupId);
                
                if (g.IsPublic)
                {
                    hasAccess = true;
                }
                else
                {
                    DataView dvUsers = drvGroups.CreateChildView("group_to_user_groups");
                    dvUsers.RowFilter = string.Format("user_id = {0}", iUserId);
                    if (dvUsers.Count > 0)
                    {
                        DataRowView drv = dvUsers[0];
                        DataRow dRight = drv.Row.GetParentRow("admin_rights_to_user_groups");
                        if (dRight != null)
                        {
                            if (dRight["admin_right_name"].ToString() == "Moderator" 
                                || dRight["admin_right_name"].ToString() == "Member"
                                || dRight["admin_right_name"].ToString() == "Owner"
                                )
                            {
                                hasAccess = true;                                
                            }
                        }
                    }
                }
            }
            return hasAccess;
        }

        /// <summary>
        /// Scans every user row of the group and loads a user for each Owner row, so with several
        /// owners the last one wins. Returns null when no owner row exists or loading throws
        /// InvalidCastException.
        /// </summary>
        public WelmeRel.Online.GateUser m_GetGroupOwner(Int32 iGroupId)
        {
            WelmeRel.Online.GateUser gUser = null;
            DataView dvGroups = new DataView(this.m_MasterPage.m_getGroupData(iGroupId).Tables["groups"]);
            if (dvGroups.Count > 0)
            {
                DataRowView drvGroups = dvGroups[0];
                DataView dvUsers = drvGroups.CreateChildView("group_to_user_groups");
                foreach (DataRowView drv in dvUsers)
                {
                    DataRow dRight = drv.Row.GetParentRow("admin_rights_to_user_groups");
                    if (dRight != null)
                    {
                        if (dRight["admin_right_name"].ToString() == "Owner")
                        {
                            try
                            {
                                gUser = new WelmeRel.Online.GateUser();
                                gUser.LoadByID(Int32.Parse(drv.Row["user_id"].ToString()));
                            }
                            catch (InvalidCastException)
                            {
                                gUser = null;
                            }
                        }
                    }                    
                }
            }
            return gUser;
        }

        /// <summary>
        /// Creates a group from the form. The name is first checked within the application: finding
        /// it shows the name-taken message, and only a GroupNotFoundException leads to creation.
        /// Both outcomes then rebind the two panes.
        /// </summary>
        protected void ButtonCreateGroup_Click(object sender, EventArgs e)
        {
            m_nlog.Trace("Enter");
            string message = string.Empty;
            WelmeRel.Online.VehicleGroup vg = new WelmeRel.Online.VehicleGroup();
            try
            {
                string sName = this.TextBoxGroupName.Text;
                string sDescription = this.TextBoxDescription.Text;
                // Public unless the Private radio button is checked, so with neither button
                // checked the group is public.
                bool bIsPublic = (this.RadioButtonPrivate.Checked) ? false : true;

                try
                {
                    Group getGroup = new Group();
                    getGroup.LoadByNameAndApplication(sName, this.m_MasterPage.BuddyTrackerApp.ID);                  
                    message = this.m_MasterPage.Lang.Server["BT_GROUPS_RIGHTPANE_GROUPNAMETAKEN"];
                }
                catch (GroupNotFoundException)
                {
                    vg.Name = sName;
                    vg.Description = sDescription;
                    vg.ApplicationID = this.m_MasterPage.BuddyTrackerApp.ID;
                    vg.IsPublic = bIsPublic;
                    // The group is saved before the session user is added as owner.
                    vg.Update();

                    vg.AddOwner(this.m_MasterPage.PrivitixSession.User);
                    this.m_MasterPage.m_ResetCachedGroups();
                    // Selected after the cache reset, so the setter's access check reads data that
                    // already holds the new group and its owner.
                    m_selectedGroupId = vg.ID; //update datasource, otherwise we will get an error

                    m_nlog.Info("Group created Name = {0} Description = {1} Public = {2}", sName, sDescription, bIsPublic);
                    // Clears name and description only; the public/private choice is kept.
                    this.m_resetFields();
                }

                this.m_BindGroupSelectPane();
                this.m_BindGroupInfoPane();
            }
            catch (DirectoryException ex)
            {                
                m_nlog.ErrorException(ex.Message, ex);
                message = this.m_MasterPage.Lang.Server[ex.LanguageKey];
                // Each error path shows a localized or raw message and runs the cleanup for the
                // group object.
                this.m_OnGroupCreateError(vg);
            }
            catch (WelmeRel.Online.CallaVexException ex)
            {
                m_nlog.ErrorException(ex.Message, ex);
                message = this.m_MasterPage.Lang.Server[ex.LanguageKey];
                this.m_OnGroupCreateError(vg);
            }
            catch (Exception ex)
            {                
                message = ex.Message;
                this.m_OnGroupCreateError(vg);
            }
            this.LabelErrorMessage.Text = message;
        }

        /// <summary>
        /// Removes the group and saves that removal. Any exception from the cleanup is discarded,
        /// so the user sees the message from the original failure.
        /// </summary>
        private void m_OnGroupCreateError(WelmeRel.Online.VehicleGroup vg)
        {
            try
            {
                //if group add was a failure then, clean up by clearing any reference to the group an remove the group->
                vg.Remove();
                vg.Update();
            }
            catch { }
        }

        /// <summary>
        /// Empties the create form's name and description boxes after a successful create.
        /// </summary>
        private void m_resetFields()
        {
            this.TextBoxDescription.Text = string.Empty;
            this.TextBoxGroupName.Text = string.Empty;
        }

    }
}
