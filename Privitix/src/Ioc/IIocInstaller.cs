/*
 * Install receives the container and a configuration store to work with.
 */
namespace Privitix.Ioc
{
	public interface IIocInstaller
	{
		void Install(IIocContainer container, IIocConfigurationStore configurationStore);
	}
}
