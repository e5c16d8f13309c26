/*
 * Serves the administration page: it picks one of six admin views in a MultiView, shows a sortable
 * and pageable user grid with a detail FormView, and runs a wizard that creates users. Page_Load
 * checks admin rights and routes the first request by the viewId query value; menu click handlers
 * and MultiView events then move between views through the m_Set*View methods, which reset the
 * menu styling and bind that view's control. User lists, role lists and device lists are read
 * lazily into fields that last only for one request. Sort state, the selected user ID and the
 * wizard password are kept between postbacks in ViewState or Session. The FormView handlers share
 * the m_bError flag so that the update success message follows the outcome of the Update command.
 */
using static Privitix.Localization.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Online.Directory;
using System.Globalization;
using Privitix.Directory.Security;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Directory.Email;
using WelmeRel.Online.Directory.Sms;
using System.Web.UI.HtmlControls;
using Privitix.Directory.DAO;
using WelmeRel.WebControls;
using WelmeRel.Online.Directory.Command;
using Privitix.Nmea;
using WelmeRel.Online.Net.Tcp;
using System.Runtime.CompilerServices;
using Privitix.Message;
using Privitix.Web.Application;
using Privitix.Web;
using WelmeRel.Client;

namespace WelmeRel.VehicleTracker.WebUI.Old
{
    /// <summary>
    /// Class for handling gui operations in the admin page
    /// </summary>
    public partial class Admin : VehicleTrackerPage
    {
        /// <summary>
        /// Cached user list for the grid, filled and sorted on first read of UserSource; it is set
        /// back to null after a new user is saved so that the next read goes to the reader again.
        /// </summary>
        private List<GateUserBag> m_UserSource = null;
        /// <summary>
        /// Cached roles the current session may work with; m_CheckEditUserAccess compares a target
        /// user's roles against this list.
        /// </summary>
        private List<RoleTag> m_lstRoles = null;
        /// <summary>
        /// Cached e-mail devices of the current application, read by the row binding to decide
        /// whether a user's row gets the duplicate-email warning.
        /// </summary>
        private List<DeviceBag> m_EmailDeviceSource;
        /// <summary>
        /// Cached cell phone devices of the current application, used to fill the phone number
        /// column of each grid row.
        /// </summary>
        private List<DeviceBag> m_CellPhoneDeviceSource;
        /// <summary>
        /// Set by FormViewUserDetails_ItemCommand and read by FormViewUserDetails_ItemUpdating;
        /// FormView raises ItemCommand before ItemUpdating for an Update command, so the flag
        /// carries the outcome of the update into the handler that shows the success text.
        /// </summary>
        private bool m_bError = false;
        /// <summary>
        /// One logger is shared by every instance of the page.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Page_Load function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Page_Load(object sender, EventArgs e)
        {
            // Any exception in this method is logged and shown in LabelErrorMessage instead of
            // reaching the framework error page.
            try
            {
                // The client context script is added before the base page load runs.
                this.AddClientContextScript();

                base.Page_Load(sender, e);
                // The error label is cleared on every request, so a message shows only for the
                // request that set it.
                LabelErrorMessage.Text = string.Empty;

                // Script includes are registered on every request, postbacks included.
                m_IncludeScripts();

                // check IsPostback variable
                if (!IsPostBack)
                {
                    //bindLabels
                    LabelLogedinUser.Text = WebContext.Session.User.Username;
                    // These labels, like the view routing below, are set only on the first
                    // request; on postbacks they keep their values through the page's state.
                    LabelLogedinApp.Text = WebContext.Application.Name;
                    // The version label shows fixed text.
                    LabelVersion.Text = "3.0.0.2583";

                    // Localized wizard titles and validator messages are set once here; they
                    // persist across postbacks with the controls.
                    m_SetTexts();

                    // Becomes true only when the requested view exists and the session passed that
                    // view's check; while it stays false the user is sent to HomeURL.
                    bool supportedView = false;

                    // One authorizer instance serves the three user-related views: 1 (add user), 2
                    // (edit users) and 7 (select a user).
                    UserAuthorizeOperation uao = new UserAuthorizeOperation(true);

                    // Only admins get past this point; the viewId cases below add a check per
                    // view.
                    if (m_masterPage.HasAdminPrivileges(m_masterPage.PrivitixSession.User))
                    {
                        //fix for menu buttons when request cotains a view id
                        switch (Request.QueryString["viewId"])
                        {
                            // viewId 1 opens the add-user wizard on top of the user grid.
                            case "1":
                                if (uao.Authorize(WebContext.Session))
                                {
                                    m_SetAddUserView();
                                    supportedView = true;
                                }
                                break;
                            // viewId 2 opens the user grid.
                            case "2":
                                if (uao.Authorize(WebContext.Session))
                                {
                                    m_SetEditUserView();
                                    supportedView = true;
                                }
                                break;
                            // viewId 3 opens the device mapper view, guarded by its own authorizer
                            // rather than by a named privilege.
                            case "3":
                                //DeviceMapper authorization
                                WelmeRel.Online.Directory.Security.DeviceMapperAuthorize ma = new WelmeRel.Online.Directory.Security.DeviceMapperAuthorize(true);
                                if (ma.Authorize(WebContext.Session))
                                {
                                    m_SetEditDeviceMapperView();
                                    supportedView = true;
                                }
                                break;
                            // viewIds 4, 5, 6 and 8 are guarded by named application privileges,
                            // the same names SetupMenue uses to show their menu buttons.
                            case "4":
                                if (WebContext.Session.CheckApplicationPrivilege("_EditEventRule"))
                                {
                                    m_SetEditChannelDictionaryView();
                                    supportedView = true;
                                }
                                break;
                            case "5":
                                if (WebContext.Session.CheckApplicationPrivilege("_EditTags"))
                                {
                                    m_SetEditTagsView();
                                    supportedView = true;
                                }
                                break;
                            case "6":
                                if (WebContext.Session.CheckApplicationPrivilege("_EditViews"))
                                {
                                    m_SetEditViewsView();
                                    supportedView = true;
                                }
                                break;
                            // viewId 7 counts as supported once authorized, even when userid is
                            // missing or is not an integer; then no user is selected and the plain
                            // view stays.
                            case "7":
                                if (uao.Authorize(WebContext.Session))
                                {
                                    supportedView = true;

                                    if (!string.IsNullOrEmpty(Request.QueryString["userid"]))
                                    {
                                        int userid = 0;
                                        // For example ?viewId=7&userid=42&tab=tabDevices selects
                                        // user 42 in the grid and passes tabDevices on to the
                                        // hidden tab field.
                                        if (int.TryParse(Request.QueryString["userid"], out userid))
                                        {
                                            m_SetSelectUserView(userid, Request.QueryString["tab"]);
                                        }
                                    }
                                }
                                break;
                            case "8":
                                if (WebContext.Session.CheckApplicationPrivilege("_EditApplicationPrivileges"))
                                {
                                    m_SetEditPrivilegesView();
                                    supportedView = true;
                                }
                                break;
                            // Any other or missing viewId binds the grid; m_bindGrid binds only
                            // while the user view, index 0, is active.
                            default:
                                m_bindGrid();
                                break;
                        }

                        if (!supportedView)
                        {
                            // Redirect to Start page if priviliges are missing
                            Response.Redirect(HomeURL, false);
                        }
                    }
                    else
                    {
                        // Redirect to Start page if priviliges are missing
                        Response.Redirect(HomeURL, false);
                    }
                }
            }
            catch (Exception ex)
            {
                
                // The full exception is logged under its type name, then the message is logged
                // again and shown on the page.
                m_nlog.ErrorException(ex.GetType().FullName, ex);
               
                m_nlog.Error("Error in Page_Load. Details:{0}", ex.Message);
                LabelErrorMessage.Text = "Error loading page. Details: " + ex.Message;
            }
        }

