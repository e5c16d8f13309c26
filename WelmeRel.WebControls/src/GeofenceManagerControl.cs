/*
 * Fills the geofence editor's two instruction literals, one for polygons and one for polylines,
 * with localized server text on every page load.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
    public partial class GeofenceManagerControl : UserControlBase
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            LiteralPolyInstructions.Text = Lang.Server["GMC_POLLY_INSTRUCTIONS"];
            LiteralPolylineInstructions.Text = Lang.Server["GMC_POLYLINE_INSTRUCTIONS"];
        }
    }
}
