using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Web.UI;
using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Base of SiteAdmin's roles list (SiteAdminRolesControl): lists the roles of the session's application
    /// that may be edited (not the master role, not hidden ones) and hands the one picked to OnRoleSelected,
    /// to edit it or (copy) to create a new role from it. The markup of a subclass holds GridViewRoles with a
    /// button per row whose CommandName is "EditRole" or "CopyRole" and CommandArgument the role ID.
    /// </summary>
    public abstract class RoleListControl : UserControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected GridView GridViewRoles;
        protected Label LabelNoRoles;

        /// <summary>
        /// Lists the roles of the application, sorted by name.
        /// </summary>
        public void InitControl()
        {
            try
            {
                Application app = Privitix.Directory.Session.CurrentSession.Application;
                List<RoleTag> lstRoles = new RoleManager(app.ID, app.BOType).GetRoles().FindAll(
                    rt => rt.Kind != RoleTagKind.Master && !rt.IsHidden);
                lstRoles.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

                this.GridViewRoles.DataSource = lstRoles;
                this.GridViewRoles.DataBind();
                this.LabelNoRoles.Visible = lstRoles.Count == 0;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                TriggerError(ex.Message);
            }
        }

        /// <summary>
        /// Called with the role picked in the list; copy is true when a new role is to be made from it.
        /// </summary>
        protected abstract void OnRoleSelected(Int32 iRoleID, bool copy);

        protected void GridViewRoles_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "EditRole" || e.CommandName == "CopyRole")
            {
                OnRoleSelected(Convert.ToInt32(e.CommandArgument), e.CommandName == "CopyRole");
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
