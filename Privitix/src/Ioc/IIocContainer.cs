/*
 * Contract of the container. Components are registered under one or more service types, optionally
 * with a name, a lifestyle and interceptor types, then resolved singly or all together and
 * released. Factories are registered by type with an optional component selector type and
 * lifestyle. Each generic overload mirrors a Type-based one; the generic forms take the service as
 * a type argument and, except ResolveAll and GetComponentNamesByService, require it to be a
 * reference type.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Ioc
{
    /// <summary>
    /// Container where services, factories and interceptors are registered and resolved.
    /// </summary>
    public interface IIocContainer
    {
        /// <summary>
        /// Counterpart of Resolve for handing an instance back to the container.
        /// </summary>
        void Release(object instance);

        /// <summary>
        /// The first overload registers an interceptor object that is already built. The generic
        /// overloads name the interceptor type, which must have a public parameterless constructor,
        /// and the last one ties it to a single service type.
        /// </summary>
        void RegisterInterceptor(IInterceptor interceptor);
        void RegisterInterceptor<TInterceptor>(LifeStyle lifeStyle) where TInterceptor : IInterceptor, new();
        void RegisterInterceptor<TService, TInterceptor>(LifeStyle lifeStyle) where TService : class where TInterceptor : IInterceptor, new();

        /// <summary>
        /// Factory registrations take the factory type, optionally a component selector type and a
        /// lifestyle. Overloads without a lifestyle pass none.
        /// </summary>
        void RegisterFactory<TService>() where TService : class;
        void RegisterFactory(Type factoryType);
        void RegisterFactory<TService>(LifeStyle lifeStyle) where TService : class;
        void RegisterFactory(Type factoryType, LifeStyle lifeStyle);
        void RegisterFactory<TService>(Type componentSelectorType) where TService : class;
        void RegisterFactory(Type factoryType, Type componentSelectorType);
        void RegisterFactory<TService>(Type componentSelectorType, LifeStyle lifeStyle) where TService : class;
        void RegisterFactory(Type factoryType, Type componentSelectorType, LifeStyle lifeStyle);

        /// <summary>
        /// Instance registrations hand the container an object that is already built, so these
        /// overloads take no lifestyle. A string name may be added.
        /// </summary>
        void Register<TService>(TService instance) where TService : class;
        void Register<TService>(TService instance, string name) where TService : class;
        void Register(Type serviceType, object instance);
        void Register(Type serviceType, object instance, string name);
        /// <summary>
        /// Registers one instance under several service types at once.
        /// </summary>
        void Register(IEnumerable<Type> serviceTypes, object instance);
        /// <summary>
        /// No component type is given here, so the service type itself is the one registered, with
        /// the given lifestyle.
        /// </summary>
        void Register<TService>(LifeStyle lifeStyle) where TService : class;
        void Register(Type serviceType, LifeStyle lifeStyle);
        void Register<TService>(string name, LifeStyle lifeStyle) where TService : class;
        void Register(Type serviceType, string name, LifeStyle lifeStyle);
        /// <summary>
        /// The params array lets interceptor types follow as separate arguments. Under C# overload
        /// rules, a call that passes no interceptor types binds to the matching overload without
        /// params.
        /// </summary>
        void Register<TService>(TService instance, params Type[] tInterceptors) where TService : class;
        void Register<TService>(TService instance, string name, params Type[] tInterceptors) where TService : class;
        void Register<TService>(LifeStyle lifeStyle, params Type[] tInterceptors) where TService : class;
        void Register(Type serviceType, LifeStyle lifeStyle, params Type[] tInterceptors);
        void Register<TService>(string name, LifeStyle lifeStyle, params Type[] tInterceptors) where TService : class;
        void Register(Type serviceType, string name, LifeStyle lifeStyle, params Type[] tInterceptors);
        /// <summary>
        /// TComponent must derive from or implement TService. The Type-based forms below cannot
        /// check this at compile time.
        /// </summary>
        void Register<TService, TComponent>(LifeStyle lifeStyle) where TService : class where TComponent : TService;
        void Register<TService>(Type componentType, LifeStyle lifeStyle) where TService : class;
        void Register(Type serviceType, Type componentType, LifeStyle lifeStyle);
        /// <summary>
        /// Registers one component type under several service types.
        /// </summary>
        void Register(IEnumerable<Type> serviceTypes, Type componentType, LifeStyle lifeStyle);
        void Register<TService, TComponent>(string name, LifeStyle lifeStyle) where TService : class where TComponent : TService;
        void Register<TService>(Type componentType, string name, LifeStyle lifeStyle) where TService : class;
        void Register(Type serviceType, Type componentType, string name, LifeStyle lifeStyle);
        void Register<TService, TComponent>(LifeStyle lifeStyle, params Type[] tInterceptors) where TService : class where TComponent : TService;
        void Register<TService>(Type componentType, LifeStyle lifeStyle, params Type[] tInterceptors) where TService : class;
        void Register(Type serviceType, Type componentType, LifeStyle lifeStyle, params Type[] tInterceptors);
        void Register(IEnumerable<Type> serviceTypes, Type componentType, LifeStyle lifeStyle, params Type[] tInterceptors);
        void Register<TService, TComponent>(string name, LifeStyle lifeStyle, params Type[] tInterceptors) where TService : class where TComponent : TService;
        void Register<TService>(Type componentType, string name, LifeStyle lifeStyle, params Type[] tInterceptors) where TService : class;
        void Register(Type serviceType, Type componentType, string name, LifeStyle lifeStyle, params Type[] tInterceptors);

        /// <summary>
        /// Resolution by service type, optionally by name and with arguments keyed by string.
        /// </summary>
        TService Resolve<TService>() where TService : class;
        object Resolve(Type serviceType);
        TService Resolve<TService>(string name) where TService : class;
        object Resolve(Type serviceType, string name);
        TService Resolve<TService>(IDictionary<string, object> arguments) where TService : class;
        object Resolve(Type serviceType, IDictionary<string, object> arguments);
        TService Resolve<TService>(string name, IDictionary<string, object> arguments) where TService : class;
        object Resolve(Type serviceType, string name, IDictionary<string, object> arguments);

        /// <summary>
        /// Returns an enumeration rather than one instance. The generic form has no class
        /// constraint, unlike Resolve&lt;TService&gt;.
        /// </summary>
        IEnumerable<TService> ResolveAll<TService>();
        IEnumerable<object> ResolveAll(Type serviceType);

        /// <summary>
        /// Reports component names or descriptors registered for a service type.
        /// </summary>
        IEnumerable<string> GetComponentNamesByService<TService>();
        IEnumerable<string> GetComponentNamesByService(Type serviceType);
        IEnumerable<ComponentDescriptor> GetComponentDescriptorsByService(Type tService);
    }
}
