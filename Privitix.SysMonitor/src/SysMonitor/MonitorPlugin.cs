/*
 * Base contract for components the monitor manager starts and stops together.
 */
namespace Privitix.SysMonitor
{
	public abstract class MonitorPlugin
	{
		public abstract void Start();
		public abstract void Stop();
	}
}
