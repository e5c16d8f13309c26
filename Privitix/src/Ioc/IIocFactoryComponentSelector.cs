using System;

using System.Reflection;

namespace Privitix.Ioc
{
    /// <summary>
    /// Used to select a component to create from a factory
    /// </summary>
    public interface IIocFactoryComponentSelector
    {
        /// <summary>
        /// Selects a typed component.
        /// </summary>
        IocTypedFactoryComponent SelectTypedComponent( MethodInfo factoryMethod, Type factoryType, Object[] arguments);
    }
}
