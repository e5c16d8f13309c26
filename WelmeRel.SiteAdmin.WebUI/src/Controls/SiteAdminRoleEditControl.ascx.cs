#region

using System;
using Privitix.Directory.Security;


#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	/// The <see cref="RoleEditControl"/> delegate.
	/// </summary>
	public delegate void RoleEditEventHandler(object sender, Int32 iApplicationID);

    /// <summary>
    /// Represents a control that allows editing a <see cref="GateRole"/> object. A <see cref="GateRole"/> are groups 
    /// of <see cref="AccessPermission"/> and <see cref="GateUser"/> that are granted access to see GateUsers.
    /// 
    /// This control automatically display any roles that are defined in the current application assembly. For example, 
    /// in the SiteAdmin webgui, the roles defined in the <see cref="SiteAdminApplication"/> class are diplayed.
    /// 
    /// The adding and removing users is done using an <see cref="UserListControl"/> with edit and delete options.
    /// 
    /// The page must implement RoleListPageBase, as is the case for Site Admin.
    /// </summary>
    public partial class SiteAdminRoleEditControl : WelmeRel.WebControls.RoleEditControl

	{
	}
}
