/*
 * Adapts a Windsor container to the IIocContainer abstraction by forwarding every registration,
 * resolution and release call to the wrapped IWindsorContainer. LifeStyle values are translated
 * with ToCastleLifeStyleType, and Privitix interceptors are wrapped in CastleInterceptorAdapter.
 * Named components are stored under a key that ComponentNameFormatter builds from the caller's
 * name and the service type, and named resolution rebuilds that key the same way, so both must
 * match the registration. Interceptors are registered under a type's full name, and components
 * refer to them through the FullName of the types passed as tInterceptors. The typed factory
 * facility is added at construction, before any factory registration can run, and Dispose tears
 * down the wrapped container.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

using Privitix.Functional.Linq;
using Privitix.Ioc;

namespace Privitix.Adapters.Castle.Ioc
{
    /// <summary>
    /// The adapter owns the wrapped container: Dispose disposes it even when the caller supplied
    /// it, so a container passed in ends its life with this adapter.
    /// </summary>
    public class CastleIocContainerAdapter : IIocContainer, IDisposable
    {
        private const LifeStyle DEFAULT_COMPONENT_LIFE_STYLE = LifeStyle.Singleton;
        /// <summary>
        /// Lifestyle used for factories registered with a component selector when the caller gives
        /// none; the factory overloads without a selector or lifestyle leave Windsor's own default
        /// in place instead.
        /// </summary>
        private const LifeStyle DEFAULT_FACTORY_LIFE_STYLE = LifeStyle.Singleton;

        #region Init
        /// <summary>
        /// Exposes the wrapped container for direct Windsor use; the constructor sets it once and
        /// Dispose clears it to null, after which every member that reads it throws
        /// NullReferenceException.
        /// </summary>
        public IWindsorContainer Container
        {
            get;
            private set;
        }

        public CastleIocContainerAdapter()
            : this(new WindsorContainer())
        {
        }

        public CastleIocContainerAdapter(IWindsorContainer container)
        {
            Container = container;
            // The AsFactory registrations below depend on the typed factory facility, so it is
            // added here, ahead of any factory registration.
            Container.AddFacility<TypedFactoryFacility>();
        }
        #endregion

        #region Lifecycle

        public void Release(object instance)
        {
            // Hands the instance back to Windsor so that it can stop tracking it and run the
            // decommission steps that belong to its lifestyle.
            Container.Release(instance);
        }
        #endregion

        #region Interception/Decoration
        public void RegisterInterceptor(IInterceptor interceptor)
        {
            // The given instance is wrapped once and registered as a Windsor interceptor keyed by
            // its runtime type's full name, e.g. MyApp.LoggingInterceptor; components reach it by
            // listing that type in tInterceptors, and all of them share this one wrapper.
            Container.Register(
                Component.For<global::Castle.DynamicProxy.IInterceptor>()
                    .Instance(new CastleInterceptorAdapter(interceptor))
                    .Named(interceptor.GetType().FullName)
            );
        }

        public void RegisterInterceptor<TInterceptor>(LifeStyle lifeStyle)
            where TInterceptor : IInterceptor, new()
        {
            // Windsor builds CastleInterceptorAdapter<TInterceptor> itself with the given
            // lifestyle; the key is TInterceptor's full name, which is what the tInterceptors
            // overloads look up when that type is listed.
            Container.Register(
                Component.For<global::Castle.DynamicProxy.IInterceptor>()
                    .ImplementedBy<CastleInterceptorAdapter<TInterceptor>>()
                            .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
                    .Named(typeof(TInterceptor).FullName)
            );
        }

        public void RegisterInterceptor<TService, TInterceptor>(LifeStyle lifeStyle)
            where TService : class
            where TInterceptor : IInterceptor, new()
        {
            // Same as the previous overload, but keyed by TService's full name instead of
            // TInterceptor's, so a component must list typeof(TService) in tInterceptors to get
            // this interceptor; e.g. RegisterInterceptor<IOrderService, AuditInterceptor> is found
            // through typeof(IOrderService).
            Container.Register(
                Component.For<global::Castle.DynamicProxy.IInterceptor>()
                    .ImplementedBy<CastleInterceptorAdapter<TInterceptor>>()
                            .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
                    .Named(typeof(TService).FullName)
            );
        }
        #endregion

        #region User-defined fctory
        public void RegisterFactory<TService>()
            where TService : class
        {
            // Windsor generates the implementation of the factory interface TService at runtime,
            // so no component type is supplied; with no lifestyle given, Windsor's default of
            // singleton applies.
            Container.Register(
                Component.For<TService>()
                    .AsFactory()
            );
        }

        public void RegisterFactory(Type factoryType)
        {
            Container.Register(
                Component.For(factoryType)
                    .AsFactory()
            );
        }

        public void RegisterFactory<TService>(LifeStyle lifeStyle)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .AsFactory()
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void RegisterFactory(Type factoryType, LifeStyle lifeStyle)
        {
            Container.Register(
                Component.For(factoryType)
                    .AsFactory()
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void RegisterFactory<TService>(Type componentSelectorType)
            where TService : class
        {
            // Delegates with DEFAULT_FACTORY_LIFE_STYLE, so a selector-based factory is a
            // singleton unless the caller gives a lifestyle.
            RegisterFactory<TService>(componentSelectorType, DEFAULT_FACTORY_LIFE_STYLE);
        }

        public void RegisterFactory(Type factoryType, Type componentSelectorType)
        {
            RegisterFactory(factoryType, componentSelectorType, DEFAULT_FACTORY_LIFE_STYLE);
        }

        public void RegisterFactory<TService>(Type componentSelectorType, LifeStyle lifeStyle)
            where TService : class
        {
            // The selector is obtained by Resolve rather than constructed here, so it must already
            // be registered in the container; resolving an unregistered type throws from Windsor
            // before the checks below run.
            IIocFactoryComponentSelector iocComponentSelector = Container.Resolve(componentSelectorType) as IIocFactoryComponentSelector;

            // Two checks run in order: the resolved object must implement the Privitix selector
            // interface, then Castle's ITypedFactoryComponentSelector as well; failing either
            // throws ArgumentException before anything is registered.
            if(iocComponentSelector is null) throw new ArgumentException("Resolved selector does not implement " + typeof(IIocFactoryComponentSelector) + " base type.");

            ITypedFactoryComponentSelector castleComponentSelector = iocComponentSelector as ITypedFactoryComponentSelector;

            if(castleComponentSelector is null) throw new ArgumentException("Resolved selector is not a Castle component selector.");

            // The lambda captures castleComponentSelector, so every call on the generated factory
            // goes through that one object to choose which component to resolve.
            Container.Register(
                Component.For<TService>()
                    .AsFactory(c => c.SelectedWith(castleComponentSelector))
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );

            // Release pairs with the Resolve above; the factory registration keeps its captured
            // reference to the same object after this call.
            Container.Release(iocComponentSelector);
        }

        public void RegisterFactory(Type factoryType, Type componentSelectorType, LifeStyle lifeStyle)
        {
            // Same flow as the generic overload: resolve the selector, require both selector
            // interfaces, register factoryType with it, then release the resolved selector.
            IIocFactoryComponentSelector iocComponentSelector = Container.Resolve(componentSelectorType) as IIocFactoryComponentSelector;

            if(iocComponentSelector is null) throw new ArgumentException("Resolved selector does not implement " + typeof(IIocFactoryComponentSelector) + " base type.");

            ITypedFactoryComponentSelector castleComponentSelector = iocComponentSelector as ITypedFactoryComponentSelector;

            if(castleComponentSelector is null) throw new ArgumentException("Resolved selector is not a Castle component selector.");

            Container.Register(
                Component.For(factoryType)
                    .AsFactory(c => c.SelectedWith(castleComponentSelector))
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );

            Container.Release(iocComponentSelector);
        }
        #endregion

        #region Registration - Existing Instance
        public void Register<TService>(TService instance)
            where TService : class
        {
            // Windsor takes the caller's object as already built and returns it for every Resolve
            // of TService, so no lifestyle is applied.
            Container.Register(
                Component.For<TService>()
                    .Instance(instance)
            );
        }

        public void Register<TService>(TService instance, string name)
            where TService : class
        {
            // The stored key is built from name and typeof(TService), so Resolve<TService>(name)
            // finds it only when asked with that same service type.
            Container.Register(
                Component.For<TService>()
                    .Instance(instance)
                    .Named(m_buildRegisteredName(name, typeof(TService)))
            );
        }

        public void Register(Type serviceType, object instance)
        {
            Container.Register(
                Component.For(serviceType)
                    .Instance(instance)
            );
        }

        public void Register(Type serviceType, object instance, string name)
        {
            Container.Register(
                Component.For(serviceType)
                    .Instance(instance)
                    .Named(m_buildRegisteredName(name, serviceType))
            );
        }

        /// <summary>
        /// One component exposes all the listed services, so resolving any of them yields this same
        /// instance.
        /// </summary>
        public void Register(IEnumerable<Type> serviceTypes, object instance)
        {
            Container.Register(
                Component.For(serviceTypes)
                    .Instance(instance)
            );
        }
        #endregion

        #region Registration - Self
        public void Register<TService>(LifeStyle lifeStyle)
            where TService : class
        {
            // Self-registration: with no ImplementedBy, TService is both service and
            // implementation, so Windsor must be able to construct it.
            Container.Register(
                Component.For<TService>()
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, LifeStyle lifeStyle)
        {
            Container.Register(
                Component.For(serviceType)
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(string name, LifeStyle lifeStyle)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, string name, LifeStyle lifeStyle)
        {
            Container.Register(
                Component.For(serviceType)
                    .Named(m_buildRegisteredName(name, serviceType))
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(TService instance, params Type[] tInterceptors)
            where TService : class
        {
            // Each interceptor type becomes its FullName, which matches the keys
            // RegisterInterceptor uses; e.g. typeof(MyApp.AuditInterceptor) becomes the key
            // MyApp.AuditInterceptor.
            Container.Register(
                Component.For<TService>()
                    .Instance(instance)
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
            );
        }

        public void Register<TService>(TService instance, string name, params Type[] tInterceptors)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .Instance(instance)
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
            );
        }

        public void Register<TService>(LifeStyle lifeStyle, params Type[] tInterceptors)
            where TService : class
        {
            // The interceptor keys here are only names; the matching interceptors come from
            // separate RegisterInterceptor calls.
            Container.Register(
                Component.For<TService>()
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, LifeStyle lifeStyle, params Type[] tInterceptors)
        {
            Container.Register(
                Component.For(serviceType)
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(string name, LifeStyle lifeStyle, params Type[] tInterceptors)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, string name, LifeStyle lifeStyle, params Type[] tInterceptors)
        {
            Container.Register(
                Component.For(serviceType)
                    .Named(m_buildRegisteredName(name, serviceType))
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                    .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }
        #endregion

        #region Registration - Type
        public void Register<TService, TComponent>(LifeStyle lifeStyle)
            where TService : class
            where TComponent : TService
        {
            // The generic constraint checks at compile time that TComponent implements TService;
            // the Type-based overloads below have no such compile-time check.
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy<TComponent>()
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(Type componentType, LifeStyle lifeStyle)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy(componentType)
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, Type componentType, LifeStyle lifeStyle)
        {
            Container.Register(
                Component.For(serviceType)
                    .ImplementedBy(componentType)
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        /// <summary>
        /// Multi-service registration: Windsor creates one component whose instances, under the
        /// given lifestyle, serve every type in serviceTypes.
        /// </summary>
        public void Register(IEnumerable<Type> serviceTypes, Type componentType, LifeStyle lifeStyle)
        {
            Container.Register(
                Component.For(serviceTypes)
                    .ImplementedBy(componentType)
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService, TComponent>(string name, LifeStyle lifeStyle)
            where TService : class
            where TComponent : TService
        {
            // The key combines name with TService only, not TComponent, so two implementations of
            // the same service registered under one name produce the same key.
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy<TComponent>()
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(Type componentType, string name, LifeStyle lifeStyle)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy(componentType)
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, Type componentType, string name, LifeStyle lifeStyle)
        {
            Container.Register(
                Component.For(serviceType)
                    .ImplementedBy(componentType)
                    .Named(m_buildRegisteredName(name, serviceType))
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService, TComponent>(LifeStyle lifeStyle, params Type[] tInterceptors)
            where TService : class
            where TComponent : TService
        {
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy<TComponent>()
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(Type componentType, LifeStyle lifeStyle, params Type[] tInterceptors)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy(componentType)
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, Type componentType, LifeStyle lifeStyle, params Type[] tInterceptors)
        {
            Container.Register(
                Component.For(serviceType)
                    .ImplementedBy(componentType)
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        /// <summary>
        /// Combines multi-service exposure with interceptors, so every service exposed by the
        /// single component goes through the listed interceptors.
        /// </summary>
        public void Register(IEnumerable<Type> serviceTypes, Type componentType, LifeStyle lifeStyle, params Type[] tInterceptors)
        {
            Container.Register(
                Component.For(serviceTypes)
                    .ImplementedBy(componentType)
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService, TComponent>(string name, LifeStyle lifeStyle, params Type[] tInterceptors)
            where TService : class
            where TComponent : TService
        {
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy<TComponent>()
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register<TService>(Type componentType, string name, LifeStyle lifeStyle, params Type[] tInterceptors)
            where TService : class
        {
            Container.Register(
                Component.For<TService>()
                    .ImplementedBy(componentType)
                    .Named(m_buildRegisteredName(name, typeof(TService)))
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }

        public void Register(Type serviceType, Type componentType, string name, LifeStyle lifeStyle, params Type[] tInterceptors)
        {
            Container.Register(
                Component.For(serviceType)
                    .ImplementedBy(componentType)
                    .Named(m_buildRegisteredName(name, serviceType))
                    .Interceptors(
                        tInterceptors.Select(type => type.FullName).ToArray()
                    )
                        .LifeStyle.Is(lifeStyle.ToCastleLifeStyleType())
            );
        }
        #endregion

        #region Resolution
        public TService Resolve<TService>()
            where TService : class
        {
            // Resolves by service type alone; when several components expose TService, Windsor
            // returns its default component, by default the first one registered.
            return Container.Resolve<TService>();
        }

        public object Resolve(Type serviceType)
        {
            return Container.Resolve(serviceType);
        }

        public TService Resolve<TService>(string name)
            where TService : class
        {
            // Named lookup rebuilds the key from name and TService; e.g. name "primary" with
            // ILogger yields the same key that Register<ILogger>(..., "primary", ...) stored.
            return Container.Resolve<TService>(m_buildRegisteredName(name, typeof(TService)));
        }

        public object Resolve(Type serviceType, string name)
        {
            // The built key selects the component, and serviceType types the result.
            return Container.Resolve(m_buildRegisteredName(name, serviceType), serviceType);
        }

        /// <summary>
        /// The arguments are handed to Windsor as named arguments.
        /// </summary>
        public TService Resolve<TService>(IDictionary<string, object> arguments)
            where TService : class
        {
            return Container.Resolve<TService>(global::Castle.MicroKernel.Arguments.FromNamed(arguments));
        }

        public object Resolve(Type serviceType, IDictionary<string, object> arguments)
        {
            return Container.Resolve(serviceType, global::Castle.MicroKernel.Arguments.FromNamed(arguments));
        }

        public TService Resolve<TService>(string name, IDictionary<string, object> arguments)
            where TService : class
        {
            // Combines keyed lookup with named arguments, so each dictionary entry is matched by
            // name against the selected component's dependencies.
            return Container.Resolve<TService>(m_buildRegisteredName(name, typeof(TService)), global::Castle.MicroKernel.Arguments.FromNamed(arguments));
        }

        /// <summary>
        /// Key first, then type, then arguments, matching Windsor's overload order.
        /// </summary>
        public object Resolve(Type serviceType, string name, IDictionary<string, object> arguments)
        {
            return Container.Resolve(m_buildRegisteredName(name, serviceType), serviceType, global::Castle.MicroKernel.Arguments.FromNamed(arguments));
        }

        public IEnumerable<TService> ResolveAll<TService>()
        {
            // Windsor resolves every component that exposes TService and returns them together.
            return Container.ResolveAll<TService>();
        }

        public IEnumerable<object> ResolveAll(Type serviceType)
        {
            // Windsor's non-generic ResolveAll returns an untyped Array, and Cast<object> exposes
            // it as IEnumerable<object>.
            return Container.ResolveAll(serviceType).Cast<object>();
        }
        #endregion

        #region Relfection
        public IEnumerable<string> GetComponentNamesByService<TService>()
        {
            return GetComponentNamesByService(typeof(TService));
        }

        public IEnumerable<string> GetComponentNamesByService(Type serviceType)
        {
            // The stored key of each handler is passed through m_extractName, which asks
            // ComponentNameFormatter to take the name part out of it.
            return m_getRegisteredNamesByService(serviceType).Select(registeredName => m_extractName(registeredName)).ToArray();
        }

        public IEnumerable<ComponentDescriptor> GetComponentDescriptorsByService(Type serviceType)
        {
            // Unlike the name listing, the full stored key goes to ToComponentDescriptor, so each
            // descriptor is built from the whole registered name.
            return m_getRegisteredNamesByService(serviceType).Select(registeredName => registeredName.ToComponentDescriptor()).ToArray();
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does any work: the wrapped container is disposed and the property
        /// is cleared, so a second Dispose finds null and returns without disposing again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Container != null)
                {
                    Container.Dispose();
                    Container = null;
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Every registration and lookup that takes a name goes through this helper, so the key
        /// format lives in ComponentNameFormatter alone.
        /// </summary>
        private static string m_buildRegisteredName(string name, Type serviceType)
        {
            return ComponentNameFormatter.ToRegisteredName(name, serviceType);
        }

        private static string m_buildRegisteredName(string name, IEnumerable<Type> serviceTypes)
        {
            return ComponentNameFormatter.ToRegisteredName(name, serviceTypes);
        }

        private static string m_extractName(string registeredName)
        {
            return ComponentNameFormatter.ExtractNameFromRegisteredName(registeredName);
        }

        private IEnumerable<string> m_getRegisteredNamesByService(Type serviceType)
        {
            // GetHandlers returns a handler for each component exposing serviceType;
            // ComponentModel.Name is the key it was registered under, either built by the
            // formatter or assigned by Windsor for unnamed registrations.
            return Container.Kernel.GetHandlers(serviceType).Select(h => h.ComponentModel.Name);
        }
        #endregion
    }
}
