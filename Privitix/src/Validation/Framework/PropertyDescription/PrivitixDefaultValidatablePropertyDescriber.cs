using System;
using System.Reflection;
using Privitix.Functional.Linq;
using Privitix.Serialization;

namespace Privitix.Validation.Framework.PropertyDescription
{
    /// <summary>
    /// This is the default implementation of property describing, which samples serializable properties on Privitix.Serialization.Serializable objects.
    /// it also includes a pathname with '/' seperated paths, and lower cases the first letter of a path name.
    /// </summary>
    public class PrivitixDefaultValidatablePropertyDescriber : IDescribePropertiesWithValidation
    {
        /// <summary>
        /// Serializble properties are validatable properties.
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        public bool ShouldBeValidated(PropertyInfo propertyInfo)
        {
            // Exact type match only, so a subclass of SerializeAttribute does not count.
            return propertyInfo.GetCustomAttributes(false).Any(x => x.GetType() == typeof(SerializeAttribute));
        }

        /// <summary>
        /// Serializable types should be scanned.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ShouldBeScannedForValidation(Type type)
        {
            // Exact type match only; an inherited attribute subclass does not make the type
            // scannable.
            return type.GetCustomAttributes(false).Any(x => x.GetType() == typeof(SerializeAttribute));
        }
        
        /// <summary>
        /// Takes the first character of a path name, and lower cases it, leaving the rest alone.
        /// </summary>
        /// <param name="pathname">the existing path name </param>
        /// <returns>a formated path name</returns>
        public string FormatPathName(string pathname)
        {
            // Throws on an empty name. "FirstName" becomes "firstName".
            return char.ToLowerInvariant(pathname[0]) + (pathname.Substring(1));
        }
        /// <summary>
        /// uses '/' as a seperating character between typenames
        /// </summary>
        public char PathnameSeperatingCharacter
        {
            get { return '/'; }
        }

        /// <summary>
        /// Formats a type name as the type's string representation.
        /// </summary>
        /// <param name="type">the type to format</param>
        /// <returns>a formated version of a string full name</returns>
        public string FormatTypeName(Type type)
        {
            // Full name with namespace, and generic arguments in Type.ToString form.
            return type.ToString();
        }
    }
}
