using System;
using System.Collections.Generic;
using System.Text;

using Privitix.Ioc;

namespace Privitix.Adapters.Castle.Ioc
{
    /// <summary>
    /// Builds the key a named component is stored under in Windsor: the name, then '@', then the
    /// assembly-qualified names of its service types joined by '|'. So one name can be used for
    /// several service types, and the name and the types can be read back from the key.
    /// </summary>
    public static class ComponentNameFormatter
    {
        private const char NAME_SEPARATOR = '@';
        private const char SERVICE_SEPARATOR = '|';

        public static string ToRegisteredName(string name, Type serviceType)
        {
            return ToRegisteredName(name, new Type[] { serviceType });
        }

        public static string ToRegisteredName(string name, IEnumerable<Type> serviceTypes)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            StringBuilder sb = new StringBuilder(name);
            sb.Append(NAME_SEPARATOR);
            bool bFirst = true;
            foreach (Type serviceType in serviceTypes)
            {
                if (!bFirst)
                    sb.Append(SERVICE_SEPARATOR);
                sb.Append(serviceType.AssemblyQualifiedName);
                bFirst = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// The name part of a key built by ToRegisteredName. A key Windsor made up itself (a
        /// component registered without a name) is returned as it is.
        /// </summary>
        public static string ExtractNameFromRegisteredName(string registeredName)
        {
            int iPos = registeredName.LastIndexOf(NAME_SEPARATOR);
            if (iPos < 0)
                return registeredName;
            return registeredName.Substring(0, iPos);
        }

        /// <summary>
        /// The name and the service types of a key built by ToRegisteredName. A key Windsor made up
        /// itself gives a descriptor with no name and no service types.
        /// </summary>
        public static ComponentDescriptor ToComponentDescriptor(this string registeredName)
        {
            int iPos = registeredName.LastIndexOf(NAME_SEPARATOR);
            if (iPos < 0)
                return new ComponentDescriptor(null, new Type[0]);

            List<Type> lstServiceTypes = new List<Type>();
            foreach (string strTypeName in registeredName.Substring(iPos + 1).Split(SERVICE_SEPARATOR))
            {
                if (strTypeName.Length > 0)
                    lstServiceTypes.Add(Type.GetType(strTypeName, true));
            }
            return new ComponentDescriptor(registeredName.Substring(0, iPos), lstServiceTypes);
        }
    }
}
