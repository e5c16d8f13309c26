/*
 * Lists the wizard modes; Install is zero and thus the default value.
 */
namespace WelmeRel.ServerInstall
{
	public enum WizardMode
	{
		Install,
		Uninstall,
		Upgrade
	}
}
