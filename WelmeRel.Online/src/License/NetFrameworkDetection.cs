/*
 * Lists installed .NET Framework versions by reading the NDP setup key under HKEY_LOCAL_MACHINE.
 * Each subkey whose name starts with "v" is a version. If it has its own Version value and Install
 * set to "1", it is recorded directly. Otherwise its child subkeys are checked the same way and
 * recorded with the child name as the variant, which is how LicenseManager can drop the Client
 * entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WelmeRel.Online.License
{
	/// <remarks>
	/// Source code: http://support.microsoft.com/kb/318785
	/// </remarks>
	public class NetFrameworkDetection
	{
		//
		// Methods
		//
		public List<NetFrameworkInfo> GetInstalledVersions()
		{
			List<NetFrameworkInfo> versions = new List<NetFrameworkInfo>();

			using (RegistryKey rkRoot = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
			using (RegistryKey rkNetFramework = rkRoot.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
			{
				foreach (string versionType in rkNetFramework.GetSubKeyNames())
				{
					if (versionType.StartsWith("v"))
					{
						RegistryKey rkVersionKey = rkNetFramework.OpenSubKey(versionType);
						string version = Convert.ToString(rkVersionKey.GetValue("Version", ""));
						string install = Convert.ToString(rkVersionKey.GetValue("Install", ""));
						// The "as int?" cast gives null when Release is absent or not stored as an
						// integer.
						int? release = rkVersionKey.GetValue("Release", null) as int?;

						if (version != "" && install == "1")
						{
							versions.Add(new NetFrameworkInfo(versionType, null, version, release));
						}
						else
						{
							foreach (string clientType in rkVersionKey.GetSubKeyNames())
							{
								RegistryKey rkClientKey = rkVersionKey.OpenSubKey(clientType);
								version = Convert.ToString(rkClientKey.GetValue("Version", ""));
								install = Convert.ToString(rkClientKey.GetValue("Install", ""));
								release = rkClientKey.GetValue("Release", null) as int?;

								if (version != "" && install == "1")
									versions.Add(new NetFrameworkInfo(versionType, clientType, version, release));
							}
						}
					} // if (versionType.StartsWith("v"))
				} // foreach
			} // using

			return versions;
		}
	}
}
