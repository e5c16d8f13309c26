/*
 * Raises the base list's role selection as the RoleSelected event, passing the id and copy flag
 * through unchanged.
 */
#region

using System;
using Privitix.Directory.Security;
using WelmeRel.SiteAdminApplication;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	public delegate void SiteAdminRoleSelectedEventHandler(object sender, Int32 iRoleID, Boolean bCopy);

    public partial class SiteAdminRolesControl : WelmeRel.WebControls.RoleListControl
	{

        #region Public Methods

        protected override void OnRoleSelected(Int32 iUserID, bool copy)
        {
            // Without subscribers nothing is raised, so the selection is silently ignored.
            if (RoleSelected != null)
            {
                RoleSelected(this, iUserID, copy);
            }
        }

        #endregion

        #region Public Event

        public event SiteAdminRoleSelectedEventHandler RoleSelected;

        #endregion
	}
}
