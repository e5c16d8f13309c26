using System;
using System.Collections.Generic;

namespace Privitix.Ioc
{
    /// <summary>
    /// What a factory component selector picked for one factory call: the component name (null to
    /// resolve by type alone), the service type to resolve, and constructor arguments by name.
    /// </summary>
    public class IocTypedFactoryComponent
    {
        private readonly string m_strComponentName;
        private readonly Type m_typeComponent;
        private readonly IDictionary<string, object> m_dicArguments;

        public IocTypedFactoryComponent(string strComponentName, Type typeComponent, IDictionary<string, object> dicArguments)
        {
            m_strComponentName = strComponentName;
            m_typeComponent = typeComponent;
            m_dicArguments = dicArguments;
        }

        public string ComponentName
        {
            get { return m_strComponentName; }
        }

        public Type ComponentType
        {
            get { return m_typeComponent; }
        }

        public IDictionary<string, object> Arguments
        {
            get { return m_dicArguments; }
        }
    }
}
