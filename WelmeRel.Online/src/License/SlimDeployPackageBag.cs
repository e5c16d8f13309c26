/*
 * Read-only record of one installed deploy package. It is filled from a deploy_package row and
 * sent as a lic_deploy_package row.
 */
using System;

namespace WelmeRel.Online.License
{
	public class SlimDeployPackageBag
	{
		public string Name { get; private set; }
		public string Namespace { get; private set; }
		public string Category { get; private set; }
		public Version Version { get; private set; }

		public SlimDeployPackageBag(string strName, string strNamespace, string strCategory, Version version)
		{
			Name = strName;
			Namespace = strNamespace;
			Category = strCategory;
			Version = version;
		}
	}
}
