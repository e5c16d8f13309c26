using System;
using NLog;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Reporting.v3.Job;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Base of the commands that work on a report job (FRVAL LogID) in the service. They run
	/// with a session of the job's user (the system user for jobs without one) in the job's
	/// application, and are skipped when ShouldAbort (set by an extender) says so.
	/// </summary>
	public abstract class ReportingJobCmdExe : OutgoingSystemCmd, IExtensible
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		protected int m_iLogID;

		/// <summary>
		/// Asked with the job's application before the work starts; true skips the work.
		/// </summary>
		public Func<int, bool> ShouldAbort;

		public override void Begin()
		{
		}

		public override void Rollback()
		{
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		public override bool RequiresAck
		{
			get { return false; }
		}

		public override QueueExecuteMode QueueExecuteMode
		{
			get { return QueueExecuteMode.ForceAsync; }
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				if (frval.IsName("LogID"))
					int.TryParse(frval.Value, out m_iLogID);
				else
					ProcessValue(frval);
			}
		}

		/// <summary>
		/// Other values of the command.
		/// </summary>
		protected virtual void ProcessValue(FRVAL frval)
		{
		}

		public override void Commit()
		{
			JobHandle job;
			try
			{
				job = JobHandle.Get(m_iLogID);
			}
			catch (Privitix.DAO.NotFoundException)
			{
				throw new QueueFatalError("Missing JobHandle ID: " + m_iLogID + " Abort command");
			}

			m_OpenSession(job);

			if (ShouldAbort != null && ShouldAbort(job.ApplicationID))
			{
				job.SetError("Aborted: the data is being imported, try again later");
				if (job.ScheduledReportStatusID > 0)
				{
					ScheduledReportProgress.ScheduledReportStatusWriter statusWriter = new ScheduledReportProgress.ScheduledReportStatusWriter();
					statusWriter.LoadByID(job.ScheduledReportStatusID);
					statusWriter.ReportState = ScheduledReportProgress.ScheduledReportState.WaitForData;
					statusWriter.Update();
				}
			}
			else
			{
				try
				{
					DoCommit(job);
				}
				catch (Exception e)
				{
					m_nlog.ErrorException(Name + " failed for job " + m_iLogID, e);
					job.SetError(e.Message);
					throw new QueueFatalError(e.Message, e);
				}
			}
			base.Commit();
		}

		protected abstract void DoCommit(JobHandle job);

		private static void m_OpenSession(JobHandle job)
		{
			GateUser user = new GateUser();
			if (job.UserID > 0)
				user.LoadByID(job.UserID);
			else
				user.LoadByUsername(User.SYSTEM_USERNAME);
			Session session = new AuthenticationManager().CreateSession(user, null);
			session.ApplicationID = job.ApplicationID;
		}
	}
}
