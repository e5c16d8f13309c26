// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Jayrock.Json.Conversion
{
	/// <summary>
	/// Reads JSON values into .NET objects. Each Import reads one whole value and leaves the reader
	/// on the token after it. JSON null gives null whatever the type asked for.
	/// </summary>
	public class ImportContext
	{
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Reads a value as JsonObject, JsonArray, string, JsonNumber, bool or null.</summary>
		public object Import(JsonReader reader)
		{
			return Import(AnyType.Value, reader);
		}

		/// <summary>
		/// Reads a value as the given type: IJsonImportable types read themselves; strings, bools,
		/// numbers, enums (name or number), DateTime (ISO 8601 text or milliseconds since 1970 UTC),
		/// Guid, Nullable, arrays, lists and other collections, dictionaries (from objects) and
		/// classes with public settable properties or fields are filled from the JSON. object and
		/// AnyType.Value give the untyped form.
		/// </summary>
		public object Import(Type type, JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (!reader.MoveToContent())
				throw new FormatException("Unexpected end of JSON input.");
			if (type == null || type == typeof(object) || type == AnyType.Value)
				return ImportAny(reader);

			if (reader.TokenClass == JsonTokenClass.Null)
			{
				reader.Read();
				return null;
			}

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				type = underlying;

			if (typeof(IJsonImportable).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
			{
				IJsonImportable importable = (IJsonImportable)Activator.CreateInstance(type, true);
				importable.Import(this, reader);
				return importable;
			}

			// Interfaces and bases that the untyped objects satisfy (IDictionary, IList, ...).
			if ((reader.TokenClass == JsonTokenClass.Object && type.IsAssignableFrom(typeof(JsonObject)))
				|| (reader.TokenClass == JsonTokenClass.Array && type.IsAssignableFrom(typeof(JsonArray))))
				return ImportAny(reader);

			if (type == typeof(string))
				return ReadScalarText(reader, type);
			if (type == typeof(JsonNumber))
				return reader.ReadNumber();
			if (type == typeof(bool))
				return ImportBoolean(reader);
			if (type == typeof(char))
			{
				string text = ReadScalarText(reader, type);
				if (text.Length != 1)
					throw new FormatException("Expected a string of one character, found \"" + text + "\".");
				return text[0];
			}
			if (type.IsEnum)
				return ImportEnum(type, reader);
			if (type == typeof(DateTime))
				return ImportDateTime(reader);
			if (type == typeof(Guid))
				return new Guid(ReadScalarText(reader, type));
			if (type.IsPrimitive || type == typeof(decimal))
				return Convert.ChangeType(new JsonNumber(ReadScalarText(reader, type)), type, CultureInfo.InvariantCulture);

			if (type.IsArray)
				return ImportArray(type, reader);

			Type keyType, valueType;
			if (TypeReflection.TryGetDictionaryTypes(type, out keyType, out valueType))
				return ImportDictionary(type, keyType, valueType, reader);
			if (typeof(IDictionary).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
				return ImportDictionary(type, typeof(string), typeof(object), reader);

			Type elementType = TypeReflection.GetElementType(type);
			if (elementType != null || typeof(IList).IsAssignableFrom(type))
				return ImportCollection(type, elementType ?? typeof(object), reader);

			if (type.IsAbstract || type.IsInterface)
				throw new NotSupportedException("Cannot import JSON into the abstract type " + type.FullName + ".");
			return ImportMembers(type, reader);
		}

		private object ImportAny(JsonReader reader)
		{
			switch (reader.TokenClass)
			{
				case JsonTokenClass.Object:
				{
					JsonObject jo = new JsonObject();
					jo.Import(this, reader);
					return jo;
				}
				case JsonTokenClass.Array:
				{
					JsonArray ja = new JsonArray();
					ja.Import(this, reader);
					return ja;
				}
				case JsonTokenClass.String:
					return reader.ReadString();
				case JsonTokenClass.Number:
					return reader.ReadNumber();
				case JsonTokenClass.Boolean:
					return reader.ReadBoolean();
				case JsonTokenClass.Null:
					reader.Read();
					return null;
				default:
					throw new FormatException("Found " + reader.TokenClass + " where a value was expected.");
			}
		}

		/// <summary>Text of a string, number or boolean token; the reader moves past it.</summary>
		private static string ReadScalarText(JsonReader reader, Type type)
		{
			JsonTokenClass tokenClass = reader.TokenClass;
			if (tokenClass != JsonTokenClass.String && tokenClass != JsonTokenClass.Number && tokenClass != JsonTokenClass.Boolean)
				throw new FormatException("Found " + tokenClass + " where " + type.FullName + " was expected.");
			return reader.ReadToken(tokenClass);
		}

		private static object ImportBoolean(JsonReader reader)
		{
			if (reader.TokenClass == JsonTokenClass.Number)
				return reader.ReadNumber().ToDouble() != 0;
			return bool.Parse(ReadScalarText(reader, typeof(bool)));
		}

		private static object ImportEnum(Type type, JsonReader reader)
		{
			if (reader.TokenClass == JsonTokenClass.Number)
				return Enum.ToObject(type, reader.ReadNumber().ToInt64());
			return Enum.Parse(type, ReadScalarText(reader, type), true);
		}

		private static object ImportDateTime(JsonReader reader)
		{
			if (reader.TokenClass == JsonTokenClass.Number)
				return UNIX_EPOCH.AddMilliseconds(reader.ReadNumber().ToDouble());
			return DateTime.Parse(ReadScalarText(reader, typeof(DateTime)), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		private object ImportArray(Type type, JsonReader reader)
		{
			Type elementType = type.GetElementType();
			List<object> lstItems = new List<object>();
			reader.ReadToken(JsonTokenClass.Array);
			while (reader.TokenClass != JsonTokenClass.EndArray)
				lstItems.Add(Import(elementType, reader));
			reader.Read();

			Array array = Array.CreateInstance(elementType, lstItems.Count);
			for (int i = 0; i < lstItems.Count; i++)
			{
				if (lstItems[i] != null)
					array.SetValue(lstItems[i], i);
			}
			return array;
		}

		/// <summary>
		/// Fills a list (or the collection type itself when it has a parameterless constructor)
		/// from a JSON array.
		/// </summary>
		private object ImportCollection(Type type, Type elementType, JsonReader reader)
		{
			object collection;
			MethodInfo addMethod;
			if (type.IsInterface || type.IsAbstract)
			{
				Type listType = typeof(List<>).MakeGenericType(elementType);
				if (!type.IsAssignableFrom(listType))
					throw new NotSupportedException("Cannot import JSON into the collection type " + type.FullName + ".");
				collection = Activator.CreateInstance(listType);
				addMethod = listType.GetMethod("Add", new Type[] { elementType });
			}
			else
			{
				collection = Activator.CreateInstance(type, true);
				Type iface = TypeReflection.FindGenericInterface(type, typeof(ICollection<>));
				addMethod = iface != null ? iface.GetMethod("Add") : typeof(IList).GetMethod("Add");
			}

			reader.ReadToken(JsonTokenClass.Array);
			while (reader.TokenClass != JsonTokenClass.EndArray)
			{
				object item = Import(elementType, reader);
				if (item == null && elementType.IsValueType)
					item = Activator.CreateInstance(elementType);
				addMethod.Invoke(collection, new object[] { item });
			}
			reader.Read();
			return collection;
		}

		/// <summary>
		/// Fills a dictionary from a JSON object: member names become keys (converted to the key
		/// type), member values are read as the value type.
		/// </summary>
		private object ImportDictionary(Type type, Type keyType, Type valueType, JsonReader reader)
		{
			object dictionary;
			if (type.IsInterface || type.IsAbstract)
			{
				Type dictionaryType = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
				if (!type.IsAssignableFrom(dictionaryType))
					throw new NotSupportedException("Cannot import JSON into the dictionary type " + type.FullName + ".");
				dictionary = Activator.CreateInstance(dictionaryType);
			}
			else
			{
				dictionary = Activator.CreateInstance(type, true);
			}

			Type genericDictionary = TypeReflection.FindGenericInterface(dictionary.GetType(), typeof(IDictionary<,>));
			PropertyInfo itemProperty = genericDictionary != null ? genericDictionary.GetProperty("Item") : null;

			reader.ReadToken(JsonTokenClass.Object);
			while (reader.TokenClass != JsonTokenClass.EndObject)
			{
				object key = ConvertKey(reader.ReadMember(), keyType);
				object value = Import(valueType, reader);
				if (value == null && valueType.IsValueType)
					value = Activator.CreateInstance(valueType);
				if (itemProperty != null)
					itemProperty.SetValue(dictionary, value, new object[] { key });
				else
					((IDictionary)dictionary)[key] = value;
			}
			reader.Read();
			return dictionary;
		}

		private static object ConvertKey(string name, Type keyType)
		{
			if (keyType == typeof(string) || keyType == typeof(object))
				return name;
			Type underlying = Nullable.GetUnderlyingType(keyType);
			if (underlying != null)
				keyType = underlying;
			if (keyType.IsEnum)
				return Enum.Parse(keyType, name, true);
			if (keyType == typeof(Guid))
				return new Guid(name);
			if (keyType.IsPrimitive || keyType == typeof(decimal))
				return Convert.ChangeType(new JsonNumber(name), keyType, CultureInfo.InvariantCulture);
			return Convert.ChangeType(name, keyType, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Creates the object and sets its public properties and fields from the JSON members of
		/// the same name (case ignored when no exact match). Other members are skipped.
		/// </summary>
		private object ImportMembers(Type type, JsonReader reader)
		{
			object instance = Activator.CreateInstance(type, true);
			reader.ReadToken(JsonTokenClass.Object);
			while (reader.TokenClass != JsonTokenClass.EndObject)
			{
				string name = reader.ReadMember();
				MemberInfo member = TypeReflection.FindWritableMember(type, name);
				if (member == null)
				{
					reader.Skip();
					continue;
				}
				PropertyInfo property = member as PropertyInfo;
				Type memberType = property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
				object value = Import(memberType, reader);
				if (value == null && memberType.IsValueType && Nullable.GetUnderlyingType(memberType) == null)
					continue;
				if (property != null)
					property.SetValue(instance, value, null);
				else
					((FieldInfo)member).SetValue(instance, value);
			}
			reader.Read();
			return instance;
		}
	}
}
