using System.Collections.Generic;
using System.IO;
using NLog;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Reporting.v3.Command;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.Rendering;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress.Command
{
	/// <summary>
	/// Delivers scheduled runs again (_RetryScheduledReports: every recipient of each run,
	/// rendered anew) or some recipients of a run (_RetryScheduledReportRecipients: the file
	/// rendered for them when it still exists).
	/// </summary>
	[Loadable(Installable = true, Description = "Deliver scheduled reports again")]
	public class RetryScheduledReportsCmdExe : OutgoingSystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Run IDs to resend, filled from the sentences and read in Commit.
		/// </summary>
		private readonly List<int> m_lstStatusIDs = new List<int>();
		/// <summary>
		/// Recipient IDs to resend. An empty list means every recipient of each run.
		/// </summary>
		private readonly List<int> m_lstRecipientIDs = new List<int>();

		public override void Begin() { }
		public override void Rollback() { }
		public override string Name { get { return RetryScheduledReportsCmdBuilder._NAME; } }
		public override string Namespace { get { return "WelmeRel"; } }
		public override bool RequiresAck { get { return false; } }
		public override QueueExecuteMode QueueExecuteMode { get { return QueueExecuteMode.ForceAsync; } }

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				int iID;
				// Only FRVAL pairs named ScheduledReportID or RecipientID with an integer value
				// are kept. Any other sentence is ignored.
				if (frval.IsName("ScheduledReportID") && int.TryParse(frval.Value, out iID))
					m_lstStatusIDs.Add(iID);
				else if (frval.IsName("RecipientID") && int.TryParse(frval.Value, out iID))
					m_lstRecipientIDs.Add(iID);
			}
		}

		public override void Commit()
		{
			foreach (int iStatusID in m_lstStatusIDs)
			{
				ScheduledReportStatusWriter statusWriter = new ScheduledReportStatusWriter();
				statusWriter.LoadByID(iStatusID);
				// A run without a job handle is skipped, and its state is left unchanged.
				if (statusWriter.JobHandleID <= 0)
					continue;

				JobHandle job = JobHandle.Get(statusWriter.JobHandleID);
				// The system user's session gets the job's application before the state is set and
				// delivery starts.
				m_OpenSession(job);
				statusWriter.ReportState = ScheduledReportState.Resending;
				statusWriter.Update();

				if (m_lstRecipientIDs.Count == 0)
				{
					Report.Deliver(job);
				}
				else
				{
					// The recipient IDs apply to every run in the command. Recipients of other
					// runs are skipped below.
					m_SendToRecipients(job, iStatusID);
				}
			}
			base.Commit();
		}

		private void m_SendToRecipients(JobHandle job, int iStatusID)
		{
			Report report = new ReportReader().GetById(job.ReportID);
			// The job's renderer, when positive, overrides the report's default renderer.
			ReportRenderer renderer = new ReportRendererReader().GetById(job.RendererID > 0 ? job.RendererID : report.Options.RendererID);
			foreach (ScheduledReportRecipientBag recipient in new ScheduledReportReader().GetRecipientsByIDs(m_lstRecipientIDs))
			{
				if (recipient.ScheduledReportStatusID != iStatusID)
					continue;
				// A missing e-mail address also renders the whole run again.
				if (string.IsNullOrEmpty(recipient.FilePath) || !File.Exists(recipient.FilePath) || string.IsNullOrEmpty(recipient.Email))
				{
					// The rendered file is gone: the whole run is rendered and sent again.
					Report.Deliver(job);
					// After a full delivery, the rest of the listed recipients are not sent one by
					// one.
					return;
				}
				Device device = new Device();
				device.LoadByEmail(recipient.Email);
				string strSubject = Path.GetFileNameWithoutExtension(recipient.FilePath);
				ReportingCommandSender.Send(new SendEmailReportCmdBuilder(job.ID, device.ID, report.Name, recipient.FilePath,
					renderer.OutputInfo.MimeType, renderer.OutputInfo.FileExtension, report.ID, recipient.ID));
			}
		}

		private static void m_OpenSession(JobHandle job)
		{
			GateUser user = new GateUser();
			user.LoadByUsername(User.SYSTEM_USERNAME);
			Session session = new AuthenticationManager().CreateSession(user, null);
			session.ApplicationID = job.ApplicationID;
		}
	}

	/// <summary>
	/// The _RetryScheduledReportRecipients command (see RetryScheduledReportsCmdExe).
	/// </summary>
	[Loadable(Installable = true, Description = "Deliver a scheduled report again to some recipients")]
	public class RetryScheduledReportRecipientsCmdExe : RetryScheduledReportsCmdExe
	{
		/// <summary>
		/// Only Name differs; parsing and Commit are the same as for _RetryScheduledReports.
		/// </summary>
		public override string Name { get { return RetryScheduledReportRecipientsCmdBuilder._NAME; } }
	}
}
