using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Web.UI;
using NLog;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    /// <summary>
    /// Raised when an application is picked in an applications list (ApplicationsManage's search view).
    /// </summary>
    public delegate void ApplicationSelectedEventHandler(object sender, Int32 iApplicatinID);
}

namespace WelmeRel.WebControls
{
    using WelmeRel.SiteAdmin.WebUI.Controls;

    /// <summary>
    /// Base of SiteAdmin's applications list (SiteAdminApplicationsControl): searches the applications the
    /// session may edit (_EditApplication through the application tags; the SiteAdmin application itself is
    /// left out) and raises ApplicationSelected for the one picked. The markup of a subclass holds these
    /// controls; GridViewApplications has DataKeyNames="ID" and a select command.
    /// </summary>
    public abstract class ApplicationsListControl : UserControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected TextBox TextBoxSearch;
        protected Button ButtonSearch;
        protected GridView GridViewApplications;
        protected Label LabelNoApplications;

        /// <summary>
        /// Raised with the ID of the application picked in the list.
        /// </summary>
        public event ApplicationSelectedEventHandler ApplicationSelected;

        /// <summary>
        /// Clears the search and lists every application the session may edit.
        /// </summary>
        public void InitControl()
        {
            this.TextBoxSearch.Text = string.Empty;
            m_Bind(null);
        }

        protected virtual void OnApplicationSelected(Int32 iApplicationID)
        {
            if (this.ApplicationSelected != null)
            {
                this.ApplicationSelected(this, iApplicationID);
            }
        }

        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            m_Bind(this.TextBoxSearch.Text.Trim());
        }

        protected void GridViewApplications_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnApplicationSelected(Convert.ToInt32(this.GridViewApplications.SelectedDataKey.Value));
        }

        /// <summary>
        /// Lists the applications whose name, description, users or devices match the text ('*' as wildcard,
        /// any part of the field), or all of them when the text is empty; sorted by name.
        /// </summary>
        private void m_Bind(string strSearch)
        {
            try
            {
                ApplicationReader reader = new ApplicationReader();
                IEnumerable<ApplicationBag> found = string.IsNullOrEmpty(strSearch)
                    ? reader.GetAll(0, -1)
                    : reader.QueryWithMatch("%" + strSearch.Replace('*', '%') + "%", false, 0, -1);

                string strSiteAdminType = typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName;
                List<ApplicationBag> lstApplications = new List<ApplicationBag>();
                foreach (ApplicationBag app in found)
                {
                    if (String.Compare(app.BOType, strSiteAdminType, StringComparison.InvariantCultureIgnoreCase) != 0
                        && !lstApplications.Exists(a => a.ID == app.ID)
                        && ApplicationTagManager.CheckTaggedApplicationPrivilege("_EditApplication", app.ID, app.BOType))
                    {
                        lstApplications.Add(app);
                    }
                }
                lstApplications.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

                this.GridViewApplications.SelectedIndex = -1;
                this.GridViewApplications.DataSource = lstApplications;
                this.GridViewApplications.DataBind();
                this.LabelNoApplications.Visible = lstApplications.Count == 0;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                TriggerError(ex.Message);
            }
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
