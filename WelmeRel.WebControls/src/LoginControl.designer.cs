namespace WelmeRel.WebControls
{
    public partial class LoginControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderLogin;
        protected global::System.Web.UI.WebControls.TextBox TextBoxUsername;
        protected global::System.Web.UI.WebControls.TextBox TextBoxPassword;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderPassword;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor aPassw;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.WebControls.Label LabelError;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderPasswordReset;
        protected global::System.Web.UI.WebControls.HiddenField hfSessionID;
        protected global::System.Web.UI.WebControls.TextBox tbOldPassword;
        protected global::System.Web.UI.WebControls.TextBox tbNewPassword1;
        protected global::System.Web.UI.WebControls.TextBox tbNewPassword2;
        protected global::System.Web.UI.WebControls.Button btnSetPassword;
        protected global::System.Web.UI.WebControls.Label LabelPasswordResetError;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderLicensereminder;
    }
}
