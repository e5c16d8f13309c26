// Stand-in for the Windows service control manager, reached through System.ServiceProcess.ServiceController, for a
// run under Mono on Linux (Mono's ServiceController throws NotImplementedException there). Written for this project
// from its caller (026 RestarterExecute): only the members it uses. A service is known as on Windows by its key
// HKLM\SYSTEM\CurrentControlSet\Services\<name> in the registry (Mono's: MONO_REGISTRY_PATH), whose ImagePath is the
// service program. This host runs that program under mono-service with the lock file <ImagePath>.lock beside it
// (mono-service -l:<program>.lock -d:. <program>, from the program's folder): Start launches it so, Stop sends
// SIGTERM to the pid in the lock file (mono-service runs OnStop, then removes the lock), and the service is Running
// while the lock file's process lives. After Start, until the lock is written, it is StartPending while the
// mono-service process that Start launched (its lock argument, in the program's folder) lives, Stopped once that
// process is gone without a lock (the program did not start). Status is read anew on each get.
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
		StartPending = 2,
		Running = 4
	}

	public class ServiceController : IDisposable
	{
		private readonly string m_strServiceName;
		private bool m_bStarted;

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
				if (File.Exists(strLock) && int.TryParse(File.ReadAllText(strLock).Trim(), out iPid) && Directory.Exists("/proc/" + iPid))
					return ServiceControllerStatus.Running;
				return m_bStarted && m_StartingProcessLives() ? ServiceControllerStatus.StartPending : ServiceControllerStatus.Stopped;
			}
		}

		/// <summary>Status is read anew on each get, so there is nothing cached to drop.</summary>
		public void Refresh()
		{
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
			m_bStarted = true;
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

		/// <summary>
		/// Whether a mono-service process with this service's lock argument lives in the program's folder (the one Start
		/// launched, before it writes its lock).
		/// </summary>
		private bool m_StartingProcessLives()
		{
			string strImagePath = m_ImagePath();
			string strLockArgument = "-l:" + Path.GetFileName(strImagePath) + ".lock";
			byte[] abCwd = new byte[4096];
			foreach (string strProc in Directory.GetDirectories("/proc"))
			{
				try
				{
					string[] astrArguments = File.ReadAllText(strProc + "/cmdline").Split('\0');
					int iLength = Array.IndexOf(astrArguments, strLockArgument) < 0 ? -1 : readlink(strProc + "/cwd", abCwd, abCwd.Length);
					if (iLength > 0 && System.Text.Encoding.UTF8.GetString(abCwd, 0, iLength) == Path.GetDirectoryName(strImagePath))
						return true;
				}
				catch (Exception)
				{
					// not a process, or gone meanwhile
				}
			}
			return false;
		}

		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		private static extern int readlink(string strPath, byte[] abBuffer, int iSize);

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
