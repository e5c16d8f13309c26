namespace WelmeRel.WebControls
{
    public partial class SmsProxyControl
    {
        protected global::System.Web.UI.HtmlControls.HtmlAnchor LinkWelmeRelSMS;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbUsername;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExpValidatorUsername;
        protected global::System.Web.UI.HtmlControls.HtmlInputPassword tbPwd1;
        protected global::System.Web.UI.HtmlControls.HtmlInputPassword tbPwd2;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExpValPwd;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValPwd;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbMSISDN;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnSave;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbTestPhoneNumber;
        protected global::System.Web.UI.WebControls.Label LabelTestPhoneNumberError;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbTestMessage;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnSendTestSMS;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spTestSendSMSServerMessage;
    }
}
