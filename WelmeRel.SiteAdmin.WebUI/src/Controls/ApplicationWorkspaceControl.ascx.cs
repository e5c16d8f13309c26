/*
 * Fills a drop-down with the workspaces returned for an application and exposes the chosen
 * workspace ID, where 0 means none is chosen.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.Web.UI.Workspace;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	/// <summary>
	///		Summary description for ApplicationWorkspaceControl.
	/// </summary>
	public class ApplicationWorkspaceControl : Privitix.Web.UI.UserControlBase
	{
		protected System.Web.UI.WebControls.DropDownList DropDownListWorkspaces;

		public void InitControl(int iApplicationID, string strApplicationType)
		{
			DropDownListWorkspaces.Items.Clear();
			// The blank first item makes index 0 mean "no workspace", which the getter maps to 0.
			DropDownListWorkspaces.Items.Add("");
			WorkspaceReader rdr = new WorkspaceReader();
			// 0 is passed as the user argument.
			foreach (Privitix.Web.UI.Workspace.Workspace ws in rdr.GetByUserAndApplication(0, iApplicationID))
			{
				DropDownListWorkspaces.Items.Add(new ListItem(ws.Name, ws.ID.ToString()));
			}
		}

		public int SelectedWorkspace
		{
			get
			{
				if (DropDownListWorkspaces.SelectedIndex > 0)
					return Convert.ToInt32(DropDownListWorkspaces.SelectedValue);
				return 0;
			}
			set
			{
				// Values of 0 or less leave the current selection unchanged.
				if (value > 0)
					DropDownListWorkspaces.SelectedValue = value.ToString();
			}
		}
	}
}
