/*
 * Carries out one restarter command by dispatching on its target and action, controlling Windows
 * services through ServiceController and turning each outcome into an OK or FAIL response. When
 * the object is built with a service name, that name replaces the command's own target name for
 * every service action. Any target or action this code does not handle, including the SYSTEM and
 * CUSTOMER targets, ends as UNKNOWN_COMMAND.
 */
using System;
using System.ServiceProcess;

using Privitix.Restarter.Client;

using NLog;

namespace Privitix.Restarter
{
	public class RestarterExecute
	{
		/// <summary>
		/// Service name fixed at construction; when non-null it takes the place of cmd.TargetName,
		/// so the command can only act on this one service.
		/// </summary>
		private string m_strMappedServiceName;
		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		public RestarterExecute()
		{
		}

		public RestarterExecute(string strServiceName)
		{
			m_strMappedServiceName = strServiceName;
		}


		/// <summary>
		/// Every path either sets a response or falls through to the UNKNOWN_COMMAND fallback, so
		/// the result is never null.
		/// </summary>
		public virtual RestarterResponse Execute(RestarterCommand cmd)
		{
			RestarterResponse respRestarter = null;

			if (cmd.Target == RestarterTarget.SERVICE_MANAGER)
			{
				if (cmd.Action == RestarterAction.PING)
				{
					m_nlog.Info("Ping!");
					respRestarter = new RestarterResponse(RestarterStatus.OK);
				}
			}
			else if (cmd.Target == RestarterTarget.SYSTEM)
			{
			}
			else if (cmd.Target == RestarterTarget.SERVICE)
			{
				// The mapped name wins over the name sent in the command.
				string strServiceName = m_strMappedServiceName != null ? m_strMappedServiceName : cmd.TargetName;
				m_nlog.Info("Execute {0} on {1}", cmd.Action, strServiceName);

				switch (cmd.Action)
				{
					case RestarterAction.START:
						bool bStarted = m_StartService(strServiceName);
						respRestarter = new RestarterResponse(bStarted ? RestarterStatus.OK : RestarterStatus.FAIL);
						break;
					case RestarterAction.STOP:
						bool bStopped = m_StopService(strServiceName);
						respRestarter = new RestarterResponse(bStopped ? RestarterStatus.OK : RestarterStatus.FAIL);
						break;
					case RestarterAction.RESTART:
						// The && short-circuits: if stopping fails, start is not attempted and the
						// result is FAIL.
						bool bRestarted = (m_StopService(strServiceName) && m_StartService(strServiceName));
						respRestarter = new RestarterResponse(bRestarted ? RestarterStatus.OK : RestarterStatus.FAIL);
						break;
					case RestarterAction.PING:
						respRestarter = new RestarterResponse(m_PingService(strServiceName) ? RestarterStatus.OK : RestarterStatus.FAIL);
						break; 
				}
			}
			else if (cmd.Target == RestarterTarget.CUSTOMER)
			{
			}

			// Reached with null for unhandled targets, for non-PING actions on SERVICE_MANAGER,
			// and for service actions outside the switch.
			if (respRestarter == null)
			{
				respRestarter = new RestarterResponse(RestarterStatus.UNKNOWN_COMMAND);
			}

			return respRestarter;
		}

		/// <summary>
		/// Polls every 250 ms while the service is StartPending, with no upper limit on the wait,
		/// and returns true only if it ends in Running; any exception is logged and gives false.
		/// </summary>
		private bool m_StartService(string serviceName)
		{
			try
			{
				using (ServiceController sc = new ServiceController(serviceName))
				{
					sc.Start();
					// Status is cached by ServiceController, so Refresh is needed before each read
					// to see the live state.
					sc.Refresh();
					while (sc.Status == ServiceControllerStatus.StartPending)
					{
						System.Threading.Thread.Sleep(250);
						sc.Refresh();
					}
					return sc.Status.Equals(ServiceControllerStatus.Running);
				}
			}
			catch(Exception e)
			{
				m_nlog.Error("Start Service failed.");
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}

			return false;
		}

		/// <summary>
		/// WaitForStatus without a timeout blocks until the service reports Stopped; exceptions are
		/// logged and give false.
		/// </summary>
		private bool m_StopService(string serviceName)
		{
			try
			{
				using (ServiceController sc = new ServiceController(serviceName))
				{
					sc.Stop();
					sc.WaitForStatus(ServiceControllerStatus.Stopped);
					return sc.Status.Equals(ServiceControllerStatus.Stopped);
				}
			}
			catch(Exception e)
			{
				m_nlog.Error("Stop Service failed.");
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}

			return false;
		}

		/// <summary>
		/// Only reports whether the service is currently Running; it takes no action on the
		/// service.
		/// </summary>
		private bool m_PingService(string serviceName)
		{
			try
			{
				using (ServiceController sc = new ServiceController(serviceName))
				{
					return sc.Status.Equals(ServiceControllerStatus.Running);
				}
			}
			catch(Exception e)
			{
				m_nlog.Error("Ping Service failed.");
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}

			return false;
		}
	}
}
