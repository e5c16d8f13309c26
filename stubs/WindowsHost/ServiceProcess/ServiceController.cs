// Stand-in for the Windows service control manager, reached through System.ServiceProcess.ServiceController, for a
// run under Mono on Linux (Mono's ServiceController throws NotImplementedException there). Written for this project
// from its caller (026 RestarterExecute): only the members it uses. A service is known as on Windows by its key
// HKLM\SYSTEM\CurrentControlSet\Services\<name> in the registry (Mono's: MONO_REGISTRY_PATH), whose ImagePath is the
// service program. This host runs that program under mono-service with the lock file <ImagePath>.lock beside it
// (mono-service -l:<program>.lock -d:. <program>, from the program's folder): Start launches it so, Stop sends
// SIGTERM to the pid in the lock file (mono-service runs OnStop, then removes the lock), and the service is Running
// while the lock file's process lives.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4
	}

	public class ServiceController : IDisposable
	{
		private readonly string m_strServiceName;

		public ServiceController(string name)
		{
			m_strServiceName = name;
		}

		public ServiceControllerStatus Status
		{
			get
			{
				string strLock = m_ImagePath() + ".lock";
				int iPid;
				return File.Exists(strLock) && int.TryParse(File.ReadAllText(strLock).Trim(), out iPid) && Directory.Exists("/proc/" + iPid)
					? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public void Start()
		{
			if (Status == ServiceControllerStatus.Running)
			{
				throw new InvalidOperationException("An instance of the service " + m_strServiceName + " is already running.");
			}
			string strImagePath = m_ImagePath();
			string strProgram = Path.GetFileName(strImagePath);
			// mono-service forks itself into the background and returns at once.
			ProcessStartInfo info = new ProcessStartInfo("mono-service", "-l:" + strProgram + ".lock -d:. " + strProgram);
			info.WorkingDirectory = Path.GetDirectoryName(strImagePath);
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
			}
		}

		public void Stop()
		{
			if (Status != ServiceControllerStatus.Running)
			{
				throw new InvalidOperationException("The service " + m_strServiceName + " has not been started.");
			}
			using (Process process = Process.Start(new ProcessStartInfo("kill", File.ReadAllText(m_ImagePath() + ".lock").Trim()) { UseShellExecute = false }))
			{
				process.WaitForExit();
			}
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			while (Status != desiredStatus)
			{
				Thread.Sleep(250);
			}
		}

		public void Dispose()
		{
		}

		/// <summary>The service's program (ImagePath, quoted on Windows where it holds spaces).</summary>
		private string m_ImagePath()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + m_strServiceName))
			{
				string strImagePath = key == null ? null : key.GetValue("ImagePath") as string;
				if (strImagePath == null)
				{
					throw new InvalidOperationException("Service " + m_strServiceName + " was not found on computer '.'.");
				}
				return strImagePath.Trim('"');
			}
		}
	}
}
