// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jayrock
{
	/// <summary>
	/// Reflection helpers shared by the importers and exporters.
	/// </summary>
	internal static class TypeReflection
	{
		/// <summary>T of the IEnumerable&lt;T&gt; the type is or implements; null if none.</summary>
		public static Type GetElementType(Type type)
		{
			Type generic = FindGenericInterface(type, typeof(IEnumerable<>));
			return generic == null ? null : generic.GetGenericArguments()[0];
		}

		/// <summary>Key and value types of the IDictionary&lt;K,V&gt; the type is or implements.</summary>
		public static bool TryGetDictionaryTypes(Type type, out Type keyType, out Type valueType)
		{
			Type generic = FindGenericInterface(type, typeof(IDictionary<,>));
			if (generic == null)
			{
				keyType = valueType = null;
				return false;
			}
			Type[] arrArguments = generic.GetGenericArguments();
			keyType = arrArguments[0];
			valueType = arrArguments[1];
			return true;
		}

		public static Type FindGenericInterface(Type type, Type genericDefinition)
		{
			if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == genericDefinition)
				return type;
			foreach (Type iface in type.GetInterfaces())
			{
				if (iface.IsGenericType && iface.GetGenericTypeDefinition() == genericDefinition)
					return iface;
			}
			return null;
		}

		/// <summary>Public instance properties that can be read and take no index.</summary>
		public static IEnumerable<PropertyInfo> GetReadableProperties(Type type)
		{
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
					yield return property;
			}
		}

		/// <summary>
		/// The public instance property with a public setter, or else the public writable
		/// instance field, of the given name; an exact match wins over one that ignores case.
		/// </summary>
		public static MemberInfo FindWritableMember(Type type, string name)
		{
			MemberInfo found = null;
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetSetMethod() == null || property.GetIndexParameters().Length != 0)
					continue;
				if (property.Name == name)
					return property;
				if (found == null && string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
					found = property;
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.IsInitOnly)
					continue;
				if (field.Name == name)
					return field;
				if (found == null && string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
					found = field;
			}
			return found;
		}
	}
}
