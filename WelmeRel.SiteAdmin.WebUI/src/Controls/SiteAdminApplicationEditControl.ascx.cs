#region

using System;


#endregion

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	/// The <see cref="ApplicationEditControl"/> delegate.
	/// </summary>
	public delegate void ApplicationEditEventHandler(object sender, Int32 iApplicationID);

	/// <summary>
	/// The <see cref="ApplicationSelectedEventHandler"/> delegate.
	/// </summary>
	public delegate void ApplicationSelectedEventHandler(object sender, Int32 iApplicatinID);

	public partial class SiteAdminApplicationEditControl : WelmeRel.WebControls.ApplicationEditControl
	{
		
	}
}
