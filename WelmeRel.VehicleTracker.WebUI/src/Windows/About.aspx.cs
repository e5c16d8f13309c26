/*
 * Fills the About window's labels on load: the version label from the inherited Version value and
 * the application label from the web context's application name.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
namespace WelmeRel.VehicleTracker.WebUI.Windows
{
    public class About : VehicleTrackerPage
    {
        protected Label LabelVersion;
        protected Label LabelApplication;

        protected override void Page_Load(object sender, EventArgs e)
        {
            LabelVersion.Text = Version;
            LabelApplication.Text = WebContext.Application.Name;
        }
    }
}
