/*
 * Declares the handler signature for wizard page events, which carry WizardPageEventArgs.
 */
namespace WelmeRel.ServerInstall
{
	public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);
}
