/*
 * Page hosting an import control; on each load it points the control at the current application's
 * ID and sets its UpdateSession flag to true.
 */
using System;
using System.Web.UI.HtmlControls;

using Privitix;
using Privitix.DAO;
using Privitix.Web.UI;

namespace WelmeRel.PointsOfInterest.Controls
{
	public class POIImport : PageBase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	
		protected System.Web.UI.WebControls.Panel PanelStatus;
		protected System.Web.UI.WebControls.Label LabelStatus;
		protected WelmeRel.PointsOfInterest.Import.ImportControl ImportControl1;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ImportControl1.ApplicationID = WebContext.Application.ID;
			ImportControl1.UpdateSession = true;
		}
	}
}
