/*
 * Registers each type that TypeManager reports as loadable in the IoC container as a transient
 * ILoadable keyed by its type name. It then registers an ILoadableFactory whose components are
 * selected by name. Each type is found by loading its assembly by name and resolving the type with
 * throwOnError set.
 */
using System;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Ioc;
using Privitix.Reflection;
using NLog;

namespace Privitix.IocInstallers
{
	public class LoadableInstaller : IIocInstaller
	{
		private Logger _logger = LogManager.GetCurrentClassLogger();

		public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
		{
			// Register all implementors of ILoadable
			TypeManager.FindILoadables().Select(loadableTypeAttributeTuple => loadableTypeAttributeTuple.Key).
				Select(loadableType => new { loadableType.TypeName, loadableType.AssemblyName }).
				Select(tuple => new { tuple.TypeName, tuple.AssemblyName, assembly = System.Reflection.Assembly.Load(tuple.AssemblyName) }).
				Select(tuple => new { tuple.TypeName, type = tuple.assembly.GetType(tuple.TypeName, true) }).
				ForEach(tuple =>
				{
					// Only registration errors are caught and logged here. A failed assembly load
					// or type lookup happens outside this try and propagates out of Install.
					try
					{
						container.Register<ILoadable>(tuple.type, tuple.TypeName, LifeStyle.Transient);
					}
					catch (Exception ex)
					{
						_logger.ErrorException(string.Format("Failed to register {0} within the IIocContainer", tuple.TypeName), ex);
					}
				});

			// ILoadableFactory
			container.RegisterFactory<ILoadableFactory>(typeof(Ioc.FactoryComponentSelectors.FactoryComponentSelectorByName), LifeStyle.Transient);
		}
	}
}