        /// <summary>
        /// Base class override for the web methods
        /// </summary>
        public override void SetupMenue()
        {
            // Each submenu button shows only when the session holds the matching privilege; the
            // separator fix-up below then depends on these flags.
            SubMenueManagerUsers.Visible = WebContext.Session.CheckApplicationPrivilege("_EditUsers");
            SubMenueManageEventRules.Visible = WebContext.Session.CheckApplicationPrivilege("_EditEventRule");
            SubMenueManageDeviceMappers.Visible = WebContext.Session.CheckApplicationPrivilege("_EditDeviceMapper");
            SubMenueManageTags.Visible = WebContext.Session.CheckApplicationPrivilege("_EditTags");
            SubMenueManagerViews.Visible = WebContext.Session.CheckApplicationPrivilege("_EditViews");
            SubMenueManagePrivileges.Visible = WebContext.Session.CheckApplicationPrivilege("_EditApplicationPrivileges");

            //since the menu submenue structure is an aspx PlaceHolder, it gets created before we check priviliges in code behind,
            //hence a bit of hack for the looks of the submenue that will cause ugly error otherwise
            try
            {
                //ok, now for the ui looks see that no separator comes before the first visible submenue button and no double
                //separators are present, we could not control this via the places where we set the first submenue item visible
                //since we do this only on error conditions.
                bool firstVisSubItemFound = false;
                // Counts only HtmlTableCell children: even counts are taken as separator cells and
                // odd counts as item cells, each separator standing before its item.
                int counter = 0;
                // Walks the submenu placeholder in order, so the cell one position earlier is the
                // separator for the current item.
                foreach (Control c in PlaceHolderSubMenue.Controls)
                {
                    // Controls other than table cells are skipped and don't advance the counter.
                    if (c is HtmlTableCell)
                    {
                        //skip cells that have anything but an item that contains a sub menue element
                        if (counter % 2 != 0)
                        {
                            // Always true when the counter is odd; it guards the index read below.
                            if (counter > 0)
                            {
                                // A separator shows only if its item is visible and some earlier
                                // item is already visible. With items at counts 1, 3 and 5 set
                                // hidden, visible, visible: separator 0 hides, separator 2 hides
                                // because no item was seen before it, separator 4 shows.
                                PlaceHolderSubMenue.Controls[counter - 1].Visible = (c.Visible ? firstVisSubItemFound : false);
                                // Records that a visible item has been seen, so later visible
                                // items get their separator.
                                if (c.Visible) firstVisSubItemFound = true;
                            }
                        }
                        counter++;
                    }
                }
            }
            catch (Exception)
            {
                // A failure here only affects how the menu looks, so it is logged as a warning and
                // the base menu setup still runs.
                m_nlog.Warn("Error building submenue in admin page according to privileges");
                
            }

            // The base setup runs after the visibility flags are set.
            base.SetupMenue();
        }

        /// <summary>
        /// Fills the add-user wizard step titles, validator messages and the add-user link from the
        /// server language dictionary.
        /// </summary>
        private void m_SetTexts()
        {
            WizardStepAddUser1.Title = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_STEP1_TITLE"];
            WizardStepAddUser2.Title = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_STEP2_TITLE"];
            WizardStepAddUser3.Title = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_STEP3_TITLE"];
            WizardStepAddUserTags.Title = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_STEP_ADD_TAGS_TITLE"];

            // The same language key is used for the username error in the edit form's
            // InvalidUsernameException handler.
            RegularExpressionWizUsername.ErrorMessage = Lang.Server["VT_ADMIN_ERROR_INVALIDUSERNAME"];
            RegularExpressionWizName.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_ERROR_INVALIDNAME"];
            ReqFieldValidatorWizName.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_ERROR_REQNAME"];// "Name is required.";
            RegularExpressionWizaSurname.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_ERROR_INVALIDUSERSURNAME"];// "Invalid name";
            // The required-password validator gets its message from the key named here.
            RequiredFieldWizPassword.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_ERROR_REQSURNAME"];
            RegularExpressionWizPassword.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_ADDUSER_ERROR_INVALIDPWD"];


            RegularExpressionWizEmail.ErrorMessage = Lang.Server["VT_ADMIN_INVALID_EMAIL"];
            RegularExpressionWizPhoneNumber.ErrorMessage = Lang.Server["VT_ADMIN_INVALID_MSISDN"];
            LinkButtonAddUser.Text = Lang.Server["VT_ADMIN_MANAGEUSERS_TITLE_LINK_ADDUSER"];
        }

        /// <summary>
        /// Gets the language dictionary for this module
        /// </summary>
        public Module Lang
        {
            // Delegates to the master page, so Lang fails if the master isn't a
            // VehicleTrackerMaster.
            get { return m_masterPage.Lang; }
        }

        /// <summary>
        /// Registers the core script includes for the page in the session's culture, compressed or
        /// not according to the site setting.
        /// </summary>
        private void m_IncludeScripts()
        {
            SiteSettings ss = SettingsManager.GetSiteSettings();
            object o = ss.GetValue(Privitix.Web.Application.SettingsKeys.SCRIPT_COMPRESSION);
            // Reads the script compression setting as a bool, passing true as the last argument.
            bool isCompressed = (bool)ss.GetValue(Privitix.Web.Application.SettingsKeys.SCRIPT_COMPRESSION, (string)null, typeof(bool), true);

            // A new script manager is built per call; DefaultCulture is set before registering so
            // the includes use the current locale.
            Privitix.Web.ScriptManager sm = new Privitix.Web.ScriptManager();
            sm.DefaultCulture = WebContext.Locale.CultureInfo;
            sm.RegisterScriptIncludes(ScriptIncludes.Core, Page, isCompressed ? Privitix.Web.CompressMode.Compressed : Privitix.Web.CompressMode.Uncompressed);
        }

        /// <summary>
        /// Typed access to the master page; the cast throws InvalidCastException if the page runs
        /// under another master.
        /// </summary>
        private VehicleTrackerMaster m_masterPage
        {
            get
            {
                return (VehicleTrackerMaster)Master;
            }
        }

        /// <summary>
        /// Sets the Edit-User view into the MultiView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonManageUsers_Click(object sender, EventArgs e)
        {
            // Each menu click handler only switches the MultiView through the matching m_Set*View
            // method; privilege checks for clicks rely on SetupMenue hiding the buttons.
            m_SetEditUserView();
        }

        /// <summary>
        /// Sets the Edit-DeviceMapper view into the MultiView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonMenuDevFieldDictionary_Click(object sender, EventArgs e)
        {
            m_SetEditDeviceMapperView();
        }

        /// <summary>
        /// Sets the Edit-ChannelDictionary view into the MultiView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonMenuChannelDictionary_Click(object sender, EventArgs e)
        {
            m_SetEditChannelDictionaryView();
        }

        /// <summary>
        /// Sets the Edit-Tags view into the MultiView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonMenuManageTags_Click(object sender, EventArgs e)
        {
            m_SetEditTagsView();
        }

        /// <summary>
        /// Sets the Edit-Views view into the MultiView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonMenuManageViews_Click(object sender, EventArgs e)
        {
            m_SetEditViewsView();
        }

        /// <summary>
        /// Sets the Edit-Privileges view into the MultiView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonMenuManagePrivileges_Click(object sender, EventArgs e)
        {
            m_SetEditPrivilegesView();
        }

        /// <summary>
        /// Rebinds the user grid
        /// </summary>
        protected void ButtonApplyFilter_Clicked(object sender, EventArgs e)
        {
            // Rebinds from UserSource; during one request the list is read at most once, so the
            // binding uses the cached list.
            m_bindGrid();
        }

        /// <summary>
        /// Puts every admin menu div back to the plain class; each m_Set*View calls this and then
        /// marks its own div as selected, so only one entry looks selected.
        /// </summary>
        private void m_resetMenu()
        {
            divAdminMenuUsers.Attributes["class"] = "AdminMenu";
            divAdminMenuChannelDictionary.Attributes["class"] = "AdminMenu";
            divAdminMenuDevFieldDictionary.Attributes["class"] = "AdminMenu";
            divAdminMenuManageTags.Attributes["class"] = "AdminMenu";
            divAdminMenuManageViews.Attributes["class"] = "AdminMenu";
            divAdminMenuManagePrivileges.Attributes["class"] = "AdminMenu";
        }

        /// <summary>
        /// Gets the list of users for the owning application
        /// </summary>
        protected List<GateUserBag> UserSource
        {
            // Lazily loads and sorts the application's users once per page instance.
            get
            {
                if (m_UserSource == null)
                {
                    // Create a Reader
                    GateUserReader reader = new GateUserReader();

                    // The reader's result is copied into a new list, so the sort below reorders
                    // this copy.
                    m_UserSource = new List<GateUserBag>(reader.GetGateUserByApplication(WebContext.Application.ID, true));

                    // Defaults used when no grid sort was stored: column name and direction DESC.
                    string strDir = "DESC";
                    string strExp = "name";

                    // The direction is read only when a sort column was stored, as
                    // GridViewManageUsers_Sorting always writes both.
                    if (this.ViewState["UserGridSort"] != null)
                    {
                        strExp = this.ViewState["UserGridSort"].ToString();

                        if (this.ViewState["UserGridSortDir"] != null)
                        {
                            strDir = this.ViewState["UserGridSortDir"].ToString();

                        }
                    }

                    // m_SortSource sorts the list in place and returns the same list.
                    m_UserSource = m_SortSource(m_UserSource, strExp, strDir);
                }

                return m_UserSource;
            }
        }

