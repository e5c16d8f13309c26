using Privitix.Reflection;
using WelmeRel.Reporting.v3.Job;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Renders and sends the result of a job whose data is ready; a job still being processed is
	/// marked to be sent when its processing ends.
	/// </summary>
	[Loadable(Installable = true, Description = "Send the result of a report job")]
	public class SendReportCmdExeOutgoing : ReportingJobCmdExe
	{
		public SendReportCmdExeOutgoing()
		{
			Extender.Extend(this);
		}

		public override string Name
		{
			get { return SendReportCmdBuilder._NAME; }
		}

		protected override void DoCommit(JobHandle job)
		{
			if (!job.IsDataReady())
			{
				job.SetSendReport(SendReport.Yes);
				return;
			}
			job.SetSendReport(SendReport.Yes);
			Report.Deliver(job);
		}
	}
}
