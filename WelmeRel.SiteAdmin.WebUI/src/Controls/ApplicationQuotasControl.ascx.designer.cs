namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationQuotasControl
    {
        protected global::System.Web.UI.WebControls.Image QuotasErrorImage;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateMaxEmail;
        protected global::System.Web.UI.WebControls.TextBox TextBoxMaximumEmails;
        protected global::System.Web.UI.WebControls.Label LabelMaximumEmailsError;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateEmailQuotaReset;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListEmailReset;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateMaxSMS;
        protected global::System.Web.UI.WebControls.TextBox TextBoxMaximumSMS;
        protected global::System.Web.UI.WebControls.Label LabelMaximumSMSError;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateSMSQuotaReset;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListSMSReset;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderPluginable;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateEmailTo;
        protected global::System.Web.UI.WebControls.TextBox TextBoxEmailTo;
        protected global::System.Web.UI.WebControls.Label LabelEmailToError;
    }
}
