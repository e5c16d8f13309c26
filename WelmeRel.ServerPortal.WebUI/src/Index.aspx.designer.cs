namespace WelmeRel.ServerPortal.WebUI
{
    public partial class Index
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::WelmeRel.WebControls.LoginControl LoginControl;

        protected global::System.Web.UI.WebControls.Label LabelErrorMessage;
    }
}
