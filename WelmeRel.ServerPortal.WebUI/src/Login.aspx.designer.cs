namespace WelmeRel.ServerPortal.WebUI
{
    public partial class Login
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::WelmeRel.WebControls.LoginControl LoginControl;
    }
}
