namespace WelmeRel.Reporting.Web.v3.Controls
{
	public partial class EmailSchedulingControl
	{
		protected global::System.Web.UI.WebControls.RadioButtonList RadioListTriggerType;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow RowDayOfMonth;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListDayOfMonth;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow RowWeek;
		protected global::System.Web.UI.WebControls.CheckBoxList CheckBoxListWeek;
		protected global::System.Web.UI.HtmlControls.HtmlTableRow RowDay;
		protected global::System.Web.UI.WebControls.CheckBoxList CheckBoxListDay;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListTime;
		protected global::System.Web.UI.WebControls.DropDownList DropDownListMinutes;
		protected global::System.Web.UI.WebControls.CheckBoxList CheckBoxListRecipients;
		protected global::System.Web.UI.WebControls.DropDownList DoprDownListOutput;
		protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderFileNameTemplate;
		protected global::System.Web.UI.WebControls.TextBox TextBoxFileNameTemplate;
		protected global::System.Web.UI.WebControls.RadioButton rdSendBlankYes;
		protected global::System.Web.UI.WebControls.RadioButton rdSendBlankNo;
	}
}
