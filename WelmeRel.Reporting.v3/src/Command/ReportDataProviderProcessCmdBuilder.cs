using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Builds the command that has the service process the out-of-date report data of a job, and
	/// deliver the job's result when it is to be sent.
	/// </summary>
	public class ReportDataProviderProcessCmdBuilder : FRCMD
	{
		public const string _NAME = "_ReportDataProviderProcess";

		public ReportDataProviderProcessCmdBuilder(int iLogID)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(ReportingCommandRoute.Create());
			AddSentence(new FRVAL("LogID", iLogID));
		}
	}
}
