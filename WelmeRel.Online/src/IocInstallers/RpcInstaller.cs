/*
 * Registers RpcHandlerFactory as the transient IRpcHandlerFactory implementation; Install ignores
 * the configuration store.
 */
using Privitix.Ioc;
using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.Online.IocInstallers
{
	public class RpcInstaller : IIocInstaller
	{
		#region IIocInstaller implementation

		public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
		{
			container.Register<IRpcHandlerFactory, RpcHandlerFactory>(LifeStyle.Transient);
		}

		#endregion
	}
}
