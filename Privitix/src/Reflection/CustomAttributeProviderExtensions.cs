using System;
using System.Reflection;

using Privitix.Functional.Linq;

namespace Privitix.Reflection
{
	public static class CustomAttributeProviderExtensions
	{
		/// <summary>
		/// Returns the first matching attribute declared directly on the provider, or null when
		/// there is none; inherited attributes are not searched.
		/// </summary>
		public static T GetCustomAttribute<T>(this ICustomAttributeProvider provider) where T : Attribute
		{
			T attribute = provider.GetCustomAttributes(typeof(T), false).FirstOrDefault() as T;
			return attribute;
		}

		public static T GetCustomAttribute<T>(this ICustomAttributeProvider provider, bool inherit) where T : Attribute
		{
			T attribute = provider.GetCustomAttributes(typeof(T), inherit).FirstOrDefault() as T;
			return attribute;
		}

		public static T[] GetCustomAttributes<T>(this ICustomAttributeProvider provider) where T : Attribute
		{
			// Relies on the provider returning an array typed as T[]; an empty result is an empty
			// array, not null.
			T[] attributes = ( T[] )provider.GetCustomAttributes(typeof(T), false);
			return attributes;
		}

		public static T[] GetCustomAttributes<T>(this ICustomAttributeProvider provider, bool inherit) where T : Attribute
		{
			T[] attributes = ( T[] )provider.GetCustomAttributes(typeof(T), inherit);
			return attributes;
		}
	}
}