        /// <summary>
        /// Gets a list of roles that the logged in user has privileges to work with
        /// </summary>
        protected List<RoleTag> Roles
        {
            // Loaded once per page instance from the roles that the current session may handle in
            // this application.
            get
            {
                if (m_lstRoles == null)
                {
                    RoleTagReader reader = new RoleTagReader();
                    m_lstRoles = new List<RoleTag>(reader.GetRolesBySession(WebContext.Application.ID, WebContext.Session));
                }
                return m_lstRoles;
            }
        }

        /// <summary>
        /// Gets a list of email devices
        /// </summary>
        public List<DeviceBag> EmailDevicesSource
        {
            get
            {
                // Loads the e-mail device definition to get its type ID, then reads the devices of
                // that type in the current application only.
                if (m_EmailDeviceSource == null)
                {
                    EmailDeviceDefinition dev = new EmailDeviceDefinition();
                    dev.Load();

                    DeviceReader reader = new DeviceReader();
                    // The application ID is passed as a one-element array, so devices of other
                    // applications are not included.
                    m_EmailDeviceSource = new List<DeviceBag>(reader.GetByDeviceTypeInApplication(dev.ID, new int[] { WebContext.Application.ID }));
                }

                return m_EmailDeviceSource;
            }
        }

        /// <summary>
        /// Gets a list of cell phone devices
        /// </summary>
        public List<DeviceBag> CellPhoneDevicesSource
        {
            get
            {
                // Same pattern as EmailDevicesSource, using the cell phone device definition.
                if (m_CellPhoneDeviceSource == null)
                {
                    CellPhoneDeviceDefinition dev = new CellPhoneDeviceDefinition();
                    dev.Load();

                    DeviceReader reader = new DeviceReader();
                    m_CellPhoneDeviceSource = new List<DeviceBag>(reader.GetByDeviceTypeInApplication(dev.ID, new int[] { WebContext.Application.ID }));
                }

                return m_CellPhoneDeviceSource;
            }
        }

        /// <summary>
        /// Sorts the user source according to column and sort direction that are clicked in the client view
        /// </summary>
        /// <param name="strExp">Name of the column</param>
        /// <param name="strDir">Asc/Desc</param> 
        /// <param name="users">The current user list</param>
        /// <returns>A sorted source</returns>
        private List<GateUserBag> m_SortSource(List<GateUserBag> users, string strExp, string strDir)
        {
            // Sorts the data source by user before it's displayed
            users.Sort(delegate(GateUserBag a, GateUserBag b)
            {
                // Compares case-insensitively in the invariant culture on the chosen column; any
                // unknown expression falls through to the name column, and strDir picks the
                // operand order. For example expression "email" with "DESC" compares a.Email to
                // b.Email, while "ASC" swaps them.
                if (strExp == "username")
                    if (strDir == "DESC")
                        return string.Compare(a.Username, b.Username, true, CultureInfo.InvariantCulture);
                    else
                        return string.Compare(b.Username, a.Username, true, CultureInfo.InvariantCulture);
                else if (strExp == "description")
                    if (strDir == "DESC")
                        return string.Compare(a.Description, b.Description, true, CultureInfo.InvariantCulture);
                    else
                        return string.Compare(b.Description, a.Description, true, CultureInfo.InvariantCulture);
                else if (strExp == "surname")
                    if (strDir == "DESC")
                        return string.Compare(a.Surname, b.Surname, true, CultureInfo.InvariantCulture);
                    else
                        return string.Compare(b.Surname, a.Surname, true, CultureInfo.InvariantCulture);
                else if (strExp == "email")
                    if (strDir == "DESC")
                        return string.Compare(a.Email, b.Email, true, CultureInfo.InvariantCulture);
                    else
                        return string.Compare(b.Email, a.Email, true, CultureInfo.InvariantCulture);
                else if (strExp == "driver_id")
                    if (strDir == "DESC")
                        return string.Compare(a.DriverID, b.DriverID, true, CultureInfo.InvariantCulture);
                    else
                        return string.Compare(b.DriverID, a.DriverID, true, CultureInfo.InvariantCulture);
                else
                    if (strDir == "DESC")
                        return string.Compare(a.Name, b.Name, true, CultureInfo.InvariantCulture);
                    else
                        return string.Compare(b.Name, a.Name, true, CultureInfo.InvariantCulture);
            });

            // The same list instance that was passed in is returned after the in-place sort.
            return users;
        }

