namespace WelmeRel.WebControls
{
    public partial class GeocoderErrors
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSuccess;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.CheckBox chkEnableNotification;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
