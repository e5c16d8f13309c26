using System.Collections.Generic;
using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress.Command
{
	/// <summary>
	/// Builds the command that has the service deliver scheduled runs again.
	/// </summary>
	public class RetryScheduledReportsCmdBuilder : FRCMD
	{
		public const string _NAME = "_RetryScheduledReports";

		public RetryScheduledReportsCmdBuilder(IEnumerable<int> lstScheduledReportStatusIDs)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(WelmeRel.Reporting.v3.Command.ReportingCommandRoute.Create());
			foreach (int iID in lstScheduledReportStatusIDs)
				AddSentence(new FRVAL("ScheduledReportID", iID));
		}
	}
}
