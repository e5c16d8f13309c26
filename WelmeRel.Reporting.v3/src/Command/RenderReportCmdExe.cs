using Privitix.Reflection;
using WelmeRel.Reporting.v3.Job;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Renders the report of a job kept for the rendering page (SendReport.WaitAndKeep) into the
	/// site's Reporting/tmp folder.
	/// </summary>
	[Loadable(Installable = true, Description = "Render a report job for the rendering page")]
	public class RenderReportCmdExe : ReportingJobCmdExe
	{
		public override string Name
		{
			get { return RenderReportCmdBuilder._NAME; }
		}

		protected override void DoCommit(JobHandle job)
		{
			job.SetCommandID(CmdQueueItemID);
			Report.RenderKept(job);
		}
	}
}
