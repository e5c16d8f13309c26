namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationAdministratorControl
    {
        protected global::System.Web.UI.WebControls.Label LabelLicenceError;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderListAdministrators;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderApplicationAdminEmptyWarning;
        protected global::System.Web.UI.WebControls.Label LabelNoApplicationAdminWarning;
        protected global::System.Web.UI.WebControls.GridView GridViewUsers;
        protected global::System.Web.UI.WebControls.Button ButtonViewAddAdministrator;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderAddAdmin;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderNewExisting;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonAdminNew;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonAdminExisting;
        protected global::System.Web.UI.WebControls.MultiView MultiViewAdminCreate;
        protected global::System.Web.UI.WebControls.View ViewAdminNew;
        protected global::System.Web.UI.WebControls.TextBox TextBoxAdminCreateUsername;
        protected global::System.Web.UI.WebControls.Label LabelAdminCreateUsernameError;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExpUsername;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ReqValidatorUsername;
        protected global::System.Web.UI.WebControls.TextBox TextBoxPassword1;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorPassword;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorPassword;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected global::System.Web.UI.WebControls.TextBox TextBoxPassword2;
        protected global::System.Web.UI.WebControls.TextBox TextBoxAdminCreateName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorName;
        protected global::System.Web.UI.WebControls.TextBox TextBoxAdminCreateSurname;
        protected global::System.Web.UI.WebControls.TextBox TextBoxAdminCreateEmail;
        protected global::System.Web.UI.WebControls.Label LabelAdminCreateEmailError;
        protected global::System.Web.UI.WebControls.View ViewAdmiExisting;
        protected global::System.Web.UI.WebControls.TextBox TextBoxAdminSearch;
        protected global::System.Web.UI.WebControls.Button ButtonAdminSearch;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListAdminMatches;
        protected global::System.Web.UI.WebControls.Label LabelInvalidAdminSelectedError;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderAddAdminButtons;
        protected global::System.Web.UI.WebControls.Button ButtonDoAddAdministrator;
        protected global::System.Web.UI.WebControls.Button ButtonCancelAddAdministrator;
    }
}
