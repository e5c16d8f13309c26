/*
 * Manages the administrator list of an application inside a user control. InitControl loads the
 * current members into GateUserRepr entries kept in view state, the grid shows the entries not
 * flagged as removed, and the add panel either takes fields for a new account or searches for an
 * existing user. Adding goes through Validate, which checks the form and, on success, collects the
 * fields into a new entry; removing only flags an entry. The hosting page later calls
 * CollectNewUsers and CollectRemovedUsers to turn the entries into GateUser objects to add or
 * drop.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Validation;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using NLog;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationAdministratorControl : Privitix.Web.UI.UserControlBase, IValidatable
    {
        /// <summary>
        /// One row of the administrator list, marked Serializable so an ArrayList of these can live
        /// in view state across postbacks. IsInApp is true for users passed to InitControl and
        /// false for users added here; together with Removed it decides whether CollectNewUsers or
        /// CollectRemovedUsers picks the entry up.
        /// </summary>
        [Serializable]
        private class GateUserRepr
        {
            private int m_iID;
            private string m_strName;
            private string m_strUsername;
            private bool m_Removed;

            public int ID
            {
                get
                {
                    return m_iID;
                }

                set
                {
                    m_iID = value;
                }
            }

            public string Name
            {
                get
                {
                    return m_strName;
                }

                set
                {
                    m_strName = value;
                }
            }

            public string Username
            {
                get
                {
                    return m_strUsername;
                }

                set
                {
                    m_strUsername = value;
                }
            }

            public bool Removed
            {
                get
                {
                    return m_Removed;
                }

                set
                {
                    m_Removed = value;
                }
            }

            public string Surname;
            public string Email;
            /// <summary>
            /// This field is left out when the list is serialized into view state, so after a
            /// postback it is null. For that reason CollectNewUsers reads the password from
            /// PendingPasswords first.
            /// </summary>
            [NonSerialized]
            public string Password;
            public bool IsInApp;
        }

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        #region Properties

        /// <summary>
        /// Shows or hides the choice between a new and an existing user. With nothing stored in
        /// view state it reads as true.
        /// </summary>
        public bool EnableSelectExisting
        {
            set { ViewState["EnableSelectExisting"] = value; }
            get
            {
                if (ViewState["EnableSelectExisting"] == null) 
                    return true;
                return Convert.ToBoolean(ViewState["EnableSelectExisting"]);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the list from users. A null argument shows the add form instead of the list.
        /// Any list, even an empty one, fills the grid with entries marked IsInApp; an empty list
        /// therefore shows the grid together with the empty-list warning.
        /// </summary>
        public void InitControl(List<GateUserBag> users)
        {
            PlaceHolderNewExisting.Visible = EnableSelectExisting;

            PlaceHolderAddAdminButtons.Visible = false;

           
            // Clearing first makes a second call replace the entries instead of merging with
            // earlier ones, and it also drops any pending removals.
            GateUserReprs.Clear();

            if (users == null)
            {
                PlaceHolderAddAdmin.Visible = true;
                PlaceHolderListAdministrators.Visible = false;
            }
            else
            {
                foreach (GateUserBag gateUser in users)
                {
                    GateUserRepr gur = new GateUserRepr();
                    gur.ID = gateUser.Id;
                    gur.IsInApp = true;
                    gur.Username = gateUser.Username;
                    gur.Name = gateUser.Name;

                    AddGateUserRepr(gur);
                }

                BindGridViewUsers();
                PlaceHolderAddAdmin.Visible = false;
                PlaceHolderListAdministrators.Visible = true;
            }

            ResetControls();
        }

        /// <summary>
        /// Empties the error labels, input boxes and match list, then selects the new-user option,
        /// so the multiview goes back to the new-account view at index 0.
        /// </summary>
        public void ResetControls()
        {
            LabelAdminCreateEmailError.Text = string.Empty;
            LabelAdminCreateUsernameError.Text = string.Empty;
            LabelLicenceError.Text = string.Empty;

            LabelInvalidAdminSelectedError.Text = string.Empty;

            TextBoxAdminCreateName.Text = string.Empty;
            TextBoxAdminCreateUsername.Text = string.Empty;
            TextBoxAdminCreateSurname.Text = string.Empty;
            TextBoxAdminCreateEmail.Text = string.Empty;

            DropDownListAdminMatches.Items.Clear();

            RadioButtonAdminNew.Checked = true;
            RadioButtonAdminNew.AutoPostBack  = true;

            RadioButtonAdminExisting.Checked = false;
            RadioButtonAdminExisting.AutoPostBack = true;

            SetCreateAdminView();
        }

        /// <summary>
        /// The row's command argument carries the username. The first matching entry is only
        /// flagged Removed, not deleted, so CollectRemovedUsers can still report it and a later add
        /// of the same username can bring it back.
        /// </summary>
        protected void GridViewUsers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // forward of the remove button
            string userName = e.CommandArgument as string;

            // mark it as removed
            foreach ( GateUserRepr gur in GateUserReprs)
            {
                if (gur.Username == userName)
                {
                    gur.Removed = true;
                    break;
                }
            }
            BindGridViewUsers();
        }


        /// <summary>
        /// Binds only the entries not flagged Removed, and shows the empty warning when none
        /// remain.
        /// </summary>
        protected virtual void BindGridViewUsers()
        {
            List<GateUserRepr> vec = new List<GateUserRepr>();

            foreach (GateUserRepr gur in GateUserReprs)
            {
                if (!gur.Removed)
                    vec.Add(gur);
            }

            PlaceHolderApplicationAdminEmptyWarning.Visible = (vec.Count == 0);

            GridViewUsers.DataSource = vec;
            GridViewUsers.DataBind();
        }

        protected virtual void RadionButtonAdminCreate_CheckedChanged(object sender, System.EventArgs e)
        {
            SetCreateAdminView();
        }
        
        /// <summary>
        /// Index 0 is the new-account view and index 1 is the search for an existing user. Validate
        /// chooses its checks by which of the two is active.
        /// </summary>
        protected virtual void SetCreateAdminView()
        {
            if (RadioButtonAdminNew.Checked)
            {
                MultiViewAdminCreate.ActiveViewIndex = 0;
            }
            else
            {
                MultiViewAdminCreate.ActiveViewIndex = 1;
            }
        }
        protected void ButtonAdminSearch_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                DropDownListAdminMatches.Items.Clear();
                // Each asterisk typed by the user becomes a percent sign before the text goes to
                // QueryUsers. The text is not trimmed, so a single space still runs a query.
                string strsearch = TextBoxAdminSearch.Text.Replace('*', '%');
                if (!string.IsNullOrEmpty(strsearch))
                {
                    GateUserReader gur = new GateUserReader();

                    IEnumerable<GateUserBag> gateUserBags = gur.QueryUsers(strsearch, -1, 0, -1);

                    foreach (GateUserBag gateUser in gateUserBags)
                    {
                        // Each item shows the name and username and carries the user ID as its
                        // value, which CollectFields later parses.
                        DropDownListAdminMatches.Items.Add(
                            new ListItem(gateUser.Name + " - (" + gateUser.Username + ")", gateUser.Id.ToString()));
                    }
                }

                if (DropDownListAdminMatches.Items.Count == 0)
                {
                    // This placeholder has the value -1, which fails Validate's check that the
                    // selected ID is above zero, so it can never be added as an administrator.
                    DropDownListAdminMatches.Items.Add(new ListItem("No users found.", "-1"));
                    LabelInvalidAdminSelectedError.Text = "Note that Site Administrator cannot be member of any other application";
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The drop-down keeps whatever items were added before
                // the exception, and the placeholder item is not added.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Error searching existing administrator. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Opens the add form and its buttons in place of the list, starting from cleared fields.
        /// </summary>
        protected void ButtonViewAddAdministrator_Click(object sender, EventArgs e)
        {
            ResetControls();
            PlaceHolderAddAdmin.Visible = true;
            PlaceHolderListAdministrators.Visible = false;
            PlaceHolderAddAdminButtons.Visible = true;

            
        }

        protected void ButtonDoAddAdministrator_Click(object sender, EventArgs e)
        {
            // When Validate finds no errors, it has already collected the fields and added the
            // entry. AddGateUserRepr matches by username, so the add below finds that entry
            // instead of appending a second one.
            List<ValidationError> alErrors = new List<ValidationError>(Validate());

            if (alErrors.Count == 0)
            {
                GateUserRepr gur = CollectFields();

                AddGateUserRepr(gur);

                BindGridViewUsers();

                ResetControls();

                PlaceHolderAddAdmin.Visible = false;
                PlaceHolderListAdministrators.Visible = true;
                PlaceHolderAddAdminButtons.Visible = false;
            }
        }

        /// <summary>
        /// Discards the form without touching the entry list and returns to the list view.
        /// </summary>
        protected void ButtonCancelAddAdministrator_Click(object sender, EventArgs e)
        {
            ResetControls();

            PlaceHolderAddAdmin.Visible = false;
            PlaceHolderListAdministrators.Visible = true;
            PlaceHolderAddAdminButtons.Visible = false;
        }

        /// <summary>
        /// Entries are unique by username: if one already exists, its Removed flag is cleared, it
        /// is kept, and gur is dropped. For example, removing an original member and then adding
        /// the same username again leaves one entry with IsInApp true and Removed false, so it
        /// appears in neither CollectNewUsers nor CollectRemovedUsers.
        /// </summary>
        private void AddGateUserRepr(GateUserRepr gur)
        {
            bool isInAppAlready = false;

            foreach (GateUserRepr gate in GateUserReprs)
            {
                if (gur.Username == gate.Username)
                {
                    gate.Removed = false;

                    isInAppAlready = true;
                    break;
                }
            }

            if (!isInAppAlready)
            {
                GateUserReprs.Add(gur);
            }
        }

        /// <summary>
        /// Builds an entry from the form with IsInApp set to false. In existing mode it loads the
        /// user whose ID is the drop-down value; if that value does not parse, the entry keeps ID 0
        /// and null names. In new mode it copies the text boxes and stores the password in
        /// PendingPasswords under the username.
        /// </summary>
        private GateUserRepr CollectFields()
        {
            LabelInvalidAdminSelectedError.Text = string.Empty;

            GateUserRepr gur = new GateUserRepr();

            gur.IsInApp = false;

            if (RadioButtonAdminExisting.Checked)
            {
                int userID = 0;
                if (int.TryParse(DropDownListAdminMatches.SelectedValue, out userID))
                {
                    GateUser syntheticUser = new GateUser();
                    syntheticUser.LoadByID(userID);
                    gur.ID = userID;
                    gur.Name = syntheticUser.Name;
                    gur.Username = syntheticUser.Username;
                }
            }
            else
            {
                gur.Username = TextBoxAdminCreateUsername.Text;
                gur.Name = TextBoxAdminCreateName.Text;
                gur.Surname = TextBoxAdminCreateSurname.Text;
                gur.Password = TextBoxPassword1.Text;
                PendingPasswords[gur.Username] = TextBoxPassword1.Text;

                // An empty email box leaves Email null rather than an empty string.
                if (!string.IsNullOrEmpty(TextBoxAdminCreateEmail.Text))
                    gur.Email = TextBoxAdminCreateEmail.Text;

            }
            return gur;
        }

   
        /// <summary>
        /// Returns the original members (IsInApp) that are flagged Removed and have an ID above
        /// zero, each loaded again by its ID.
        /// </summary>
        public virtual List<GateUser> CollectRemovedUsers()
        {
            List<GateUser> vec = new List<GateUser>();

            // look for existing users that were removed
            foreach (GateUserRepr gur in GateUserReprs)
            {
                if (gur.IsInApp == true)
                {
                    if (gur.Removed)
                    {
                        GateUser gateUser = new GateUser();

                        if (gur.ID > 0)
                        {
                            gateUser.LoadByID(gur.ID);
                            vec.Add(gateUser);
                        }
                    }
                }
            }

            return vec;
        }

        /// <summary>
        /// Returns the entries added in this control that are not removed. A positive ID means an
        /// existing user, loaded by that ID; otherwise a new, activated GateUser is built from the
        /// stored fields.
        /// </summary>
        public virtual List<GateUser> CollectNewUsers()
        {            
            List<GateUser> vec = new List<GateUser>();

            // look for new users to add
            foreach (GateUserRepr gur in GateUserReprs)
            {
                if (gur.IsInApp == false)
                {
                    if (!gur.Removed)
                    {
                        GateUser gateUser = new GateUser();

                        if (gur.ID > 0 )
                            gateUser.LoadByID(gur.ID);
                        else
                        {
                            gateUser.Name = gur.Name;
                            gateUser.Surname = gur.Surname;
                            gateUser.Username = gur.Username;
                            string password;
                            // The session copy is preferred because the Password field does not
                            // survive view state. The null check on the username is needed because
                            // a Dictionary lookup throws on a null key.
                            gateUser.Password = (gur.Username != null && PendingPasswords.TryGetValue(gur.Username, out password)) ? password : gur.Password;
                            gateUser.Email = gur.Email;

                            gateUser.IsActivated = true;
                        }
                        vec.Add(gateUser);
                    }
                }
            }

            return vec;
        } 

        /// <summary>
        /// The entry list lives in view state and is created empty on first read, so its contents
        /// persist across postbacks of this control.
        /// </summary>
        ArrayList GateUserReprs
        {
            get
            {
                if (ViewState["gateuserrepr"] == null)
                {
                    ViewState["gateuserrepr"] = new ArrayList();
                }
                return (ArrayList)ViewState["gateuserrepr"];
            }
        }

        /// <summary>
        /// Passwords of new accounts, kept on the server by username.
        /// </summary>
        private Dictionary<string, string> PendingPasswords
        {
            get
            {
                // The key includes the control's UniqueID, so two instances on one page in the
                // same session keep separate password sets.
                string key = "pendingpasswords_" + UniqueID;
                Dictionary<string, string> passwords = Session[key] as Dictionary<string, string>;
                if (passwords == null)
                {
                    passwords = new Dictionary<string, string>();
                    Session[key] = passwords;
                }
                return passwords;
            }
        }


        /// <summary>
        /// Checks the inputs of the active view and returns the errors found. When there are none,
        /// it also collects the fields and adds the entry, so calling it changes the list.
        /// </summary>
        [Privitix.Validation.CustomValidation("ADMIN_PROPERTIES")]
        public IEnumerable<ValidationError> Validate()
        {
            List<ValidationError> vec = new List<ValidationError>();
            GateUserRepr gur = null;

            try
            {
                if (MultiViewAdminCreate.GetActiveView() == ViewAdminNew)
                {
                    LabelAdminCreateEmailError.Text = string.Empty;
                    LabelAdminCreateUsernameError.Text = string.Empty;
                    LabelLicenceError.Text = string.Empty;

                    // GroupIsValid runs the page validators in the AdminCreate group. A failure
                    // adds one generic error here, while the validators show their own messages.
                    if (!GroupIsValid("AdminCreate"))
                    {
                        vec.Add(new ValidationError("Client error", Severity.Error));
                    }
                    // Validate that username is unique
                    try
                    {     
                        // If the load returns without throwing, the username is taken. Any
                        // exception here is read as "no such user".
                        var user = new Privitix.Directory.User();
                        user.LoadByUsername(TextBoxAdminCreateUsername.Text);

                        LabelAdminCreateUsernameError.Text = "Username already exists";
                        vec.Add(new ValidationError("Username already exists", Severity.Error));
                    }
                    catch (Exception)
                    {
                        // We  want a nosuch user exception here
                    }

                    // Validate that Email is unique                    
                    // validate that e mail is empty, and if not validate that its really valid and not in use
                    if (!string.IsNullOrEmpty(TextBoxAdminCreateEmail.Text))
                    {
                        if (!Privitix.Directory.User.IsValidEmail(TextBoxAdminCreateEmail.Text))
                        {
                            LabelAdminCreateEmailError.Text = "Email not valid.";
                            vec.Add(new ValidationError("Invalid email address", Severity.Error));        
                        }
                        else // t means the e mail is OK, see if its free
                        {
                            try
                            {
                                // The email is looked up through a Device and the device's owner
                                // is loaded. The address counts as in use unless that owner is the
                                // external user, and any exception in the lookup is read as the
                                // address being free.
                                WelmeRel.Online.Directory.Device d = new WelmeRel.Online.Directory.Device();
                                d.LoadByEmail(TextBoxAdminCreateEmail.Text);

                                Privitix.Directory.User user = new Privitix.Directory.User();
                                user.LoadByID(d.DeviceOwnerID);

                                // Note that we allow one e mail to be reused by the external user
                                if (user.Username == Privitix.Directory.User.EXTERNALUSER_USERNAME)
                                {
                                    // All is OK
                                }
                                else
                                {
                                    LabelAdminCreateEmailError.Text = "Email address is already in use";
                                    vec.Add(new ValidationError("Email address is already in use", Severity.Error)); 
                                }
                            }
                            catch (Exception)
                            {
                                // We want no such e mail exceptions      
                            }
                        }
                    }
                }
                else
                {
                    // An empty selection and a value that is not a positive integer, such as the
                    // -1 placeholder, both produce the same error.
                    if (string.IsNullOrEmpty(DropDownListAdminMatches.SelectedValue))
                    {
                        LabelInvalidAdminSelectedError.Text = "You must select a valid user";
                        vec.Add(new ValidationError("You must select a valid user", Severity.Error));
                    }
                    else
                    {
                        int dummy = -1;
                        int.TryParse(DropDownListAdminMatches.SelectedValue, out dummy);
                        if (dummy <= 0)
                        {
                            LabelInvalidAdminSelectedError.Text = "You must select a valid user";
                            vec.Add(new ValidationError("You must select a valid user", Severity.Error));
                        }
                    }
                }

                // if errors occurred, remove the new gateuser that got us into trouble
                if (vec.Count > 0)
                {
                    GateUserReprs.Remove(gur);
                }
                else
                {
                    // no errors. If the action was to create a new gateuser, add that user
                    gur = CollectFields();
                    AddGateUserRepr(gur);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Exception while Validate ApplicationAdministrator control. Message: {0}",
                             ex.Message);

                // something got wrong. No adding must have occured since that is at the end
                GateUserReprs.Remove(gur);
            }
            return vec;
        }

        /// <summary>
        /// Calls Validate on every validator in the group instead of stopping at the first failure,
        /// so each one updates its own message. The result is true only if all of them pass, and it
        /// is also true for an empty group.
        /// </summary>
        private bool GroupIsValid(string name)
        {
            bool isValid = true;

            ValidatorCollection validators = this.Page.GetValidators(name);

            foreach (IValidator val in validators)
            {
                val.Validate();

                if (!val.IsValid) isValid = false;
            }

            return isValid;
        }
    }
}
