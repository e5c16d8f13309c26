namespace WelmeRel.Deploy
{
	/// <summary>
	/// Installation status.
	/// </summary>
	public enum InstallStatus
	{
		/// <summary>
		/// The first member has value zero, so a default-initialised status reads as Uninstalled.
		/// </summary>
		Uninstalled,

		Installed,

		Upgrading,

		Installing,

		Uninstalling
	}
}
