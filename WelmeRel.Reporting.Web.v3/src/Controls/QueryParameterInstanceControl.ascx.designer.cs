namespace WelmeRel.Reporting.Web.v3.Controls
{
	public partial class QueryParameterInstanceControl
	{
		protected global::System.Web.UI.WebControls.MultiView MultiViewParameterDisplayMode;
		protected global::System.Web.UI.WebControls.View ViewSelect;
		protected global::System.Web.UI.WebControls.Label LabelName;
		protected global::System.Web.UI.WebControls.Label LabelFriendlyName;
		protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderMulti;
		protected global::System.Web.UI.WebControls.CheckBoxList CheckBoxListParamValues;
		protected global::System.Web.UI.HtmlControls.HtmlInputHidden Hidden1;
		protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderSingle;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListParamValues;
		protected global::System.Web.UI.WebControls.CheckBox CheckBoxVisibility;
		protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderEdit;
		protected global::System.Web.UI.WebControls.Button ButtonEdit;
		protected global::System.Web.UI.WebControls.Button ButtonDelete;
		protected global::System.Web.UI.WebControls.View ViewEdit;
		protected global::System.Web.UI.WebControls.TextBox TextBoxParamName;
		protected global::System.Web.UI.WebControls.CheckBox CheckBoxMultiValue;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListQueries;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListQueryLabelField;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListQueryValueField;
	}
}
