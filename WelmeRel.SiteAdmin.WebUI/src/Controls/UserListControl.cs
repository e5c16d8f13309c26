using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using Privitix.Web.UI;
using WelmeRel.Online.Directory;
using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Base of SiteAdmin's users list (SiteAdminUsersControl): lists the users of the session's application,
    /// filtered by a search text, and hands the one picked (or -1 for a new user) to OnUserSelected. The markup
    /// of a subclass holds these controls; GridViewUsers has DataKeyNames="Id" and a select command.
    /// </summary>
    public abstract class UserListControl : UserControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected TextBox TextBoxSearch;
        protected Button ButtonSearch;
        protected GridView GridViewUsers;
        protected Label LabelNoUsers;
        protected Button ButtonNewUser;

        /// <summary>
        /// Clears the search and lists every user of the application.
        /// </summary>
        public void InitControl()
        {
            this.TextBoxSearch.Text = string.Empty;
            m_Bind(null);
        }

        /// <summary>
        /// Called with the user picked in the list, or -1 for a new user.
        /// </summary>
        protected abstract void OnUserSelected(Int32 iUserID);

        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            m_Bind(this.TextBoxSearch.Text.Trim());
        }

        protected void ButtonNewUser_Click(object sender, EventArgs e)
        {
            OnUserSelected(-1);
        }

        protected void GridViewUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnUserSelected(Convert.ToInt32(this.GridViewUsers.SelectedDataKey.Value));
        }

        /// <summary>
        /// Lists the users whose username, name, surname or e-mail contains the text (all users when it is
        /// empty), sorted by username.
        /// </summary>
        private void m_Bind(string strSearch)
        {
            try
            {
                List<GateUserBag> lstUsers = new List<GateUserBag>();
                foreach (GateUserBag user in new GateUserReader().GetGateUserByApplication(Privitix.Directory.Session.CurrentSession.ApplicationID))
                {
                    if (string.IsNullOrEmpty(strSearch)
                        || m_Contains(user.Username, strSearch) || m_Contains(user.Name, strSearch)
                        || m_Contains(user.Surname, strSearch) || m_Contains(user.Email, strSearch))
                    {
                        lstUsers.Add(user);
                    }
                }
                lstUsers.Sort((a, b) => String.Compare(a.Username, b.Username, StringComparison.InvariantCultureIgnoreCase));

                this.GridViewUsers.SelectedIndex = -1;
                this.GridViewUsers.DataSource = lstUsers;
                this.GridViewUsers.DataBind();
                this.LabelNoUsers.Visible = lstUsers.Count == 0;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                TriggerError(ex.Message);
            }
        }

        private static bool m_Contains(string strValue, string strSearch)
        {
            return strValue != null && strValue.IndexOf(strSearch, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        protected override void DisplayMessage(string strMessage, string strCssClass)
        {
            WelmeRel.SiteAdmin.WebUI.SiteAdmin admin = this.Page as WelmeRel.SiteAdmin.WebUI.SiteAdmin;
            if (admin != null)
            {
                admin.DisplayMessage(strMessage, strCssClass);
            }
        }
    }
}
