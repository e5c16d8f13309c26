namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class AutoLogoutControl
    {
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateAutoLogout;

        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnableAutoLogout;

        protected global::System.Web.UI.WebControls.TextBox TextBoxAutoLogoutInterval;

        protected global::System.Web.UI.WebControls.Label LabelAutoLogoutError;
    }
}
