namespace WelmeRel.ServerPortal.WebUI
{
    public partial class AppGateway
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.DropDownList ddlApplications;

        protected global::System.Web.UI.WebControls.Button btnGoToApp;
    }
}
