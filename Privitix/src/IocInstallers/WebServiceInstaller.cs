/*
 * Registers the open generic IServiceFacadeFactory<> as a transient factory in the IoC container.
 */
using Privitix.DAO;
using Privitix.Ioc;

namespace Privitix.IocInstallers
{
	public class WebServiceInstaller : IIocInstaller
	{
		public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
		{
			container.RegisterFactory(typeof(Web.Services.IServiceFacadeFactory<>), LifeStyle.Transient);
		}
	}
}
