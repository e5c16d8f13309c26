/*
 * Creates and releases RPC HTTP handlers by namespace, resolving the handler type and delegating
 * construction and release to an injected loadable factory.
 */
using Privitix.Ioc;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Http.Rpc
{
	public class RpcHandlerFactory : IRpcHandlerFactory
	{
		private readonly ILoadableFactory m_loadableFactory;
		
		public RpcHandlerFactory( ILoadableFactory loadableFactory )
		{
			m_loadableFactory = loadableFactory;
		}
		
		public  GenericHttpHandler Create(string strNamespace)
		{
			try
			{
				ComponentNameWrapper cnw = new ComponentNameWrapper(HandlerFactory.GetHandlerInfo(strNamespace).Reflector.ReflectingType);
				return m_loadableFactory.Create(cnw) as GenericHttpHandler;
			}
			catch (System.Exception) { throw new RpcRuntimeException("RpcHandler for Namespace: " + strNamespace + " was not found"); }
		}
		
		public void Release(GenericHttpHandler instance)
		{
			// A null instance is ignored.
			if(instance == null) return;
			m_loadableFactory.Release(instance);
		}
	}
}
