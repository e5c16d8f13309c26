using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Builds the command that has the service remove the reports and queries of a deleted report
	/// definition.
	/// </summary>
	public class RemoveReportDefinitionCmdBuilder : FRCMD
	{
		public const string _NAME = "_RemoveReportDefinition";

		public RemoveReportDefinitionCmdBuilder(int iReportDefinitionID)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(ReportingCommandRoute.Create());
			AddSentence(new FRVAL("ReportDefinitionID", iReportDefinitionID));
		}
	}
}
