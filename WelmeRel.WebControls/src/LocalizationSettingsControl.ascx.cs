/*
 * Code-behind for a user control that adds no page-load work beyond the base class and reports
 * ServiceIncludes.Charts as the service includes it needs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Text;
using Privitix.Web;
using Privitix.Web.UI;

using WelmeRel.Online;
using WelmeRel.Online.Directory;

namespace WelmeRel.WebControls
{
	public partial class LocalizationSettingsControl : UserControlBase
	{
		protected override void Page_Load(object sender, EventArgs e)
		{
			base.Page_Load(sender, e);
		}

		/// <summary>
		/// The base class reads this override to decide which service includes the control pulls
		/// in.
		/// </summary>
		protected override ServiceIncludes ServiceIncludes
		{
			get { return ServiceIncludes.Charts; }
		}
	}
}
