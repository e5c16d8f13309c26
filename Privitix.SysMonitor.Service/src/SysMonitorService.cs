using System.ServiceProcess;
using Privitix.Restarter;

namespace Privitix.SysMonitor.Service
{
	/// <summary>
	/// The SysMonitor service "Privitix.SysMonitor.Service" (the name the installer 078 starts and stops it by): its
	/// MonitorManager runs the restarter listener, which the restarter clients ask to start, stop or ping a service.
	/// </summary>
	public class SysMonitorService : ServiceBase
	{
		private MonitorManager m_monitorManager;

		public SysMonitorService()
		{
			ServiceName = "Privitix.SysMonitor.Service";
		}

		protected override void OnStart(string[] args)
		{
			m_monitorManager = new MonitorManager();
			m_monitorManager.RegisterMonitorPlugin(new RestarterListener());
			m_monitorManager.Start();
		}

		protected override void OnStop()
		{
			m_monitorManager.Stop();
		}

		static void Main()
		{
			ServiceBase.Run(new SysMonitorService());
		}
	}
}
