using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Builds the command that has the service render and send the result of a job.
	/// </summary>
	public class SendReportCmdBuilder : FRCMD
	{
		public const string _NAME = "_SendReport";

		public SendReportCmdBuilder(int iApplicationID, int iLogID)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(ReportingCommandRoute.Create());
			AddSentence(new FRVAL("ApplicationID", iApplicationID));
			AddSentence(new FRVAL("LogID", iLogID));
		}
	}
}
