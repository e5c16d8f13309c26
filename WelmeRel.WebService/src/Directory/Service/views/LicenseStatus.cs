/*
 * Serializes as licenseStatus the server-wide licence limit and usage, together with a list of
 * per-application ApplicationLicenseStatus entries.
 */
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Directory.Service.views
{
	[Serialize("licenseStatus")]
	public class LicenseStatus
	{

		[Serialize]
		public int ServerLicenseLimit { get; set; }

		[Serialize]
		public int ServerLicenseUsed { get; set; }

		[Serialize]
		public IEnumerable<ApplicationLicenseStatus> Applications { get; set; }
	}
}
