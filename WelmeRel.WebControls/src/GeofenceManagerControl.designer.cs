namespace WelmeRel.WebControls
{
    public partial class GeofenceManagerControl
    {
        protected global::System.Web.UI.WebControls.Literal LiteralPolyInstructions;
        protected global::System.Web.UI.WebControls.Literal LiteralPolylineInstructions;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidGFCAdminMode;
    }
}
