using System;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
	/// <summary>
	/// Records the delivery state of a recipient of a scheduled run, and the run's state from its
	/// recipients: dispatched when every recipient is completed, failed as soon as one failed.
	/// </summary>
	public class ReportStatusManager
	{
		public void SetStatus(ScheduledReportRecipientWriter recipientWriter, ScheduledReportRecipientState state, string strErrorMessage)
		{
			if (recipientWriter == null)
				throw new ArgumentNullException("recipientWriter", "recipientWriter is null.");

			recipientWriter.Status = state;
			// An empty message is stored as null.
			recipientWriter.ErrorMessage = string.IsNullOrEmpty(strErrorMessage) ? null : strErrorMessage;
			recipientWriter.Update();

			int iStatusID = recipientWriter.ScheduledReportStatusID;
			// A recipient without a run only updates its own row.
			if (iStatusID <= 0)
				return;

			bool bAllCompleted = true;
			bool bFailed = false;
			string strError = null;
			// The recipient is updated before this read, so its new state is counted. A run with
			// no recipients ends as Dispatched.
			foreach (ScheduledReportRecipientBag recipient in new ScheduledReportReader().GetRecipientsForReportStatus(iStatusID))
			{
				switch (recipient.RecipientState)
				{
					case ScheduledReportRecipientState.Completed:
						break;
					case ScheduledReportRecipientState.RenderingFailure:
					case ScheduledReportRecipientState.EmailingFailure:
					case ScheduledReportRecipientState.FileSavingFailure:
					case ScheduledReportRecipientState.PermanentFailure:
						bFailed = true;
						bAllCompleted = false;
						// When several recipients failed, the message of the last one read is
						// kept.
						strError = recipient.ErrorMessage;
						break;
					default:
						bAllCompleted = false;
						break;
				}
			}

			ScheduledReportStatusWriter statusWriter = new ScheduledReportStatusWriter();
			statusWriter.LoadByID(iStatusID);
			// Failure takes precedence over completion. While any recipient is pending, the run
			// state is left unchanged.
			if (bFailed)
			{
				// The run becomes PermanentFailure only when the recipient just set is permanent.
				statusWriter.ReportState = state == ScheduledReportRecipientState.PermanentFailure ? ScheduledReportState.PermanentFailure : ScheduledReportState.Failed;
				statusWriter.ErrorMessage = strError;
				statusWriter.Update();
			}
			else if (bAllCompleted)
			{
				statusWriter.ReportState = ScheduledReportState.Dispatched;
				statusWriter.Update();
			}
		}
	}
}
