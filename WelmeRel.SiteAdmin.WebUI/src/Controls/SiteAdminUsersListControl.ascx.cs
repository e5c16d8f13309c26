/*
 * Raises the base list's user selection as the UserSelected event, passing the id through
 * unchanged.
 */
#region

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    #region
    using System;
    using Privitix.Directory;
    #endregion

    public delegate void SiteAdminUserSelectedEventHandler(object sender, Int32 iUserID);

    public partial class SiteAdminUsersControl : WelmeRel.WebControls.UserListControl
    {
        #region Public Methods

        protected override void OnUserSelected(Int32 iUserID)
        {
            // Without subscribers nothing is raised, so the selection is silently ignored.
            if (this.UserSelected != null)
            {
                this.UserSelected(this, iUserID);
            }
        }

        #endregion

        #region Public Event

        public event SiteAdminUserSelectedEventHandler UserSelected;

        #endregion
    }
}
