using System;
using System.Globalization;
using System.Reflection;

namespace Privitix.Text
{
    /// <summary>
    /// Resolves template variables to the public instance properties of an object, matching the
    /// variable name to the property name without regard to case: [CITYNAME] reads CityName.
    /// Values are written with the invariant culture; a null value gives empty text.
    /// </summary>
    public class ObjectPropertyResolver : IVariableResolver
    {
        private readonly object m_obj;

        public ObjectPropertyResolver(object obj)
        {
            if (obj == null) throw new ArgumentNullException("obj", "obj is null.");
            m_obj = obj;
        }

        public TemplateVariable this[string key]
        {
            get
            {
                PropertyInfo pi = m_GetProperty(key);
                if (pi == null)
                    throw new System.Collections.Generic.KeyNotFoundException(key);
                object value = pi.GetValue(m_obj, null);
                return new TemplateVariable(key, Convert.ToString(value, CultureInfo.InvariantCulture), pi.PropertyType);
            }
        }

        public bool ContainsKey(string key)
        {
            return m_GetProperty(key) != null;
        }

        /// <summary>
        /// A readable, non-indexed public instance property with that name, or null.
        /// </summary>
        private PropertyInfo m_GetProperty(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            foreach (PropertyInfo pi in m_obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (pi.CanRead && pi.GetIndexParameters().Length == 0 &&
                    string.Compare(pi.Name, key, StringComparison.OrdinalIgnoreCase) == 0)
                    return pi;
            }
            return null;
        }
    }
}
