/*
 * Switches one MultiView between a user list and a user editor. On a first request, a user id from
 * the roleid query value, or else from the SiteAdmin page's SwitchState, goes through the
 * selection handler; otherwise the list is shown. A positive id loads the GateUser and opens the
 * editor for it, and any other id opens the editor with -1. Cancel, delete and save from the
 * editor return to a reloaded list.
 */
#region

using System;
using System.Web.UI.WebControls;
using Privitix.Web.UI;
using WelmeRel.SiteAdmin.WebUI.Controls;
using WelmeRel.Online;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public class SiteAdminUsers : UserControlBase, ILayoutContent
    {
        #region Controls

        protected MultiView MultiViewSiteAdminUsers;
        protected View ViewSiteAdminUsers;
        protected SiteAdminUsersControl SiteAdminUsersList;
        protected View ViewSiteAdminUserEdit;
        protected SiteAdminUserEditControl SiteAdminUserEdit;

        #endregion

        #region Public methods

        public void OnLoaded(Boolean bIsPostBack)
        {
            if (!bIsPostBack)
            {
                int iUserId = -1;
                // The user id is read from the query key named roleid, and it takes precedence
                // over SwitchState.
                if (int.TryParse(Request.QueryString["roleid"], out iUserId))
                {
                    SiteAdminUsersList_UserSelected(new object(), iUserId);
                }
                else if (this.Page is SiteAdmin && int.TryParse(((SiteAdmin)this.Page).SwitchState, out iUserId))
                {
                    SiteAdminUsersList_UserSelected(new object(), iUserId);
                }
                else
                {
                    MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUsers);
                    SiteAdminUsersList.InitControl();
                }
            }
        }

        public void SiteAdminUsersList_UserSelected(object sender, int iUserID)
        {
            try
            {
                // If LoadByID throws, the catch below only logs it and the view stays as it was.
                if (iUserID > 0)
                {
                    var gateUser = new GateUser();
                    gateUser.LoadByID(iUserID);

                    if (gateUser == null)
                    {
                        MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUsers);
                        SiteAdminUsersList.InitControl();
                        return;
                    }

                    MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUserEdit);
                    SiteAdminUserEdit.InitControl(iUserID);
                }
                else
                {
                    // Zero or a negative id, for example roleid=0, opens the editor with -1
                    // instead of the list.
                    MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUserEdit);
                    SiteAdminUserEdit.InitControl(-1);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        /// <summary>
        /// The user id is ignored. Cancel, delete and save all initialize the list again, so it
        /// shows the change.
        /// </summary>
        protected void SiteAdminUserEdit_Cancel(object sender, int iUserID)
        {
            try
            {
                MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUsers);
                SiteAdminUsersList.InitControl();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        protected void SiteAdminUserEdit_Delete(object sender, int iUserID)
        {
            try
            {
                MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUsers);
                SiteAdminUsersList.InitControl();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        protected void SiteAdminUserEdit_Save(object sender, int iUserID)
        {
            try
            {
                MultiViewSiteAdminUsers.SetActiveView(ViewSiteAdminUsers);
                SiteAdminUsersList.InitControl();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        #endregion

        #region Fields

        static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion
    }
}
