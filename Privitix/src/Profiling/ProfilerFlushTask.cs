using Privitix.Scheduling;
using NLog;
using Privitix.Scheduling.Parameters;

namespace Privitix.Profiling
{
	// This is the task that gets executed when scheduled
	public class ProfilerFlushTask : IScheduledTask
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public void Execute(ITaskExecutionContext context)
		{
			// Get the parameters of that task and perform flush on channels
			ArrayParameter oParam = context.TaskDescription.GetParameter("Channels") as ArrayParameter;
			if (oParam != null) {
				// Each entry is a config hash code that Init placed in the "Channels" parameter.
				// Flush then prints and resets only those accumulators.
				foreach (int iHash in oParam.ToList<int>()) {
					ProfilerManager.Flush(iHash);
				}
			}
		}
	}
}
