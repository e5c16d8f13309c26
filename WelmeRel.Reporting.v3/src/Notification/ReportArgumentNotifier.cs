using Privitix.Reflection;
using WelmeRel.Online.Notification.Argument;

namespace WelmeRel.Reporting.v3.Notification
{
	/// <summary>
	/// Argument notifier for reports: its template is resolved into a named event argument only
	/// while report data is processed (offline), so the reports' event argument columns show it.
	/// A change to it has the rule's report data processed again (061 EventExpressionEvaluatorWriter
	/// names this type).
	/// </summary>
	[Loadable(Description = "Add report arguments to event", Installable = true)]
	public class ReportArgumentNotifier : ArgumentNotifier
	{
		/// <summary>
		/// The template resolved when the event starts (kept as the argument's start template).
		/// </summary>
		public string Template
		{
			get { return StartValue; }
			set { StartValue = value; }
		}

		public override ExecutionMode ExecMode
		{
			get { return ExecutionMode.Offline; }
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Notification/ReportArgumentNotifierControl.ascx"; }
		}
	}
}
