using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Processes the out-of-date report data of a job's report for the job's period and
	/// parameters (provider by provider, on several threads when the site setting
	/// ReportingThreads says so), then delivers the result when the job is to be sent.
	/// </summary>
	[Loadable(Installable = true, Description = "Process report data of a report job")]
	public class ReportDataProviderProcessCmdExe : ReportingJobCmdExe
	{
		public ReportDataProviderProcessCmdExe()
		{
			Extender.Extend(this);
		}

		public override string Name
		{
			get { return ReportDataProviderProcessCmdBuilder._NAME; }
		}

		protected override void DoCommit(JobHandle job)
		{
			job.SetCommandID(CmdQueueItemID);
			job.SetProcessingStarted();

			Report report = new ReportReader().GetById(job.ReportID);
			// Works on a copy, so adding ApplicationID below never changes the job's own
			// parameters.
			ParameterValues parameters = job.Parameters.Copy();
			// An ApplicationID given in the job's parameters wins over the job's own application.
			if (!parameters.ContainsParameter("ApplicationID"))
				parameters.AddParameter("ApplicationID", new GenericReportParameter(job.ApplicationID));
			parameters = parameters.WithParameterType(report.Query);

			// Without a Period parameter, the range runs from the earliest SQL Server datetime to
			// now, which means all data.
			DateTime dtFrom = new DateTime(System.Data.SqlTypes.SqlDateTime.MinValue.Value.Ticks, DateTimeKind.Utc);
			DateTime dtTo = DateTime.UtcNow;
			PeroidicalParameter period = parameters.ContainsParameter("Period") ? parameters["Period"] as PeroidicalParameter : null;
			if (period != null)
			{
				dtFrom = period.PeriodStart;
				dtTo = period.PeriodEnd;
			}

			// The dirty providers are found up front so that the progress steps have a known
			// total.
			List<ReportDataProvider> lstDirty = new List<ReportDataProvider>();
			foreach (ReportDataProvider provider in new ReportDataProviderReader().GetByQuery(report.Query))
			{
				if (provider.IsPeriodDirty(job.ApplicationID, dtFrom, dtTo, parameters).IsDirty)
					lstDirty.Add(provider);
			}

			int iThreads = m_Threads();
			int iStep = 0;
			foreach (ReportDataProvider provider in lstDirty)
			{
				// An abort is only seen between providers; the provider in progress always
				// finishes.
				if (!job.IsDataReady() && job.LatestError == "Aborted")
					return;

				UpdateProgress(iStep++, lstDirty.Count, provider.Name);
				DoFlushProgress();

				DateTime dtStart = DateTime.UtcNow;
				ReportDataProviderContext context = new ReportDataProviderContext(new CustomPeriodParameter(dtFrom, dtTo, DaysInWeek.All), parameters, job.ApplicationID);
				if (iThreads > 1)
				{
					using (ParallelExecutor executor = new ParallelExecutor(provider, context, iThreads))
					{
						executor.AttachStatistics(new List<JobHandle>(new JobHandle[] { job }));
						executor.Process();
					}
				}
				else
				{
					// Single-threaded path: statistics are linked to the job first and flushed
					// even when Process throws.
					int iStatisticsID = context.Statistics.Begin(provider.Name);
					new JobLog().AttachStatistics(job.ID, iStatisticsID);
					try
					{
						provider.Process(context);
					}
					finally
					{
						context.Statistics.Flush(true);
					}
				}
				// Step time is stored in whole seconds, truncated: 2.9 s is written as 2.
				job.SetStepDone((int)(DateTime.UtcNow - dtStart).TotalSeconds);
			}
			// Providers that were no longer dirty when the command ran count as done.
			job.SetProcessing(lstDirty.Count, 0);

			SendReport send = job.SendReport;
			// Other SendReport values stop here, after processing, without rendering.
			if (send == SendReport.Yes || send == SendReport.SendAndSave || send == SendReport.Waiting)
				Report.Deliver(job);
			else if (send == SendReport.WaitAndKeep)
				Report.RenderKept(job);
		}

		/// <summary>
		/// Missing setting or a value below 1 gives 1 thread. A value that is not a number makes
		/// Convert.ToInt32 throw.
		/// </summary>
		private static int m_Threads()
		{
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
			object value = settings.GetValue("ReportingThreads");
			int iThreads = value == null ? 1 : Convert.ToInt32(value);
			return Math.Max(1, iThreads);
		}
	}
}
