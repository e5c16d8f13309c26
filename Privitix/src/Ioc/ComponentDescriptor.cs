using System;
using System.Collections.Generic;

namespace Privitix.Ioc
{
    /// <summary>
    /// Describes one registered component: the name it was registered under (null when it has
    /// none) and the service types it serves.
    /// </summary>
    public class ComponentDescriptor
    {
        private readonly string m_strName;
        private readonly Type[] m_arrServiceTypes;

        public ComponentDescriptor(string strName, IEnumerable<Type> serviceTypes)
        {
            m_strName = strName;
            m_arrServiceTypes = new List<Type>(serviceTypes).ToArray();
        }

        public string Name
        {
            get { return m_strName; }
        }

        public Type[] ServiceTypes
        {
            get { return m_arrServiceTypes; }
        }
    }
}
