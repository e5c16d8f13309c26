// Stand-in for CSharp411.OSInfo, a public code snippet that names the running Windows version; written for this
// project from its caller (078 WelmeRel.ServerInstall, which logs the values and refuses Windows versions up to
// 5.x). Name and Edition come from the registry where there is one (Windows NT CurrentVersion), else from
// Environment.OSVersion. Compiled into WelmeRel.ServerInstall by its project file.
using System;
using Microsoft.Win32;

namespace CSharp411
{
	public static class OSInfo
	{
		/// <summary>
		/// The version of the operating system.
		/// </summary>
		public static Version Version
		{
			get { return Environment.OSVersion.Version; }
		}

		public static string VersionString
		{
			get { return Environment.OSVersion.Version.ToString(); }
		}

		/// <summary>
		/// E.g. "Windows Server 2012 R2 Standard"; the platform name where the registry has none.
		/// </summary>
		public static string Name
		{
			get
			{
				string strName = m_ReadCurrentVersion("ProductName");
				return strName ?? Environment.OSVersion.Platform.ToString();
			}
		}

		/// <summary>
		/// E.g. "ServerStandard" or "Professional"; the service pack text where the registry has none.
		/// </summary>
		public static string Edition
		{
			get
			{
				string strEdition = m_ReadCurrentVersion("EditionID");
				return strEdition ?? Environment.OSVersion.ServicePack;
			}
		}

		private static string m_ReadCurrentVersion(string strValueName)
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					return key == null ? null : key.GetValue(strValueName) as string;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
