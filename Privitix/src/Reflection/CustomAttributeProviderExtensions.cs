/*
 * Typed wrappers over ICustomAttributeProvider.GetCustomAttributes; the overloads without an
 * inherit flag pass false, so attributes declared on base classes are skipped.
 */
using System;
using System.Reflection;

using Privitix.Functional.Linq;

namespace Privitix.Reflection
{
	public static class CustomAttributeProviderExtensions
	{
		public static T GetCustomAttribute<T>(this ICustomAttributeProvider provider) where T : Attribute
		{
			return provider.GetCustomAttributes(typeof(T), false).FirstOrDefault() as T;
		}

		public static T GetCustomAttribute<T>(this ICustomAttributeProvider provider, bool inherit) where T : Attribute
		{
			return provider.GetCustomAttributes(typeof(T), inherit).FirstOrDefault() as T;
		}

		public static T[] GetCustomAttributes<T>(this ICustomAttributeProvider provider) where T : Attribute
		{
			// The cast to T[] works because GetCustomAttributes builds its array with the
			// requested attribute type as element type.
			return ( T[] )provider.GetCustomAttributes(typeof(T), false);
		}

		public static T[] GetCustomAttributes<T>(this ICustomAttributeProvider provider, bool inherit) where T : Attribute
		{
			return ( T[] )provider.GetCustomAttributes(typeof(T), inherit);
		}
	}
}
