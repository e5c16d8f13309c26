namespace WelmeRel.Reporting.Web.v3.Controls
{
    public partial class NumberParameterInstanceControl
    {
        protected global::System.Web.UI.WebControls.MultiView MultiViewParameterDisplayMode;
        protected global::System.Web.UI.WebControls.View ViewSelect;
        protected global::System.Web.UI.WebControls.Label LabelName;
        protected global::System.Web.UI.WebControls.Label LabelFriendlyName;
        protected global::System.Web.UI.WebControls.TextBox TextBoxValue;
        protected global::System.Web.UI.WebControls.Literal ltrNumBox;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxVisibility;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderEdit;
        protected global::System.Web.UI.WebControls.Button ButtonEdit;
        protected global::System.Web.UI.WebControls.Button ButtonDelete;
        protected global::System.Web.UI.WebControls.View ViewEdit;
        protected global::System.Web.UI.WebControls.TextBox TextBoxParamName;
        protected global::System.Web.UI.WebControls.TextBox TextBoxDefaultValue;
    }
}
