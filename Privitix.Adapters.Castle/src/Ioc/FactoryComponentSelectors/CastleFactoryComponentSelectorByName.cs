using System;
using System.Reflection;

using Castle.Facilities.TypedFactory;
using Castle.MicroKernel;
using Privitix.Ioc;
using Privitix.Ioc.FactoryComponentSelectors;

namespace Privitix.Adapters.Castle.Ioc.FactoryComponentSelectors
{
    /// <summary>
    /// FactoryComponentSelectorByName as Castle's typed factory selector. The container setup
    /// registers it as the component for FactoryComponentSelectorByName, so factories registered
    /// with that selector type get this one. The chosen name is turned into the key the adapter
    /// registered the component under (name and service type); a name that is not registered is
    /// not resolved by type instead.
    /// </summary>
    public class CastleFactoryComponentSelectorByName : FactoryComponentSelectorByName, ITypedFactoryComponentSelector
    {
        public Func<IKernelInternal, IReleasePolicy, object> SelectComponent(MethodInfo method, Type type, object[] arguments)
        {
            IocTypedFactoryComponent component = SelectTypedComponent(method, type, arguments);

            string strRegisteredName = null;
            if (component.ComponentName != null)
                strRegisteredName = ComponentNameFormatter.ToRegisteredName(component.ComponentName, component.ComponentType);

            Arguments args = null;
            if (component.Arguments != null && component.Arguments.Count > 0)
                args = Arguments.FromNamed(component.Arguments);

            return new TypedFactoryComponentResolver(strRegisteredName, component.ComponentType, args, false, GetType()).Resolve;
        }
    }
}
