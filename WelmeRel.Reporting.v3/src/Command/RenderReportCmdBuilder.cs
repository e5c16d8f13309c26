using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Builds the command that has the service render a job's report, whose data is ready, into the
	/// site's Reporting/tmp folder, where the rendering page reads it.
	/// </summary>
	public class RenderReportCmdBuilder : FRCMD
	{
		public const string _NAME = "_RenderReport";

		public RenderReportCmdBuilder(int iLogID)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(ReportingCommandRoute.Create());
			AddSentence(new FRVAL("LogID", iLogID));
		}
	}
}
