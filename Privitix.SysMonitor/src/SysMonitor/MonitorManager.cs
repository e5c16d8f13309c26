/*
 * Keeps the registered plugins and starts or stops them as a group; a plugin that throws is logged
 * and the rest still run. The m_bStarted flag makes repeated Start or Stop calls do nothing until
 * the opposite call. A plugin registered after Start is not started until the next Stop and Start.
 */
using System;
using System.Collections;

using NLog;

namespace Privitix.SysMonitor
{
	public class MonitorManager
	{
		private ArrayList m_listPlugins = new ArrayList();
		private bool m_bStarted = false;

		public MonitorManager()
		{
			m_nlog.Trace("Enter");
			m_nlog.Trace("Exit");
		}

		public virtual void RegisterMonitorPlugin(MonitorPlugin plugin)
		{
			m_nlog.Trace("Enter plugin = {0}", plugin);

			// No duplicate check, so a plugin added twice is started and stopped twice.
			m_listPlugins.Add(plugin);

			m_nlog.Trace("Exit");
		}

		public virtual void Start()
		{
			m_nlog.Trace("Enter");

			if (!m_bStarted)
			{
				foreach (MonitorPlugin mp in m_listPlugins)
				{
					try
					{
						mp.Start();
						m_nlog.Info("{0} Started", mp);
					}
					catch (Exception e)
					{
						m_nlog.ErrorException(e.GetType().ToString(), e);
					}
				}

				// Set even when some plugins failed to start, so Stop still reaches all of them.
				m_bStarted = true;
			}

			m_nlog.Trace("Exit");
		}

		public virtual void Stop()
		{
			m_nlog.Trace("Enter");

			if (m_bStarted)
			{
				foreach (MonitorPlugin mp in m_listPlugins)
				{
					try
					{
						mp.Stop();
						m_nlog.Info("{0} Stop", mp);
					}
					catch (Exception e)
					{
						m_nlog.ErrorException(e.GetType().ToString(), e);
					}
				}

				m_bStarted = false;
			}

			m_nlog.Trace("Exit");
		}

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