        /// <summary>
        /// Binds the user grid 
        /// </summary>
        private void m_bindGrid()
        {
            // SessionExpiredException logs the user out; any other failure is only logged, leaving
            // the grid as it was.
            try
            {
                // Without a vehicle application on the master page the request is sent to the
                // logout URL with the response ended.
                if (m_masterPage.VehicleApplication != null)
                {
                    // Refresh storedList
                    int Index = MultiViewMainAdminView.ActiveViewIndex;
                    // Only the user view, index 0, has a grid to bind; the other views bind their
                    // own controls in their m_Set*View methods.
                    switch (Index)
                    {
                        case 0:
                            // Refresh storedList
                            GridViewManageUsers.DataSource = UserSource;
                            // Binding uses the page index already set on the grid, so paging and
                            // selection must be set before this call.
                            GridViewManageUsers.DataBind();

                            break;
                        default:
                            //nothing to do here
                            break;
                    }
                }
                else
                {
                    Response.Redirect(LogoutURL, true);
                }
            }
            catch (Privitix.Directory.SessionExpiredException)
            {
                m_masterPage.LogOut();
            }
            catch (Exception ex)
            {                
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
               
                m_nlog.Error("Error binding UserGrid. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Binds the object according to the user ID
        /// </summary>
        /// <param name="iUserID">ID of the user to be bound</param>
        private void m_bindFormView(int iUserID, FormView formView)
        {
            // Any failure is logged and the form keeps whatever it showed before.
            try
            {
                GateUser user = new GateUser();
                // Loads the full user record, not the grid's bag, as the form needs fields the bag
                // may lack.
                user.LoadByID(iUserID);
                // The FormView is bound to a one-element array holding the loaded user.
                formView.DataSource = new GateUser[] { user };
                formView.DataBind();
                // Child controls are looked up inside the form's template, so each is bound only
                // when the current template contains it.
                UserTagControl utc = formView.FindControl("UserTagControl") as UserTagControl;
                if (utc != null)
                {
                    utc.BindControls(user.ID, user.Name);
                }
                MarkerSettingsControl msc = formView.FindControl("MarkerSettingsControl") as MarkerSettingsControl;
                if (msc != null)
                {
                    msc.BindControls(user);
                }
                UserRoleTagControl urtc = formView.FindControl("UserRoleTagControl") as UserRoleTagControl;
                if (urtc != null)
                {
                    urtc.BindControls(user.ID, user.Name);
                }
                // The details placeholder and the no-access placeholder are toggled against each
                // other, so exactly one of them is shown.
                bool userAccessAccepted = m_CheckEditUserAccess(user);
                PlaceHolderUserDetails.Visible = userAccessAccepted;
                PlaceHolderUserDetailsNoAccess.Visible = !userAccessAccepted;

                // The default driver is shown as a hidden ID plus the driver's name in a search
                // box; both must exist in the template.
                HtmlInputHidden driver_hidden = formView.FindControl("default_driver_value") as HtmlInputHidden;
                HtmlInputText driver_text = formView.FindControl("default_driver_search") as HtmlInputText;

                if (driver_text != null && driver_hidden != null)
                {
                    // Only positive IDs point to a driver; zero or less leaves the fields as the
                    // template rendered them.
                    if (user.DefaultDriverUserID > 0)
                    {
                        // A driver that can't be loaded any more is ignored, leaving the fields
                        // unset.
                        try
                        {
                            GateUser driver = new GateUser();
                            driver.LoadByID(user.DefaultDriverUserID);
                            driver_hidden.Value = driver.ID.ToString();
                            driver_text.Value = driver.Name;
                        }
                        catch (Privitix.DAO.NotFoundException)
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {               
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
               
                m_nlog.Error("Error binding FormView. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when every role of the target user is also in Roles, compared with
        /// List.Contains. A user with no roles returns true; a user holding roles A and B while the
        /// session may handle only A returns false.
        /// </summary>
        private bool m_CheckEditUserAccess(GateUser gu)
        {
            bool accept = true;
             //check if admin has privileges to edit the user
            PrivilegeManager pm = new PrivilegeManager();
            // The target user's roles are read for the current application only.
            List<RoleTag> currUserRoles = new List<RoleTag>(pm.GetRoles(WebContext.Application.ID, gu.ID));
            foreach (RoleTag rt in currUserRoles)
            {
                // The first role outside the session's roles stops the loop.
                if (!Roles.Contains(rt))
                {
                    accept = false;
                    break;
                }
            }
            return accept;
        }
        
        /// <summary>
        /// Binds the channel rule GUI according to settings
        /// </summary>
        private void m_bindApplicationRuleGui()
        {
            try
            {
                // Failures are logged; the view still switches but the event rule control may show
                // nothing.
                EventRuleSetupControl.InitControl();

            }
            catch (Exception ex)
            {
                
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
               
                m_nlog.Error("Error binding ChannelRuleControl. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Binds the data for the tag manager
        /// </summary>
        private void m_bindManageTags()
        {
            try
            {
                // Same guarded binding as the other manager controls.
                TagManagerControl.BindControls();

            }
            catch (Exception ex)
            {
                
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
               
                m_nlog.Error("Error binding TagManagerControl. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Binds the data for the view manager
        /// </summary>
        private void m_bindManageViews()
        {
            try
            {
                // Binding failure is logged and the page keeps working.
                ViewManagerControl.BindControls();
            }
            catch (Exception ex)
            {
                
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
               
                m_nlog.Error("Error binding ViewManagerControl. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Binds the data for the Privilege Manager
        /// </summary>
        private void m_bindManagePrivilege()
        {
            try
            {
                // Binds the privilege manager; failure is logged under the view manager's message
                // text.
                PrivilegeManagerControl.BindControls();
            }
            catch (Exception ex)
            {
                
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
               
                m_nlog.Error("Error binding ViewManagerControl. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Gets/Sets UserID parameter
        /// </summary>
        private int m_SelectedUserID
        {
            // Returns -1 when nothing is stored, which the Update command treats as no selection,
            // since it needs a value above 0.
            get
            {
                int iUserID = -1;
                if (this.ViewState["SelectedUserID"] != null)
                {
                    iUserID = (int)this.ViewState["SelectedUserID"];
                }
                return iUserID;
            }
            set
            {
                // Kept in ViewState so the selection survives the postback of the form's Update
                // command.
                this.ViewState["SelectedUserID"] = value;
            }
        }


        /// <summary>
        /// function that does nothin but exist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewManageUsers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
        }

        /// <summary>
        /// Handles the DataRow binding in the grid
        /// </summary>
        protected void GridViewManageUsers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows, and rows without data, are skipped.
            if (e.Row.RowType == DataControlRowType.DataRow && e.Row.DataItem != null)
            {
                if (e.Row.DataItem is GateUserBag)
                {
                    GateUserBag user = (GateUserBag)e.Row.DataItem;

                    //Phone number
                    Label PhoneLabel = e.Row.FindControl("LabelPhoneNumber") as Label;
                    if (PhoneLabel != null)
                    {
                        // Finds the first cell phone device owned by the row's user in the cached
                        // list; the phone label is set only when the found device has a positive
                        // ID.
                        DeviceBag phoneNumber = CellPhoneDevicesSource.Find(delegate(DeviceBag dev)
                        {
                            return dev.OwnerID == user.Id;
                        });

                        if (phoneNumber.ID > 0)
                        {
                            PhoneLabel.Text = phoneNumber.MSISDN.ToString();
                        }
                    }
                    
                    //Email
                    if (!string.IsNullOrEmpty(user.Email))
                    {
                        DeviceBag emailAddress = EmailDevicesSource.Find(delegate(DeviceBag dev)
                        {
                            return dev.OwnerID == user.Id;
                        });

                        ErrorControl EmailError = e.Row.FindControl("EmailExistsError") as ErrorControl;
                        // The warning is added when the device found for the user has ID 0, and
                        // only if the row template has the error control.
                        if (EmailError != null && emailAddress.ID == 0)
                        {
                            // show duplicate email warning
                            EmailError.AddError(new Privitix.Validation.ValidationError(Lang.Server["VT_DUPLICATED_EMAIL_WARNING"], Privitix.Validation.Severity.Warn));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function for page indexing in gridfield
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewManageUsers_PageIndexChanged(object sender, GridViewPageEventArgs e)
        {
            //sender is gridview
            GridView gridView = (GridView)sender;
            // The grid's page index is set before rebinding, so the new page shows the right slice
            // of UserSource.
            gridView.PageIndex = e.NewPageIndex;

            m_bindGrid();
        }

        /// <summary>
        /// Function for sorting gridview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewManageUsers_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Stores the clicked column; m_SortSource reads it when UserSource is next loaded.
            this.ViewState["UserGridSort"] = e.SortExpression;

            // On the first sort the direction is seeded with DESC and then flipped at once, so the
            // first click stores ASC; later clicks alternate DESC, ASC, and so on, even when the
            // column changes.
            if (this.ViewState["UserGridSortDir"] == null)
            {
                this.ViewState["UserGridSortDir"] = "DESC";
            }

            // The flip is applied after seeding, so the stored value always changes on each click.
            this.ViewState["UserGridSortDir"] = (this.ViewState["UserGridSortDir"].ToString() == "DESC" ? "ASC" : "DESC");

            m_bindGrid();
        }

        /// <summary>
        /// Function for sorting gridview on vehicle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewManageVehicles_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Keeps a separate sort state under the vehicle keys, toggled in the same way as the
            // user grid.
            this.ViewState["VehicleGridSort"] = e.SortExpression;

            if (this.ViewState["VehicleGridSortDir"] == null)
            {
                this.ViewState["VehicleGridSortDir"] = "DESC";
            }

            this.ViewState["VehicleGridSortDir"] = (this.ViewState["VehicleGridSortDir"].ToString() == "DESC" ? "ASC" : "DESC");

            // m_bindGrid binds only the user grid.
            m_bindGrid();
        }

        /// <summary>
        /// Event for the Select command in user grid
        /// </summary>
        /// <param name="sender">GridView</param>
        /// <param name="e"></param>
        protected void GridViewManageUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Update ViewState variable
            int iUserID = int.Parse(((GridView)sender).SelectedDataKey.Value.ToString());
            // The ID goes into ViewState first, so a later Update command knows which user to
            // change.
            m_SelectedUserID = iUserID;

            // Which view is active
            if (MultiViewMainAdminView.ActiveViewIndex == 0)
            {
                // Bind data
                m_bindFormView(iUserID, FormViewUserDetails);
            }

            
        }

        /// <summary>
        /// Event for the commands possible in the FormView UserDetails e.g. delete and update
        /// </summary>
        /// <param name="sender">GridView</param>
        /// <param name="e"></param>
        protected void FormViewUserDetails_ItemCommand(object sender, FormViewCommandEventArgs e)
        {
            // One handler serves Delete, Update and ChangePassword; errors from each command end
            // in the catch blocks below, which fill form labels or validators and set m_bError.
            FormView fv = (FormView)sender;
            try
            {
                // The form's selected value names the user for Delete; Update uses
                // m_SelectedUserID from ViewState instead.
                int userid = int.Parse(fv.SelectedValue.ToString());

                switch (e.CommandName)
                {
                    case "Delete":
                        // Worked out before the delete, while the session still names the current
                        // user.
                        bool removeSelf = (userid == m_masterPage.PrivitixSession.UserID);

                        try
                        {
                            // The delete is sent as a command to the server over a trusted client
                            // connection: connect, send, then disconnect.
                            m_nlog.Info("Deleting User = {0}", userid);
                            RemoveUserCmdBuilder rucmd = new RemoveUserCmdBuilder(userid, m_masterPage.VehicleApplication.ID);
                            WelmeRelClientTrust server = new WelmeRelClientTrust();

                            server.ConnectTrusted();
                            server.CmdToServer(rucmd);
                            server.Disconnect();
                            // The selection is cleared and the details hidden, so the form doesn't
                            // point at the removed user.
                            m_SelectedUserID = -1;
                            // have to initialize removed user ID variable
                            m_hideDetailsViews();
                            m_bindGrid();

                            // If admin removes its own account then logout admin!
                            if (removeSelf)
                            {
                                // Logging out happens last, after the grid has been rebound.
                                m_masterPage.LogOut();
                            }

                        }
                        catch (Exception ex)
                        {
                            
                            m_nlog.ErrorException(ex.GetType().ToString(), ex);
                            
                            m_nlog.Error("Exception removing user = {0} from application = {1}", userid, m_masterPage.VehicleApplication);
                            // The error is logged here and then passed to the outer catch blocks,
                            // which show it in the form.
                            throw ex;
                        }
                        break;

                    case "Update":
                        // Nothing is saved when no user is selected; m_bError then keeps its prior
                        // value for ItemUpdating.
                        if (m_SelectedUserID > 0)
                        {
                            TextBox txtBoxName = fv.FindControl("TextBoxUpdateName") as TextBox;
                            TextBox txtBoxSurname = fv.FindControl("TextBoxUpdateSurname") as TextBox;
                            TextBox txtBoxEmail = fv.FindControl("TextBoxUpdateEmail") as TextBox;
                            TextBox txtBoxPhoneNumber = fv.FindControl("TextBoxUpdatePhoneNumber") as TextBox;
                            TextBox txtBoxDriverID = fv.FindControl("TextBoxUpdateDriverID") as TextBox;
                            TextBox txtBoxPassword = fv.FindControl("TextBoxUpdatePassword") as TextBox;
                            TextBox txtBoxDescription = fv.FindControl("TextBoxUpdateDescription") as TextBox;

                            // A missing text box gives null, and null fields are left unchanged on
                            // the user.
                            string name = txtBoxName != null ? txtBoxName.Text : null;
                            string surname = txtBoxSurname != null ? txtBoxSurname.Text : null;
                            string email = txtBoxEmail != null ? txtBoxEmail.Text : null;

                            // If the phone text doesn't parse, TryParse leaves mobile null, and
                            // that null is passed on to ConfigureEntities.
                            MSISDN? mobile = null;
                            MSISDN.TryParse(txtBoxPhoneNumber != null ? txtBoxPhoneNumber.Text : null, out mobile);

                            string driverid = txtBoxDriverID != null ? txtBoxDriverID.Text : null;
                            string password = txtBoxPassword != null ? txtBoxPassword.Text : null;
                            string description = txtBoxDescription != null ? txtBoxDescription.Text : null;

                            Label LabelUsernameError = fv.FindControl("LabelUsernameError") as Label;
                            Label LabelDriverIDError = fv.FindControl("LabelDriverIDError") as Label;

                            // All changes to the user go through one transaction, which is
                            // committed only after Update succeeds.
                            Privitix.DAO.Transaction tr = m_masterPage.VehicleApplication.BeginTransaction();
                            try
                            {
                                // The error labels are used without a null check, so the edit
                                // template must contain both of them.
                                LabelUsernameError.Text = "";
                                LabelDriverIDError.Text = "";

                                GateUser user = new GateUser();
                                user.LoadByID(m_SelectedUserID);

                                bool isMe = (user.ID == m_masterPage.PrivitixSession.UserID);                            

                                m_nlog.Info("Updating user = {0}", user);
                                // Name and surname change only when their boxes exist; e-mail and
                                // phone go through ConfigureEntities every time.
                                if (name != null) user.Name = name;
                                if (surname != null) user.Surname = surname;
                                user.ConfigureEntities(new GateUser.UserConfiguration(null, mobile, email, null));
                                // An empty driver ID is stored as null rather than as an empty
                                // string.
                                user.DriverID = string.IsNullOrEmpty(driverid) ? null : driverid;
                                // The password changes only when one was typed, so leaving the box
                                // empty keeps the old one.
                                if (password != null && password != string.Empty) user.Password = password;

                                if (description != null)
                                {
                                    // Descriptions longer than 254 characters are refused: the
                                    // error shows under the username label, the transaction is
                                    // rolled back and the break leaves the switch without saving
                                    // anything.
                                    if (description.Length > 254)
                                    {
                                        LabelUsernameError = (Label)fv.FindControl("LabelUsernameError");
                                        LabelUsernameError.Text = Lang.Server["VT_ADMIN_ERROR_DESCTOLONG"];
                                        LabelUsernameError.Visible = true;
                                        m_bError = true;
                                        tr.Rollback();
                                        break;
                                    }
                                    else
                                    {
                                        user.Description = description;
                                    }
                                }
                                // The user is written inside the open transaction; a failure here
                                // rolls back in the catch below and is rethrown to the outer
                                // handlers.
                                user.Update();

                                tr.Commit();

                                // Cleared only after the commit, so ItemUpdating shows the success
                                // text.
                                m_bError = false;
                            }
                            catch
                            {
                                tr.Rollback();
                                throw;
                            }
                        }
                        break;
                    case "ChangePassword":

                        // ChangePassword only toggles whether the password box is visible.
                        TextBox tbPassword = (TextBox)fv.FindControl("TextBoxUpdatePassword");
                        if (tbPassword.Visible)
                        {
                            tbPassword.Visible = false;
                        }
                        else
                        {
                            tbPassword.Visible = true;
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Privitix.Directory.SessionExpiredException)
            {
                // An expired session logs the user out instead of showing an error.
                m_masterPage.LogOut();
            }
            catch (DeviceEmailAlreadyExistsException ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Error updating email device. Details:{0}", ex.Message);

                // Duplicate e-mail or phone errors are shown through the edit form's regular
                // expression validators, marked invalid with a localized message.
                RegularExpressionValidator ReExpValEmail = FormViewUserDetails.FindControl("RegularExpressionValidatorUpdateEmail") as RegularExpressionValidator;
                if (ReExpValEmail != null)
                {
                    m_bError = true;
                    ReExpValEmail.ErrorMessage = Lang.Server["VT_ADMIN_RIGHTPANE_COMMON_ERROR_EMAILALREADYEXISTS"];
                    ReExpValEmail.IsValid = false;
                }
            }
            catch (DevicePhoneNumberAlreadyExistsException ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Error updating cell phone device. Details:{0}", ex.Message);

                RegularExpressionValidator ReExpValMobile = FormViewUserDetails.FindControl("RegularExpressionValidatorUpdatePhoneNumber") as RegularExpressionValidator;
                if (ReExpValMobile != null)
                {
                    m_bError = true;
                    ReExpValMobile.ErrorMessage = Lang.Server["VT_ADMIN_RIGHTPANE_COMMON_ERROR_PHONENUMBERALREADYEXISTS"];
                    ReExpValMobile.IsValid = false;
                }
            }
            catch (Privitix.Directory.DAO.UserAlreadyExistsException ex)
            {
                Label errorLabel = fv.FindControl("LabelUsernameError") as Label;
                if (errorLabel != null)
                {
                    //We can choose between two diffrent types of errors
                    if (string.Compare(ex.LanguageKey, Privitix.Directory.DAO.UserAlreadyExistsException.PredefinedLangKeys.EX_USERALREADYEXIST, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        errorLabel.Text = Lang.Server["VT_ADMIN_ERROR_USERALREADYEXIST"];
                    }
                    else if (string.Compare(ex.LanguageKey, Privitix.Directory.DAO.UserAlreadyExistsException.PredefinedLangKeys.EX_DRIVERIDALREADYEXIST, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // For a duplicate driver ID the driver label is used instead; if it is
                        // missing, errorLabel becomes null and the null check below skips making
                        // it visible.
                        errorLabel = fv.FindControl("LabelDriverIDError") as Label;
                        if (errorLabel != null)
                        {
                            errorLabel.Text = Lang.Server["EX_DRIVERIDALREADYEXIST"];
                        }
                    }
                    else
                    {
                        errorLabel.Text = ex.Message;
                    }

                    if (errorLabel != null)
                    {
                        errorLabel.Visible = true;
                    }
                }
                // Set even when no label was found, so ItemUpdating won't show success.
                m_bError = true;
            }
            catch (InvalidUsernameException)
            {
                Label errorLabel = fv.FindControl("LabelUsernameError") as Label;
                if (errorLabel != null)
                {
                    errorLabel.Text = Lang.Server["VT_ADMIN_ERROR_INVALIDUSERNAME"];
                    errorLabel.Visible = true;
                }
                m_bError = true;
            }
            catch (CallaVexException ex)
            {
                Label lblErrorMessage = fv.FindControl("lblErrorMessage") as Label;
                if (lblErrorMessage != null)
                {
                    m_bError = true;
                    // Library exceptions carry a language key that is looked up in the server
                    // dictionary.
                    lblErrorMessage.Text = Lang.Server[ex.LanguageKey];
                }
            }
            catch (DirectoryException ex)
            {
                Label lblErrorMessage = fv.FindControl("lblErrorMessage") as Label;
                if (lblErrorMessage != null)
                {
                    m_bError = true;
                    lblErrorMessage.Text = Lang.Server[ex.LanguageKey];
                }
            }
            catch (Exception ex)
            {
                // Any other exception shows its plain message in the form's error label, when one
                // exists.
                Label lblErrorMessage = fv.FindControl("lblErrorMessage") as Label;
                if (lblErrorMessage != null)
                {
                    m_bError = true;
                    lblErrorMessage.Text = ex.Message;
                }
            }
        }

        protected void FormViewUserDetails_ModeChanging(object sender, FormViewModeEventArgs e)
        {
            FormView fv = (FormView)sender;

            // Rebinds the form for the user in its data key whenever the mode changes, so the new
            // template gets fresh data.
            m_bindFormView(int.Parse(fv.DataKey.Value.ToString()), fv);
        }

        protected void FormViewUserDetails_ItemDeleting(object sender, FormViewDeleteEventArgs e)
        {
        }

        protected void FormViewUserDetails_ItemUpdating(object sender, FormViewUpdateEventArgs e)
        {
            FormView fv = (FormView)sender;

            // The message label must exist in the edit template; it is cleared before deciding
            // what to show.
            Label LabelUpdateUserMessage = (Label)fv.FindControl("LabelUpdateUserMessage");
            LabelUpdateUserMessage.Text = string.Empty;
            
            // feedback to user at successful update
            if (!m_bError)
            {
                //user updated, now rebind the user grid
                m_bindGrid();
                // Shown only when the Update command run just before left m_bError false.
                LabelUpdateUserMessage.Text = Lang.Server["VT_ADMIN_UPDATED_OK"];
            }
        }

        protected void FormViewUserDetails_OnItemCreated(object sender, EventArgs args)
        {
        }

        protected void FormViewAddUserStep3_DataBound(object sender, EventArgs e)
        {
            FormView fv = sender as FormView;

            // The step 3 summary is bound to a user without a phone number, so the number is
            // copied straight from the step 1 box.
            Label phoneNumber = fv.FindControl("LabelWizStep3PhoneNumber") as Label;
            if (phoneNumber != null)
            {
                phoneNumber.Text = TextBoxWizStep1PhoneNumber.Text;
            }
        }

        protected void FormViewUserDetails_DataBound(object sender, EventArgs e)
        {
            try
            {
                FormView fv = sender as FormView;
                // Localizes the update button each time the form binds.
                Button btn = fv.FindControl("ButtonUpdate") as Button;
                if (btn != null)
                {
                    btn.Text = Lang.Server["VT_ADMIN_RIGHTPANE_COMMON_BUTTONUPDATE_TEXT"];
                }

                int userId = (int)fv.DataKey.Value;

                GateUser GateUser = (GateUser)fv.DataItem;

                Device CellPhoneDevice = new Device();
                try
                {
                    // Looks up the user's device named "Cell Phone"; if it exists and has a
                    // number, that number is put into the phone box. When there is no such device
                    // the box stays as the template left it.
                    CellPhoneDevice.LoadByNameAndOwner("Cell Phone", GateUser);
                    if (!CellPhoneDevice.MSISDN.IsEmpty())
                    {
                        TextBox phoneNumber = (TextBox)fv.FindControl("TextBoxUpdatePhoneNumber");
                        phoneNumber.Text = CellPhoneDevice.MSISDN.ToString();
                    }
                }
                catch (DeviceNotFoundException) { }
            }
            catch (Exception ex)
            {
               
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                
                m_nlog.Error("Error binding FormView_DataBound. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Hides the details views
        /// </summary>
        private void m_hideDetailsViews()
        {
            // Only the details placeholder is hidden; the no-access placeholder is left as it was.
            PlaceHolderUserDetails.Visible=false;
            
        }

        // WIZARD USER
        /// <summary>
        /// Initiate the wizard and show it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonAddUser_Click(object sender, EventArgs e)
        {
            // Clears the previous run's error labels before the wizard opens again.
            LabelWizardUserAlreadyExists.Text = string.Empty;
            LabelWizardDriverIDAlreadyExists.Text = string.Empty;
            LabelWizAddUserError.Text = string.Empty;
            m_SetAddUserView();
        }

        /// <summary>
        /// Event raised by the wizard once a button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void WizardAddUser_ActiveStepChanged(object sender, EventArgs e)
        {
            // Step 0 is the account data, step 1 roles, step 2 tags, step 3 a summary; each step
            // loads its data when it becomes active.
            if (WizardAddUser.ActiveStepIndex == 0)
            {
                LabelWizAddUserError.Text = string.Empty;
            }

            if (WizardAddUser.ActiveStepIndex == 1)
            {
                LabelRoleSelectedError.Text = string.Empty;

                // The role list is rebuilt each time step 1 opens, so choices made there before
                // are dropped.
                CheckBoxListRoleTags.Items.Clear();

                RoleTagReader reader = new RoleTagReader();
                foreach (RoleTag rt in reader.GetRolesBySession(WebContext.Application.ID, WebContext.Session))
                {
                    // Hidden roles are never offered; the role named "_Operator" starts checked.
                    if (!rt.IsHidden)
                    {
                        ListItem item = new ListItem(rt.Name, rt.ID.ToString());
                        item.Selected = (rt.Name == "_Operator");

                        CheckBoxListRoleTags.Items.Add(item);
                    }
                }
            }

            if (WizardAddUser.ActiveStepIndex == 2)
            {
                // Tags are bound with user ID 0, as the user doesn't exist yet;
                // WizardAddUser_SaveUser sets the real ID before saving them.
                UserTagControl1.BindControls(0, TextBoxWizName.Text);
            }

            if (WizardAddUser.ActiveStepIndex == 3)
            {
                // Builds a user object only for showing the summary; nothing is saved here.
                GateUser user = new GateUser();
                user.Username = TextBoxWizUsername.Text;
                user.Name = TextBoxWizName.Text;
                user.Surname = TextBoxWizSurname.Text;
                user.Email = TextBoxWizEmail.Text;
                user.DriverID = TextBoxWizDriverID.Text;

                FormViewAddUserStep3.DataSource = new GateUser[] { user };
                FormViewAddUserStep3.DataBind();
            }
        }

        /// <summary>
        /// Event raised from the wizard when the next button is pressed.
        /// 
        /// Validation for each step is done inside this function.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void WizardAddUser_NextButtonClick(object sender, WizardNavigationEventArgs e)
        {
            // Setting e.Cancel keeps the wizard on the current step; all checks of a step run, so
            // several errors can show at once.
            LabelWizardUserAlreadyExists.Text = string.Empty;
            LabelWizardDriverIDAlreadyExists.Text = string.Empty;

            if (e.CurrentStepIndex == 0)
            {
                // check user settings
                if (!Privitix.Directory.User.IsValidUsername(TextBoxWizUsername.Text))
                {
                    // An invalid username skips the lookup for an existing username.
                    RegularExpressionWizUsername.IsValid = false;
                    e.Cancel = true;
                }
                else
                {
                    // Check that there's no user with the same username
                    try
                    {
                        GateUser user = new GateUser();
                        // If the username loads, it is taken; only UserNotFoundException lets the
                        // step continue.
                        user.LoadByUsername(TextBoxWizUsername.Text);

                        LabelWizardUserAlreadyExists.Text = Lang.Server["VT_ADMIN_ERROR_USERALREADYEXIST"];
                        e.Cancel = true;
                    }
                    catch (Privitix.Directory.DAO.UserNotFoundException)
                    {
                        // continue userins
                    }
                }

                // Password, e-mail format and phone format are checked even when the username
                // failed.
                if (!Privitix.Directory.User.IsValidPassword(TextBoxWizPassword.Text))
                {
                    RegularExpressionWizPassword.IsValid = false;
                    e.Cancel = true;
                }

                //email
                if (TextBoxWizEmail.Text != string.Empty)
                {
                    if (!Privitix.Directory.User.IsValidEmail(TextBoxWizEmail.Text))
                    {
                        RegularExpressionWizEmail.IsValid = false;
                        e.Cancel = true;
                    }
                }

                //phone number
                if (TextBoxWizStep1PhoneNumber.Text != string.Empty)
                {
                    MSISDN? mobile = null;
                    if (!MSISDN.TryParse(TextBoxWizStep1PhoneNumber.Text, out mobile))
                    {
                        RegularExpressionWizPhoneNumber.IsValid = false;
                        e.Cancel = true;
                    }
                }

                //Save the password to be able to create the account when done
                System.Web.HttpContext.Current.Session["password"] = TextBoxWizPassword.Text;

                //check discovery conditions
                if (TextBoxWizEmail.Text != "")
                {
                    //do we already have an email device that belongs to a non-external account
                    //then refuse the user to be added whith this email -> thought about automatic transfer but will make
                    //an überhack now:
                    bool ehm = true;
                    // ehm starts true and is cleared only when no device has this e-mail or when
                    // the device belongs to the external user account; any other error leaves it
                    // true and refuses the address.
                    Device findDev = new Device();
                    try
                    {
                        findDev.LoadByEmail(TextBoxWizEmail.Text);
                        Privitix.Directory.User check = new Privitix.Directory.User();
                        check.LoadByUsername(Privitix.Directory.User.EXTERNALUSER_USERNAME);
                        // A device owned by the external user account doesn't block the new user;
                        // the log line states that ownership will move to the new account.
                        if (findDev.DeviceOwnerID == check.ID) //external device, don't care
                        {
                            m_nlog.Info("Creating user with email of device owned by {0}. Ownership will be transferred.", Privitix.Directory.User.EXTERNALUSER_USERNAME);
                            ehm = false;
                        }
                    }
                    catch (DeviceNotFoundException) //it's ok no user and no device owns this email yet
                    {
                        ehm = false;
                    }
                    catch (Exception ex)
                    {
                        
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        
                        m_nlog.Error("Error on loading device by email");
                    }

                    if (ehm)
                    {
                        RegularExpressionWizEmail.IsValid = false;
                        RegularExpressionWizEmail.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_COMMON_ERROR_EMAILALREADYEXISTS"];
                        e.Cancel = true;
                    }
                }

                if (TextBoxWizStep1PhoneNumber.Text != "")
                {
                    //do we already have a cell phone device with this number
                    //then refuse the user to be added whith this phone, since this is not allowed at the moment
                    bool ehm = true;
                    // Any existing device with this phone number refuses the number; only
                    // DeviceNotFoundException clears ehm, so other errors refuse it too.
                    Device findDev = new Device();
                    try
                    {
                        // Parse runs even if the format check above failed; an exception from it
                        // is logged and the number is refused.
                        findDev.LoadByMSISDN(MSISDN.Parse(TextBoxWizStep1PhoneNumber.Text));
                    }
                    catch (DeviceNotFoundException) //it's ok no user and no device owns this phone yet
                    {
                        ehm = false;
                    }
                    catch (Exception ex)
                    {
                        
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        
                        m_nlog.Error("Error on loading device by MSISDN");
                    }

                    if (ehm)
                    {
                        RegularExpressionWizPhoneNumber.IsValid = false;
                        RegularExpressionWizPhoneNumber.ErrorMessage = Lang.Server["VT_ADMIN_WIZARD_COMMON_ERROR_PHONENUMBERALREADYEXISTS"];
                        e.Cancel = true;
                    }
                }

                // Check that there's no user with the same DriverID
                try
                {
                    // The driver ID lookup runs whatever was typed, empty text included; a user
                    // found for it cancels the step.
                    GateUser user = new GateUser();
                    user.LoadByDriverID(TextBoxWizDriverID.Text);

                    LabelWizardDriverIDAlreadyExists.Text = Lang.Server["EX_DRIVERIDALREADYEXIST"];
                    e.Cancel = true;
                }
                catch (Privitix.Directory.DAO.UserNotFoundException)
                {
                    // continue userins
                }

            }
            else if (e.CurrentStepIndex == 1)
            {
                //make sure something of the roles is checked
                int missingFlag = 0;
                // Counts the unchecked roles; if every item is unchecked the step is cancelled.
                // With no role items at all, both counts are 0, so the step is cancelled as well.
                foreach (ListItem item in CheckBoxListRoleTags.Items)
                {
                    if (!item.Selected) missingFlag++;
                }
                if (missingFlag == CheckBoxListRoleTags.Items.Count)
                {
                    e.Cancel = true;
                    LabelRoleSelectedError.Text = Lang.Server["VT_ADMIN_WIZARD_COMMON_ERROR_NO_ROLE_SELECTED"];
                }
            }
        }

        /// <summary>
        /// Event raised by the wizard when the finish button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void WizardAddUser_FinishButtonAddDevClick(object sender, EventArgs e)
        {
            // Both finish buttons save the user and then select it in the grid; this one also
            // passes the devices tab.
            GateUser newUser = WizardAddUser_SaveUser();
            m_SetSelectUserView(newUser.ID, "tabDevices");
        }

        protected void WizardAddUser_FinishButtonClick(object sender, WizardNavigationEventArgs e)
        {
            // If saving failed, the returned user may lack a positive ID; m_SetSelectUserView then
            // only stores the tab state.
            GateUser newUser = WizardAddUser_SaveUser();
            m_SetSelectUserView(newUser.ID, null);
        }

        protected GateUser WizardAddUser_SaveUser()
        {
            GateUser newUser = new GateUser();
            // Everything the wizard writes happens in one transaction, committed only after the
            // license checks pass.
            Privitix.DAO.Transaction transaction = Privitix.DAO.Transaction.BeginTransaction();
            try
            {
                newUser.Username = TextBoxWizUsername.Text;
                newUser.Name = TextBoxWizName.Text;
                newUser.Surname = TextBoxWizSurname.Text;
                newUser.Email = TextBoxWizEmail.Text;
                newUser.Description = TextBoxWizDescription.Text;
                // Reads the password stored by the step 0 check; it is null after m_closeWizards,
                // which makes ToString throw.
                newUser.Password = System.Web.HttpContext.Current.Session["password"].ToString();
                newUser.IsActivated = true;
                newUser.DriverID = TextBoxWizDriverID.Text; // DriverID

                // The user is saved first so that it has an ID, which the entity, tag and role
                // steps below need.
                newUser.Update();

                MSISDN? phoneNumber = null;
                if (!String.IsNullOrEmpty(TextBoxWizStep1PhoneNumber.Text))
                {
                    phoneNumber = MSISDN.Parse(TextBoxWizStep1PhoneNumber.Text);
                }

                // An empty e-mail is passed as null; the phone is null unless text was typed.
                newUser.ConfigureEntities(new GateUser.UserConfiguration(null, phoneNumber, String.IsNullOrEmpty(TextBoxWizEmail.Text) ? null : TextBoxWizEmail.Text, null));

                // The tag control was bound with user 0 in step 2, so the new ID is set before
                // saving the tags.
                UserTagControl1.SelectedUser = newUser.ID;
                UserTagControl1.Save();

                List<int> userTagIdList = new List<int>();
                // Collects the checked role IDs; non-positive values are dropped.
                foreach (ListItem li in CheckBoxListRoleTags.Items)
                {
                    if (li.Selected)
                    {
                        int tagToAdd = Convert.ToInt32(li.Value);
                        if (tagToAdd > 0) userTagIdList.Add(tagToAdd);
                    }
                }
                // Adds the user to the vehicle application with the chosen roles, then checks the
                // user limit and the license before committing.
                m_masterPage.VehicleApplication.AddUser(newUser, userTagIdList);

                m_masterPage.VehicleApplication.CheckMaxUsers();
                Privitix.License.LicenseManager licman = new Privitix.License.LicenseManager();
                licman.CheckValid();  //any thought of that this check would fail here unless some error somewhere we are ok.

                transaction.Commit();

                // Read the lists again (the users, and the e-mail devices that a row's warning reads): Mono's MultiView raises
                // ActiveViewChanged (m_bindGrid) at Init on a postback too
                m_UserSource = null;
                m_EmailDeviceSource = null;
                // The grid is rebound with the fresh lists and the wizard is closed only after a
                // successful commit; on failure the wizard stays open with its error label set.
                m_bindGrid();
                m_closeWizards();
            }
            catch (Privitix.Directory.DAO.UserAlreadyExistsException ex)
            {
                // Each failure rolls back and shows a localized message in the wizard; the user
                // object is still returned to the caller.
                transaction.Rollback();
                //We can choose between two diffrent types of errors
                if (string.Compare(ex.LanguageKey, Privitix.Directory.DAO.UserAlreadyExistsException.PredefinedLangKeys.EX_USERALREADYEXIST, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    LabelWizAddUserError.Text = Lang.Server["VT_ADMIN_ERROR_USERALREADYEXIST"];
                }
                else if (string.Compare(ex.LanguageKey, Privitix.Directory.DAO.UserAlreadyExistsException.PredefinedLangKeys.EX_DRIVERIDALREADYEXIST, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    LabelWizAddUserError.Text = Lang.Server["EX_DRIVERIDALREADYEXIST"];
                }
                else
                {
                    LabelWizAddUserError.Text = ex.Message;
                }

                m_nlog.Error("Error adding User = {0}", newUser);
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }
            catch (Privitix.License.LicenseException ex)
            {
                transaction.Rollback();
                // License failures show a localized prefix followed by the exception's details.
                LabelWizAddUserError.Text = Lang.Server["EX_LICENSE_ERROR"] + "\nDetails: " + ex.Message;
                m_nlog.Error("Error adding User = {0}", newUser);
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }
            catch (Privitix.Directory.SessionExpiredException ex)
            {
                transaction.Rollback();
                
                m_nlog.Error("Error adding User = {0}", newUser);
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                
                // After rollback, an expired session logs the user out.
                m_masterPage.LogOut();
            }
            catch (CallaVexException ex)
            {
                transaction.Rollback();
                LabelWizAddUserError.Text = Lang.Server[ex.LanguageKey] + "\nDetails: " + ex.Message;
                m_nlog.Error("Error adding User = {0}", newUser);
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }
            catch (DirectoryException ex)
            {
                transaction.Rollback();
                LabelWizAddUserError.Text = Lang.Server[ex.LanguageKey] + "\nDetails: " + ex.Message;
                m_nlog.Error("Error adding User = {0}", newUser);
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                // For other errors the exception message is used as a key into the server
                // dictionary.
                LabelWizAddUserError.Text = Lang.Server[ex.Message];

                
                m_nlog.Error("Error adding User = {0}", newUser);
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }

            // Returned even after a failure, so callers get the object whether or not it was
            // saved.
            return newUser;
        }

        /// <summary>
        /// Closes the wizards at event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LinkButtonCloseWizard_Click(object sender, EventArgs e)
        {
            m_closeWizards();
        }

        /// <summary>
        /// Close the wizards
        /// </summary>
        private void m_closeWizards()
        {
            // Resets the wizard to its first step so the next run starts with step 0.
            WizardAddUser.ActiveStepIndex = 0;

            //delete the password
            System.Web.HttpContext.Current.Session["password"] = null;

            LabelWizAddUserError.Text = "";
            // Hides the wizard area and empties its fields; the active MultiView view is left as
            // it is.
            PlaceHolderWizards.Visible = false;
            m_resetWizardFields();
        }

        /// <summary>
        /// Rests the wizard form fields
        /// </summary>
        private void m_resetWizardFields()
        {
            // Clears every text box the wizard reads, password included.
            TextBoxWizEmail.Text = string.Empty;
            TextBoxWizName.Text = string.Empty;            
            TextBoxWizPassword.Text = string.Empty;            
            TextBoxWizSurname.Text = string.Empty;
            TextBoxWizUsername.Text = string.Empty;
            TextBoxWizStep1PhoneNumber.Text = string.Empty;
            TextBoxWizDriverID.Text = string.Empty;
            TextBoxWizDescription.Text = string.Empty;
        }

        /// <summary>
        /// Event raised by the multiview changing it's active view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void MultiViewMainAdminView_ActiveViewChanged(object sender, EventArgs e)
        {
            // View changes rebind the grid; m_bindGrid does so only when the user view is the
            // active one.
            m_bindGrid();
        }

        /// <summary>
        /// Sets the add new user view active plus the wizards, clears Menus
        /// </summary>
        private void m_SetAddUserView()
        {
            // Closing first resets the step, the stored password and the fields, so each opening
            // starts clean.
            m_closeWizards();

            // The wizard lives in the user view, so that view is made active first when another is
            // showing.
            if (MultiViewMainAdminView.ActiveViewIndex != 0)
            {
                m_SetEditUserView();
            }
            // Binds the wizard before showing it.
            WizardAddUser.DataBind();
            PlaceHolderWizards.Visible = true;
        }

        /// <summary>
        /// Sets the edit user view active, clears the menus
        /// </summary>
        private void m_SetEditUserView()
        {
            // Index 0 is the user view; setting the index raises ActiveViewChanged when the view
            // changes, which binds the grid.
            MultiViewMainAdminView.ActiveViewIndex = 0;
            m_resetMenu();
            divAdminMenuUsers.Attributes["class"] = "AdminMenuSelected";

            // The edit form's validators get their normal messages back, replacing any
            // duplicate-e-mail or duplicate-phone text set by a failed update.
            RegularExpressionValidator ReExpValEmail = FormViewUserDetails.FindControl("RegularExpressionValidatorUpdateEmail") as RegularExpressionValidator;
            if (ReExpValEmail != null)
            {
                ReExpValEmail.ErrorMessage = Lang.Server["VT_ADMIN_INVALID_EMAIL"]; // "Invalid email address."
            }

            RegularExpressionValidator ReExpValMobile = FormViewUserDetails.FindControl("RegularExpressionValidatorUpdatePhoneNumber") as RegularExpressionValidator;
            if (ReExpValMobile != null)
            {
                ReExpValMobile.ErrorMessage = Lang.Server["VT_ADMIN_ERROR_INVALID_MSISDN"]; // "Invalid phone number format: +999999999999 ";
            }
          
        }

        /// <summary>
        /// Sets the deviceMapper view active, clears the menus
        /// </summary>
        private void m_SetEditDeviceMapperView()
        {
            // Index 1 is the device mapper view; it binds nothing here.
            MultiViewMainAdminView.ActiveViewIndex = 1;
            m_resetMenu();
            divAdminMenuDevFieldDictionary.Attributes["class"] = "AdminMenuSelected";
        }

        /// <summary>
        /// Sets the ChannelRule view active, clears the menus
        /// </summary>
        private void m_SetEditChannelDictionaryView()
        {
            // Index 2 is the event rule view, bound at once.
            MultiViewMainAdminView.ActiveViewIndex = 2;
            m_resetMenu();
            divAdminMenuChannelDictionary.Attributes["class"] = "AdminMenuSelected";
            m_bindApplicationRuleGui();
        }

        /// <summary>
        /// Sets the Manage Tags view active, clears the menus
        /// </summary>
        private void m_SetEditTagsView()
        {
            // Index 3 holds the tag manager.
            MultiViewMainAdminView.ActiveViewIndex = 3;
            m_resetMenu();
            divAdminMenuManageTags.Attributes["class"] = "AdminMenuSelected";

            m_bindManageTags();
        }

        /// <summary>
        /// Sets the Manage Views view active, clears the menus
        /// </summary>
        private void m_SetEditViewsView()
        {
            // Index 4 holds the view manager.
            MultiViewMainAdminView.ActiveViewIndex = 4;
            m_resetMenu();
            divAdminMenuManageViews.Attributes["class"] = "AdminMenuSelected";
            m_bindManageViews();
        }

        /// <summary>
        /// Sets the Manage Privileges view active, clears the menus
        /// </summary>
        private void m_SetEditPrivilegesView()
        {
            // Index 5 holds the privilege manager.
            MultiViewMainAdminView.ActiveViewIndex = 5;
            m_resetMenu();
            divAdminMenuManagePrivileges.Attributes["class"] = "AdminMenuSelected";
            m_bindManagePrivilege();
        }

        /// <summary>
        /// Sets the manage user view active and find the user to show the details view for
        /// </summary>
        /// <param name="iUserID"></param>
        private void m_SetSelectUserView(int iUserID, string strTab)
        {
            // A null tab is stored as empty text in the hidden field.
            hiddenTabState.Value = strTab == null ? string.Empty : strTab;

            //select user
            GridView gridview = null;
            // Finds the user's position in the full sorted list, not within one page; -1 when the
            // user is absent.
            int searchUserIndex = UserSource.FindIndex(delegate(GateUserBag gub) { return gub.Id == iUserID; });

            // Only positive IDs switch to the user view and look up the grid.
            if (iUserID > 0)
            {
                //select user gridview before doing the formview, important
                m_SetEditUserView();
                gridview = MultiViewMainAdminView.FindControl("GridViewManageUsers") as GridView;
            }

            if (gridview != null)
            {
                if (searchUserIndex > -1)
                {
                    // Turns the list position into a page and a row. With position 23 and page
                    // size 10: page 2, row 3.
                    gridview.PageIndex = (int)Math.Floor(((double)searchUserIndex / (double)gridview.PageSize));
                    gridview.SelectedIndex = searchUserIndex % gridview.PageSize;

                    // The grid is bound after setting the page and row, so SelectedDataKey points
                    // at the chosen user when the handler below runs.
                    m_bindGrid();
                    //Fire event
                    GridViewManageUsers_SelectedIndexChanged(gridview, new EventArgs());
                }
            }
        }
    }
}
