namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationEditControl
    {
        protected global::System.Web.UI.WebControls.HiddenField VisibleFieldset;

        protected ApplicationSummaryControl ApplicationSummary;

        protected global::System.Web.UI.WebControls.Image SummaryErrorImage;

        protected global::System.Web.UI.WebControls.TextBox TextBoxApplicatinName;

        protected global::System.Web.UI.WebControls.Label LabelApplicationNameError;

        protected global::System.Web.UI.WebControls.TextBox TextBoxDescription;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderIsUpdating;

        protected global::System.Web.UI.WebControls.Button ButtonIsUpdating;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderWrapper;

        protected ApplicationAdministratorControl ApplicationAdministrator;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderApplicationTags;

        protected ApplicationTagsControl ApplicationTags;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderApplicationProperties;

        protected ApplicationPropertiesControl ApplicationProperties;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderLocalization;

        protected LocalizationControl LocalizationControl;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderAutoLogout;

        protected AutoLogoutControl AutoLogoutControl;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderWorkspace;

        protected ApplicationWorkspaceControl ApplicationWorkspace;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderApplicationQuotas;

        protected ApplicationQuotasControl ApplicationQuotas;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderApplicationPrivileges;

        protected ApplicationPrivilegesControl ApplicationPrivileges;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderTemplate;

        protected ApplicationTemplateControl ApplicationTemplate;

        protected global::System.Web.UI.WebControls.Button ButtonSave;

        protected global::System.Web.UI.WebControls.Button ButtonCancel;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnDelte;

        protected global::System.Web.UI.WebControls.Button ButtonConfirmDelete;
    }
}
