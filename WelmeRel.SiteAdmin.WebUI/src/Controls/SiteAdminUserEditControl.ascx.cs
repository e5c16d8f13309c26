#region

using System;
using Privitix.Directory.Security;


#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	/// The <see cref="UserEditControl"/> delegate.
	/// </summary>
	public delegate void UserEditEventHandler(object sender, Int32 iApplicationID);

    /// <summary>
    /// Represents a control that allows editing a <see cref="GateUser"/> object. A <see cref="GateUser"/> are members of
    /// <see cref="Group"/>s that are granted access to objects that belong to other users. A user object can also belong
    /// to one or many <see cref="GateRole"/>s that limits the user's access to the application.
    /// 
    /// This control automatically display any roles that are defined in the current application assembly. For example, 
    /// in the SiteAdmin webgui, the roles defined in the <see cref="SiteAdminApplication"/> class are diplayed.
    /// 
    /// The adding and removing users is done using an <see cref="UserListControl"/> with edit and delete options.
    /// 
    /// The page must implement RoleListPageBase, as is the case for Site Admin.
    /// </summary>
    public partial class SiteAdminUserEditControl : WelmeRel.WebControls.UserEditControl
	{
	}
}
