using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Privitix.Restarter.Client;
using Xunit;

namespace Privitix.Tests
{
	public class SysMonitorServiceTests
	{
		/// <summary>
		/// The SysMonitor service, started by mono-service as its README command starts it, takes the restarter
		/// client's commands on TCP 11300: a ping of the restarter is answered OK, the status of the gateway service
		/// (SiteAdmin's IsServiceRunning) gets an answer, Error where the service is not registered on this host (no
		/// registry of the Windows host stand-in is given: its service control manager does not know the service).
		/// </summary>
		[Fact]
		public void RestarterListenerAnswersTheClient()
		{
			string strLock = Path.Combine(Path.GetTempPath(), "sysmon-test-" + Guid.NewGuid().ToString("N") + ".lock");
			Process.Start(new ProcessStartInfo("mono-service", "-l:" + strLock + " -d:" + AppDomain.CurrentDomain.BaseDirectory +
				" Privitix.SysMonitor.Service.exe") { UseShellExecute = false }).WaitForExit();
			try
			{
				RestarterClient client = new RestarterClient(10000, "127.0.0.1");
				RestarterResponse ping = null;
				for (int i = 0; i < 40 && ping == null; i++)
				{
					try
					{
						ping = client.SendCommand(new RestarterCommand(RestarterAction.PING, RestarterTarget.SERVICE_MANAGER, null, null));
					}
					catch (SocketException)
					{
						Thread.Sleep(500);
					}
				}
				Assert.Equal(RestarterStatus.OK, ping.Status);
				RestarterCommand status = new RestarterCommand(RestarterAction.Status, RestarterTarget.Service, "Privitix NMEA Service", null);
				Assert.Equal(RestarterStatus.Error, client.SendCommand(status).Status);
			}
			finally
			{
				Process.Start("kill", File.ReadAllText(strLock).Trim()).WaitForExit();
			}
		}
	}
}
