namespace WelmeRel.WebControls
{
    public partial class MessageProviders
    {
        protected global::System.Web.UI.WebControls.Label LabelError;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListNewMessageProvider;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivEditMessageProvider;
        protected global::System.Web.UI.WebControls.HiddenField ActiveMessageProviderID;
        protected global::System.Web.UI.WebControls.HiddenField ActiveMessageProviderTypeID;
        protected global::System.Web.UI.WebControls.Label LabelEditMessageProviderHeader;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorProviderName;
        protected global::System.Web.UI.WebControls.TextBox TextBoxBOType;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderUrl;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderUsername;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorUsername;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderPassword;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderPasswordCompare;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidatorPassword;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderCallInterval;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidatorCallInterval;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderCustomLong;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidatorCustomLong;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderCustomString;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderCallTimeout;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidatorCallTimeout;
        protected global::System.Web.UI.WebControls.TextBox TextBoxProviderRouteLabel;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorProviderRouteLabel;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxProviderDefaultProvider;
        protected global::System.Web.UI.WebControls.Button ButtonCancel;
        protected global::System.Web.UI.WebControls.Button ButtonSave;
        protected global::System.Web.UI.WebControls.GridView GridViewProviders;
    }
}
