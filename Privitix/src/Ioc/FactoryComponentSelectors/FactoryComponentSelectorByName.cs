using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privitix.Ioc.FactoryComponentSelectors
{
    /// <summary>
    /// Selects the component by the ComponentNameWrapper among the factory method's arguments,
    /// for the service type the method returns. Without such an argument the component is resolved
    /// by type. The other arguments are passed on by parameter name.
    /// </summary>
    public class FactoryComponentSelectorByName : IIocFactoryComponentSelector
    {
        public virtual IocTypedFactoryComponent SelectTypedComponent(MethodInfo factoryMethod, Type factoryType, Object[] arguments)
        {
            string strComponentName = null;
            Dictionary<string, object> dicArguments = new Dictionary<string, object>();
            ParameterInfo[] parameters = factoryMethod.GetParameters();

            for (int i = 0; arguments != null && i < arguments.Length; ++i)
            {
                ComponentNameWrapper componentName = arguments[i] as ComponentNameWrapper;
                if (componentName != null && strComponentName == null)
                {
                    strComponentName = componentName.Name;
                }
                else if (i < parameters.Length)
                {
                    dicArguments[parameters[i].Name] = arguments[i];
                }
            }

            return new IocTypedFactoryComponent(strComponentName, factoryMethod.ReturnType, dicArguments);
        }
    }
}
