using System.Collections.Generic;
using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress.Command
{
	/// <summary>
	/// Builds the command that has the service deliver a scheduled run again to some recipients.
	/// </summary>
	public class RetryScheduledReportRecipientsCmdBuilder : FRCMD
	{
		public const string _NAME = "_RetryScheduledReportRecipients";

		public RetryScheduledReportRecipientsCmdBuilder(int iScheduledReportStatusID, IEnumerable<int> lstRecipientIDs)
			: base(null, _NAME, ParameterType.Nmea, 0, null)
		{
			SetRoute(WelmeRel.Reporting.v3.Command.ReportingCommandRoute.Create());
			AddSentence(new FRVAL("ScheduledReportID", iScheduledReportStatusID));
			foreach (int iID in lstRecipientIDs)
				AddSentence(new FRVAL("RecipientID", iID));
		}
	}
}
