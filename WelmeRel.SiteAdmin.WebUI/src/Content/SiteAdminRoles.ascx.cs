/*
 * Switches one MultiView between a role list and a role editor. On a first request, a role id from
 * the roleid query value, or else from the SiteAdmin page's SwitchState, goes through the same
 * selection handler as a list click; otherwise the list is shown. The editor opens only for an
 * existing role that is neither Master kind nor hidden. Cancel, delete and save from the editor
 * all return to a reloaded list.
 */
#region

using System;
using System.Web.UI.WebControls;
using Privitix.Web.UI;
using WelmeRel.SiteAdmin.WebUI.Controls;
using Privitix.Directory.Security;
using Privitix.Directory;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public class SiteAdminRoles : UserControlBase, ILayoutContent
    {
        #region Controls

        protected MultiView MultiViewSiteAdminRoles;
        protected View ViewSiteAdminRoles;
        protected SiteAdminRolesControl SiteAdminRolesList;
        protected View ViewSiteAdminRoleEdit;
        protected SiteAdminRoleEditControl SiteAdminRoleEdit;

        #endregion

        #region Public methods

        public void OnLoaded(Boolean bIsPostBack)
        {
            if (!bIsPostBack)
            {
                int iRoleID = -1;
                // The query value wins over SwitchState. For example, roleid=7 opens role 7 if it
                // is allowed, while a missing or non-numeric value falls through to the next
                // check.
                if (int.TryParse(Request.QueryString["roleid"], out iRoleID))
                {
                    // bCopy is always false on this path.
                    SiteAdminRolesList_RoleSelected(new object(), iRoleID, false);
                }
                else if (this.Page is SiteAdmin && int.TryParse(((SiteAdmin)this.Page).SwitchState, out iRoleID))
                {
                    SiteAdminRolesList_RoleSelected(new object(), iRoleID, false);
                }
                else
                {
                    this.MultiViewSiteAdminRoles.SetActiveView(this.ViewSiteAdminRoles);
                    this.SiteAdminRolesList.InitControl();
                }
            }
        }

        #endregion
        #region Protected methods

        public void SiteAdminRolesList_RoleSelected(object sender, int iRoleID, bool bCopy)
        {
            try
            {
                // Ids of zero or less change nothing, so the active view stays as it was.
                if (iRoleID > 0)
                {
                    var manager = new RoleManager(Privitix.Directory.Session.CurrentSession.ApplicationID, typeof(SiteAdminApplication.SiteAdminApplication).FullName);
                    var role = manager.GetRoleByID(iRoleID);
                    // A missing, Master-kind or hidden role is not opened for editing; the list is
                    // shown instead.
                    if (role == null || role.Kind == RoleTagKind.Master || role.IsHidden)
                    {
                        this.MultiViewSiteAdminRoles.SetActiveView(this.ViewSiteAdminRoles);
                        this.SiteAdminRolesList.InitControl();
                        return;
                    }
                    
                    this.MultiViewSiteAdminRoles.SetActiveView(this.ViewSiteAdminRoleEdit);
                    this.SiteAdminRoleEdit.InitControl(iRoleID, bCopy);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the view is left unchanged.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        /// <summary>
        /// The role id is ignored. Cancel, delete and save all end by initializing the list again,
        /// so it reflects any change.
        /// </summary>
        protected void SiteAdminRoleEdit_Cancel(object sender, int iRoleID)
        {
            try
            {
                this.MultiViewSiteAdminRoles.SetActiveView(this.ViewSiteAdminRoles);
                this.SiteAdminRolesList.InitControl();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        protected void SiteAdminRoleEdit_Delete(object sender, int iRoleID)
        {
            try
            {
                this.MultiViewSiteAdminRoles.SetActiveView(this.ViewSiteAdminRoles);
                this.SiteAdminRolesList.InitControl();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        protected void SiteAdminRoleEdit_Save(object sender, int iRoleID)
        {
            try
            {
                this.MultiViewSiteAdminRoles.SetActiveView(this.ViewSiteAdminRoles);
                this.SiteAdminRolesList.InitControl();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        #endregion

        #region Static

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
