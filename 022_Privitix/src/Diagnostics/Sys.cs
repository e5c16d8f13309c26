using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// Small system helpers of the diagnostics: the processor architecture choice and the
    /// extensions the diagnostics log and filter with.
    /// </summary>
    public static class Sys
    {
        /// <summary>
        /// The architecture of a runtime or registry view; current is the running process's.
        /// </summary>
        public enum Arch
        {
            current,
            x86,
            x64
        }

        /// <summary>
        /// A one-line text of an object's public fields and properties for the log, e.g.
        /// "OdbcDriverInfo { Name = MySQL ODBC 5.1 Driver, MajorVersion = 5, ... }".
        /// </summary>
        public static string Repr(this object obj)
        {
            if (obj == null)
                return "null";

            Type type = obj.GetType();
            StringBuilder sb = new StringBuilder(type.Name);
            sb.Append(" {");
            bool bFirst = true;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                sb.Append(bFirst ? " " : ", ").Append(field.Name).Append(" = ").Append(field.GetValue(obj));
                bFirst = false;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !property.CanRead)
                    continue;
                sb.Append(bFirst ? " " : ", ").Append(property.Name).Append(" = ").Append(property.GetValue(obj, null));
                bFirst = false;
            }
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// The elements for which the predicate holds, as View.Filter.
        /// </summary>
        public static IEnumerable<T> Filter<T>(this IEnumerable<T> range, Privitix.Functional.UnaryPredicate<T> pred)
        {
            return View.Filter(range, pred);
        }
    }
}
