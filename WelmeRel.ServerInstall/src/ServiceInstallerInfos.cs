/*
 * Declares the handler signature for service-installing events, which carry
 * ServiceInstalingEventArgs.
 */
namespace WelmeRel.ServerInstall
{
	public delegate void ServiceInstallerEventHandler(object sender, ServiceInstalingEventArgs e);
}
