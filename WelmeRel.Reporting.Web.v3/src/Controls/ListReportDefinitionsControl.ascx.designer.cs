namespace WelmeRel.Reporting.Web.v3.Controls
{
	public partial class ListReportDefinitionsControl
	{
		protected global::System.Web.UI.WebControls.Literal LiteralNoReportDefinitions;
		protected global::System.Web.UI.WebControls.GridView GridViewReportDefinitions;
		protected global::System.Web.UI.WebControls.Panel ButtonBoxPanel;
		protected global::System.Web.UI.WebControls.Button ButtonNewReportDefinition;
	}
}
