/*
 * Names three services; the members take implicit values zero, one and two.
 */
namespace WelmeRel.ServerInstall
{
	public enum PrivitixServices
	{
		PrivitixNMEA,
		PrivitixMonitor,
		PrivitixIISExpress
	}
}
