using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Builds the command that has the service remove the data of a deleted report data provider.
	/// </summary>
	public class RemoveReportDataProviderCmdBuilder : FRCMD
	{
		public const string _NAME = "_RemoveReportDataProvider";

		public RemoveReportDataProviderCmdBuilder(int iReportDataProviderID)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(ReportingCommandRoute.Create());
			AddSentence(new FRVAL("ProviderID", iReportDataProviderID));
		}
	}
}
