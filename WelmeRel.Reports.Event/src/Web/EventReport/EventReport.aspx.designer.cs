namespace WelmeRel.Reports.Web.EventReport
{
    public partial class EventReport
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected StoredReportControl ReportCreateorControl;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListEventRules;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxUserReport;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderUsers;
        protected global::System.Web.UI.WebControls.CheckBoxList CheckBoxListUsers;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonDaily;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonWeekly;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonMonthly;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonCustom;
        protected global::System.Web.UI.WebControls.CheckBoxList ChekcBoxListDaysInWeek;
        protected global::System.Web.UI.WebControls.Calendar CalendarFrom;
        protected global::System.Web.UI.WebControls.Calendar CalendarTo;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListTimeFilterFrom;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListTimeFilterTo;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxFullDay;
        protected global::System.Web.UI.WebControls.TextBox TextBoxReportName;
        protected global::System.Web.UI.WebControls.Label LabelError;
        protected global::System.Web.UI.WebControls.Xml ReportXml;
    }
}
