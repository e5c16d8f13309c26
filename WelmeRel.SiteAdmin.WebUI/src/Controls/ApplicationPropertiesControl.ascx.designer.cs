namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationPropertiesControl
    {
        protected global::System.Web.UI.WebControls.Image PropertiesErrorImage;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateExpire;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnableExpire;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListExpireYear;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListExpireMonth;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListExpireDay;
        protected global::System.Web.UI.WebControls.Label LabelExpireError;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateMaxUsers;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnableMaxUsers;
        protected global::System.Web.UI.WebControls.TextBox TextBoxMaxUsers;
        protected global::System.Web.UI.WebControls.Label LabelMaxUsersError;
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateLogoutURL;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnalbeLogoutURL;
        protected global::System.Web.UI.WebControls.TextBox TextBoxLogoutURL;
        protected global::System.Web.UI.WebControls.CheckBox cbPasswordExpire;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnablePasswordExpire;
        protected global::System.Web.UI.WebControls.TextBox TextBoxPasswordExpireDays;
        protected global::System.Web.UI.WebControls.CheckBox cbLiveData;
        protected global::System.Web.UI.WebControls.DropDownList LiveDataOptions;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxOverrideLiveData;
    }
}
