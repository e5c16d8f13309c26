namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationPrivilegesControl
    {
        protected global::System.Web.UI.WebControls.Repeater RepeaterCore;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl PlaceHolderPlugins;

        protected global::System.Web.UI.WebControls.Repeater RepeaterPlugins;
    }
}
