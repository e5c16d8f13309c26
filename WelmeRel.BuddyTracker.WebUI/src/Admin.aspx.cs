/*
 * Admin page for searching, editing and removing the users of the current BuddyTracker
 * application. Page_Load turns away anyone who is not an admin, and the grid events then read and
 * write one DataView of search results, which DvUsers keeps in a timed cache keyed by the session
 * ID. Search drops that entry so the next read reruns the query with the search boxes. Updates and
 * deletes write to the store first, then patch the cached view in place and store it back. Each
 * handler ends by rebinding the grid through m_bindUserList, and failures become language strings
 * shown in LabelErrorMessage.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix;
using Privitix.Cache;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Web.UI;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.BuddyTracker;

namespace WelmeRel.BuddyTracker.WebUI
{
    public partial class Admin : PageBase
    {


        /// <summary>
        /// Fetched by name from CacheFactory; every entry this page stores in it is keyed
        /// "DV_USERS_" plus the session ID, so each session keeps its own search result.
        /// </summary>
        private TimeoutCache m_userCache = CacheFactory<TimeoutCache>.GetCacheInstance("BT_ADMIN_USER_CACHE");
        private DataView m_dvDataSourceGateUsers = null;

        /// <summary>
        /// Runs the admin check on every request, postbacks included. With no BuddyTracker
        /// application on the master the session is logged out; otherwise a user who is not an
        /// admin of it is sent to the home URL, and Response.Redirect with one argument ends the
        /// request there.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.MasterPage.CurrentPage = CurrentWelmeRelSubPage.Admin;
            
            if (MasterPage.BuddyTrackerApp != null)
            {
                if (!MasterPage.BuddyTrackerApp.IsInAdmin(this.MasterPage.PrivitixSession.User))
                {
                    Response.Redirect(MasterPage.HomeURL);
                }

            }
            else
            {
                MasterPage.LogOut();
            }

            m_SetTexts();
 
            m_bindMultiView();

        }

        /// <summary>
        /// Dropping the cached view makes the DvUsers getter rerun the search with what is now in
        /// the four search boxes.
        /// </summary>
        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            //Reset user cache
            m_userCache.Remove("DV_USERS_" + this.MasterPage.PrivitixSession.ID.ToString());
            m_bindUserList();
        }

        // GridViewUsers
        protected void GridViewUsers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Leaving edit and selection set would carry the edit row or the delete confirmation
            // over to whatever user sits at that index on the new page.
            GridViewUsers.PageIndex = e.NewPageIndex;
            GridViewUsers.EditIndex = -1;
            GridViewUsers.SelectedIndex = -1;
            m_bindUserList();
            
        }

        /// <summary>
        /// Shows the two-step delete: the selected row swaps its prepare link for the confirm
        /// placeholder.
        /// </summary>
        protected void GridViewUsers_SelectedIndexChanging(object sender, GridViewSelectEventArgs e)
        {

            // Rebinding comes first because DataBind rebuilds the rows, and visibility set before
            // it would be lost.
            m_bindUserList();

            GridView sGrid = sender as GridView;

            PlaceHolder LinkButtonConfirmDelete = sGrid.Rows[e.NewSelectedIndex].FindControl("PolaceHolderConfirmDelete") as PlaceHolder;

            LinkButton LinkButtonPrepairDelete = sGrid.Rows[e.NewSelectedIndex].FindControl("LinkButtonPrepairDelete") as LinkButton;

            LinkButtonConfirmDelete.Visible = true;
            LinkButtonPrepairDelete.Visible = false;
        }

        protected void GridViewUsers_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            string sErrorMessage = string.Empty;
            GridView sGrid = sender as GridView;
            try
            {

                if (sGrid != null)
                {
                    // The business object types are registered before any GateUser is loaded here.
                    m_RegisterBOTypes();
                    // The grid's data key holds the user's numeric ID; a key that is not a number
                    // throws FormatException, which the general handler below shows.
                    int userID = int.Parse(sGrid.DataKeys[e.RowIndex].Value.ToString());

                    GateUser editedUser = new GateUser();
                    editedUser.LoadByID(userID);

                    // Controls are read from the row in edit mode, which RowEditing set to the row
                    // being saved.
                    TextBox txtUsername = sGrid.Rows[sGrid.EditIndex].FindControl("TextBoxEditUsername") as TextBox;
                    TextBox txtName = sGrid.Rows[sGrid.EditIndex].FindControl("TextBoxEditName") as TextBox;
                    TextBox txtSurname = sGrid.Rows[sGrid.EditIndex].FindControl("TextBoxEditSurname") as TextBox;
                    TextBox txtEmail = sGrid.Rows[sGrid.EditIndex].FindControl("TextBoxEditEmail") as TextBox;
                    TextBox txtPassword = sGrid.Rows[sGrid.EditIndex].FindControl("TextBoxEditPassword") as TextBox;
                    CheckBox chkActivated = sGrid.Rows[sGrid.EditIndex].FindControl("CheckBoxEditActive") as CheckBox;

                    string sUsername = txtUsername.Text;
                    string sName = txtName.Text;
                    string sSurname = txtSurname.Text;
                    string sEmail = txtEmail.Text;
                    string sPassword = txtPassword.Text;
                    bool bActivated = chkActivated.Checked;

                    editedUser.Username = sUsername;
                    editedUser.Name = sName;
                    editedUser.Surname = sSurname;
                    editedUser.Email = sEmail;
                    editedUser.IsActivated = bActivated;
                    // An empty password box leaves the stored password unchanged, so other fields
                    // can be edited without retyping it.
                    if (!string.IsNullOrEmpty(sPassword))
                    {
                        editedUser.Password = sPassword;
                    }
                    editedUser.Update();


                    DataView TempDv = DvUsers;
                    // Index of the row in the whole view: with page index 2, page size 10 and row
                    // 3 on the page, it is 2*10+3 = 23. This holds only while the cached view
                    // keeps the order the grid was bound with.
                    int intRowIndex = (sGrid.PageIndex * sGrid.PageSize) + e.RowIndex;

                    TempDv[intRowIndex]["username"] = sUsername;
                    TempDv[intRowIndex]["name"] = sName;
                    TempDv[intRowIndex]["surname"] = sSurname;
                    TempDv[intRowIndex]["email"] = sEmail;
                    // The view holds the active flag as the string "1" or "0".
                    TempDv[intRowIndex]["active"] = bActivated ? "1" : "0";


                    //Reset user cache
                    m_userCache.Remove("DV_USERS_" + this.MasterPage.PrivitixSession.ID.ToString());
                    // Storing the patched view back through the DvUsers setter restarts its
                    // ten-minute expiry, so the grid shows the edit without running the search
                    // again.
                    DvUsers = TempDv;


                    sGrid.EditIndex = -1;
                    m_bindUserList();


                }
            }
            catch (UserAlreadyExistsException)
            {
                // No failure is rethrown, and the grid stays in edit mode because EditIndex is
                // reset only on success.
                sErrorMessage = MasterPage.Lang.Server["BT_ADMIN_ERROR_USERALREADYEXIST"];
            }
            catch (InvalidUsernameException)
            {
                sErrorMessage = MasterPage.Lang.Server["BT_ADMIN_ERROR_INVALIDUSERNAME"];
            }
            catch (CallaVexException welmerelEx)
            {
                // Application and directory exceptions carry their own language key, with the raw
                // message added after it.
                sErrorMessage = MasterPage.Lang.Server[welmerelEx.LanguageKey] + "\nDetails: " + welmerelEx.Message;
            }
            catch (DirectoryException PrivitixEx)
            {
                sErrorMessage = MasterPage.Lang.Server[PrivitixEx.LanguageKey] + "\nDetails: " + PrivitixEx.Message;
            }
            catch (Exception generalEx)
            {
                // Other exceptions use their message as the language key.
                sErrorMessage = MasterPage.Lang.Server[generalEx.Message];
            }

            // Set after any rebind, because m_bindUserList clears the label; on success this
            // writes the empty string.
            LabelErrorMessage.Text = sErrorMessage;

        }

        protected void GridViewUsers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            string sErrorMessage = string.Empty;
            try
            {
                GridView sGrid = sender as GridView;

                

                if (sGrid != null)
                {
                    m_RegisterBOTypes();

                    int userID = int.Parse(sGrid.DataKeys[e.RowIndex].Value.ToString());

                    GateUser deletedUser = new GateUser();
                    deletedUser.LoadByID(userID);

                    // Removal is scoped to this application and passes the signed-in admin's user
                    // along with the one being removed.
                    MasterPage.BuddyTrackerApp.RemoveUserFromApplication(deletedUser, MasterPage.PrivitixSession.User);
                    DataView TempDv = DvUsers;
                    int intRowIndex = (sGrid.PageIndex * sGrid.PageSize) + e.RowIndex;

                    // Delete on a DataRowView marks the row deleted, which drops it from the
                    // view's default current rows, so the hit count falls by one on rebind.
                    TempDv[intRowIndex].Delete();
                    
                    //Reset user cache
                    m_userCache.Remove("DV_USERS_" + this.MasterPage.PrivitixSession.ID.ToString());
                    DvUsers = TempDv;
                    // Clears the selection so the confirm placeholder does not appear on the row
                    // that moves into this position.
                    sGrid.SelectedIndex = -1;
                }

                // Runs even when sender is not a GridView, then refreshing the list from the
                // cache.
                m_bindUserList();
            }
            catch (CallaVexException welmerelEx)
            {
                sErrorMessage = MasterPage.Lang.Server[welmerelEx.LanguageKey] + "\nDetails: " + welmerelEx.Message;
            }
            catch (DirectoryException PrivitixEx)
            {
                sErrorMessage = MasterPage.Lang.Server[PrivitixEx.LanguageKey] + "\nDetails: " + PrivitixEx.Message;
            }
            catch (Exception generalEx)
            {
                sErrorMessage = MasterPage.Lang.Server[generalEx.Message];
            }

            LabelErrorMessage.Text = sErrorMessage;
        }

        protected void GridViewUsers_CancelEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Resetting both indexes leaves no row in edit or delete-confirm state.
            GridViewUsers.EditIndex = -1;
            GridViewUsers.SelectedIndex = -1;
            m_bindUserList();
        }

        protected void GridViewUsers_RowEditing(object sender, GridViewEditEventArgs e)
        {
            GridViewUsers.EditIndex = e.NewEditIndex;
            m_bindUserList();
        }

        private void m_SetTexts()
        {
            ButtonSearch.Text = MasterPage.Lang.Server["BT_ADMIN_SEARCH_BUTTON_SEARCH"];
        }

        private void m_bindMultiView()
        {
            int intActiveView = MultiViewAdminMain.ActiveViewIndex;

            switch (intActiveView)
            {
                case 0:
                    break;
                default:
                    break;
            }

        }


        protected DataView DataSourceGateUsers
        {
            get { return m_dvDataSourceGateUsers; }

        }

        /// <summary>
        /// Session-scoped search result, cached for ten minutes after each write.
        /// </summary>
        private DataView DvUsers
        {
            get
            {

                int iAppID = MasterPage.BuddyTrackerApp.ID;

                DataView dv = m_userCache.GetItem("DV_USERS_" + this.MasterPage.PrivitixSession.ID.ToString()) as DataView;
                if (dv == null)
                {

                    // Every field defaults to the "%" pattern; a box left empty or holding only
                    // "*" keeps that default.
                    string sUsernameSearch = "%";
                    string sEmailSearch = "%";
                    string sNameSearch = "%";
                    string sSurnameSearch = "%";

                    if(TextBoxSearchUsername.Text != "*" && TextBoxSearchUsername.Text != string.Empty)
                    {
                        // Each '*' becomes '%': a username box of "jo*" searches for "jo%".
                        sUsernameSearch = TextBoxSearchUsername.Text.Replace('*', '%');
                    }

                    if(TextBoxSearchEmail.Text != "*" && TextBoxSearchEmail.Text != string.Empty)
                    {
                        sEmailSearch = TextBoxSearchEmail.Text.Replace('*', '%');
                    }

                    if(TextBoxSearchName.Text != "*" && TextBoxSearchName.Text != string.Empty)
                    {
                        sNameSearch = TextBoxSearchName.Text.Replace('*', '%');
                    }

                    if(TextBoxSearchSurname.Text != "*" && TextBoxSearchSurname.Text != string.Empty)
                    {
                        sSurnameSearch = TextBoxSearchSurname.Text.Replace('*', '%');
                    }

                    GateUserSearch gus = new GateUserSearch();
                    // The search is limited to users of the current BuddyTracker application.
                    gus.SearchGateUsers(sUsernameSearch, sEmailSearch, sNameSearch, sSurnameSearch, MasterPage.BuddyTrackerApp.ID);
                    
                    dv = new DataView(gus.ToDataSet().Tables[0]);

                    // Cached for ten minutes from now; after that the next read runs the search
                    // again.
                    m_userCache.Insert("DV_USERS_" + this.MasterPage.PrivitixSession.ID.ToString(), dv, DateTime.Now.AddMinutes(10));
                }

                return dv;
            }
            set
            {

                int iAppID = MasterPage.BuddyTrackerApp.ID;

                // The setter writes the value under the session key with a fresh ten-minute
                // expiry.
                m_userCache.Insert("DV_USERS_" + this.MasterPage.PrivitixSession.ID.ToString(), value, DateTime.Now.AddMinutes(10));

            }
        }



        private void m_bindUserList()
        {
            // Clearing here removes any message from an earlier request; handlers that fail set it
            // again afterwards.
            LabelErrorMessage.Text = string.Empty;
            // On a cache miss the first read of DvUsers runs the search and caches it, so the next
            // read gets the same view from the cache.
            LabelHits.Text = this.DvUsers.Count.ToString();

            GridViewUsers.DataSource = DvUsers;
            GridViewUsers.DataBind();

        }


        public WelmeRelComMaster MasterPage
        {
            get
            {
                // The page's master is cast to WelmeRelComMaster; using this page under any other
                // master makes this throw.
                return (WelmeRelComMaster)this.Master;
            }
        }

        /// <summary>
        /// Called at the start of the update and delete handlers, before any GateUser is loaded.
        /// </summary>
        private void m_RegisterBOTypes()
        {
            //Register all BO types of this application
            BOBase.RegisterBOType(typeof(Privitix.Directory.User));
            BOBase.RegisterBOType(typeof(WelmeRel.Online.GateUser));
            BOBase.RegisterBOType(typeof(WelmeRel.Online.BuddyGroup));
            BOBase.RegisterBOType(typeof(Privitix.Directory.Group));
            BOBase.RegisterBOType(typeof(WelmeRel.Online.Directory.GateGroup));
            BOBase.RegisterBOType(typeof(Privitix.Directory.AdministratorGroup));
            BOBase.RegisterBOType(typeof(VehicleGroup));
        }
    }
}
