namespace Privitix.Serialization
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Xml;

	using Jayrock.Json;
	using Jayrock.Json.Conversion;

	using Privitix.Collections;

	/// <summary>
	/// Serializes and Deserializes objects into Json, with the same SerializeAttribute member
	/// reflection as Xml: a class is written as an object of its [Serialize] fields and properties
	/// (named as the attribute gives, else as declared), a SerializationWrapper as an object with
	/// one member named after its CustomName.
	/// </summary>
	public static class Json
	{
		#region Serialize

		/// <summary>
		/// Serializes an object to Json via a JsonWriter.
		/// </summary>
		public static void Serialize(object obj, JsonWriter writer)
		{
			Serialize(obj, writer, null);
		}

		/// <summary>
		/// Serializes an object to Json via a JsonWriter. handler, when given, is called with every
		/// member value about to be written and its name, and its result is written instead.
		/// </summary>
		public static void Serialize(object obj, JsonWriter writer, SerializationHandler handler)
		{
			// The object itself is written by reflection even when it exports itself, because its
			// own Export is what calls this.
			WriteValue(obj, writer, -1, handler, true);
		}

		/// <summary>
		/// The Json text of an object.
		/// </summary>
		public static string ToJson(object obj)
		{
			using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
			{
				JsonTextWriter writer = new JsonTextWriter(sw);
				Serialize(obj, writer);
				writer.Flush();
				return sw.ToString();
			}
		}

		/// <summary>
		/// An object serialized into a JsonObject.
		/// </summary>
		public static JsonObject ToJsonObject(object obj)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(ToJson(obj))))
			{
				JsonObject jo = new JsonObject();
				jo.Import(reader);
				return jo;
			}
		}

		private static void WriteValue(object obj, JsonWriter writer, int iNumDecimals, SerializationHandler handler, bool bTop)
		{
			if (obj == null || obj is DBNull)
			{
				writer.WriteNull();
			}
			else if (obj is JsonNumber)
			{
				writer.WriteNumber(obj.ToString());
			}
			else if (obj is sbyte || obj is byte || obj is short || obj is ushort || obj is int
				|| obj is uint || obj is long || obj is ulong || obj is decimal)
			{
				writer.WriteNumber(Convert.ToString(obj, NumberFormatInfo.InvariantInfo));
			}
			else if (obj is double || obj is float)
			{
				double dbl = Convert.ToDouble(obj, NumberFormatInfo.InvariantInfo);
				// -1 means no rounding. For example, 2 decimals turns 3.14159 into 3.14.
				if (iNumDecimals != -1 && !double.IsNaN(dbl) && !double.IsInfinity(dbl))
				{
					dbl = Math.Round(dbl, iNumDecimals);
				}
				writer.WriteNumber(dbl);
			}
			else if (obj is bool)
			{
				writer.WriteBoolean((bool)obj);
			}
			else if (obj is char || obj is Enum || obj is Guid)
			{
				writer.WriteString(obj + "");
			}
			else if (obj is DateTime)
			{
				writer.WriteString(XmlConvert.ToString((DateTime)obj, XmlDateTimeSerializationMode.Utc));
			}
			else if (obj is string)
			{
				writer.WriteString((string)obj);
			}
			else if (obj is Uri)
			{
				writer.WriteString(obj.ToString());
			}
			else if (obj is Type)
			{
				writer.WriteString(((Type)obj).FullName);
			}
			else if (obj is SerializationWrapper)
			{
				SerializationWrapper wrapper = (SerializationWrapper)obj;
				writer.WriteStartObject();
				writer.WriteMember(wrapper.CustomName != null ? wrapper.CustomName : "noName");
				WriteValue(wrapper.ObjSerialize, writer, -1, handler != null ? handler : wrapper.CustomSerializationHandler, false);
				writer.WriteEndObject();
			}
			else if (obj is Exception)
			{
				Exception ex = (Exception)obj;
				writer.WriteStartObject();
				writer.WriteMember("type");
				writer.WriteString(obj.GetType().ToString());
				writer.WriteMember("message");
				writer.WriteString(ex.Message);
				writer.WriteMember("innerException");
				WriteValue(ex.InnerException, writer, -1, handler, false);
				writer.WriteEndObject();
			}
			else if (!bTop && obj is IJsonExportable)
			{
				((IJsonExportable)obj).Export(new ExportContext(), writer);
			}
			else if (obj is IDictionary)
			{
				IDictionary dict = (IDictionary)obj;
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					writer.WriteMember(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					WriteValue(entry.Value, writer, -1, handler, false);
				}
				writer.WriteEndObject();
			}
			else if (obj is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)obj)
				{
					WriteValue(item, writer, iNumDecimals, handler, false);
				}
				writer.WriteEndArray();
			}
			else
			{
				WriteObject(obj, writer, handler);
			}
		}

		/// <summary>
		/// Writes the [Serialize] members of obj; an object whose type is not marked is written as null.
		/// </summary>
		private static void WriteObject(object obj, JsonWriter writer, SerializationHandler handler)
		{
			if (Reflection.GetSerializeAttributeCached(obj.GetType()) == null)
			{
				writer.WriteNull();
				return;
			}

			writer.WriteStartObject();
			foreach (KeyValuePair<string, Pair<SerializeAttribute, object>> pair in Reflection.GetMemberValues(obj, false))
			{
				object value = pair.Value.Second;
				if (handler != null)
				{
					value = handler(value, pair.Key);
				}
				// OmitEmpty leaves null members out.
				if (value == null && pair.Value.First.OmitEmpty)
				{
					continue;
				}
				writer.WriteMember(pair.Key);
				WriteValue(value, writer, pair.Value.First.numDecimals, handler, false);
			}
			writer.WriteEndObject();
		}

		#endregion

		#region Deserialize

		/// <summary>
		/// Sets the [Serialize] members of obj from the Json object the reader stands on; members
		/// obj does not have are skipped. The reader is left after the object.
		/// </summary>
		/// <returns>The updated <c>obj</c> parameter.</returns>
		public static object Deserialize(object obj, JsonReader reader)
		{
			reader.MoveToContent();
			if (reader.TokenClass == JsonTokenClass.Null)
			{
				reader.Read();
				return obj;
			}

			Type type = obj.GetType();
			reader.ReadToken(JsonTokenClass.Object);
			while (reader.TokenClass != JsonTokenClass.EndObject)
			{
				string strName = reader.ReadMember();
				SerializeAttribute sa;
				MemberInfo member = FindMember(type, strName, out sa);
				if (member == null)
				{
					reader.Skip();
					continue;
				}

				PropertyInfo pi = member as PropertyInfo;
				Type memberType = pi != null ? pi.PropertyType : ((FieldInfo)member).FieldType;
				object value = ReadValue(reader, memberType, sa);
				if (value == null && memberType.IsValueType && Nullable.GetUnderlyingType(memberType) == null)
				{
					continue;
				}
				if (pi != null)
				{
					pi.GetSetMethod(true).Invoke(obj, new object[] { value });
				}
				else
				{
					((FieldInfo)member).SetValue(obj, value);
				}
			}
			reader.Read();
			return obj;
		}

		public static T Deserialize<T>(JsonReader reader)
		{
			return (T)ConvertObj(reader, typeof(T));
		}

		public static T Deserialize<T>(JsonObject jo)
		{
			return Deserialize<T>(jo.ToString());
		}

		public static T Deserialize<T>(string strJson)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(strJson)))
			{
				return Deserialize<T>(reader);
			}
		}

		/// <summary>
		/// Reads the value the reader stands on as the given type and moves past it. Json null gives null.
		/// </summary>
		public static object ConvertObj(JsonReader reader, Type type)
		{
			return ReadValue(reader, type, null);
		}

		private static object ReadValue(JsonReader reader, Type type, SerializeAttribute sa)
		{
			reader.MoveToContent();
			if (reader.TokenClass == JsonTokenClass.Null)
			{
				reader.Read();
				return null;
			}
			if (type == typeof(object))
			{
				// An array read as object comes as object[], the form its readers test for (a user type's default roles).
				object value = new ImportContext().Import(reader);
				return value is JsonArray ? ((JsonArray)value).ToArray() : value;
			}

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				type = underlying;
			}

			if (typeof(IJsonImportable).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
			{
				IJsonImportable importable = (IJsonImportable)CreateInstance(type);
				importable.Import(new ImportContext(), reader);
				return importable;
			}

			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				ArrayList items = ReadList(reader, elementType);
				Array array = Array.CreateInstance(elementType, items.Count);
				items.CopyTo(array);
				return array;
			}

			if (reader.TokenClass == JsonTokenClass.Object && !type.IsAbstract && !type.IsInterface)
			{
				Type keyType, valueType;
				if (GetDictionaryTypes(type, out keyType, out valueType))
				{
					return ReadDictionary(reader, type, keyType, valueType);
				}
				if (Reflection.GetSerializeAttributeCached(type) != null)
				{
					return Deserialize(CreateInstance(type), reader);
				}
			}

			if (reader.TokenClass == JsonTokenClass.Array && typeof(IList).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
			{
				Type elementType = type.IsGenericType && type.GetGenericArguments().Length == 1 ? type.GetGenericArguments()[0]
					: sa != null && sa.ArrayItemType != null ? sa.ArrayItemType : typeof(object);
				IList list = (IList)CreateInstance(type);
				foreach (object item in ReadList(reader, elementType))
				{
					list.Add(item);
				}
				return list;
			}

			return new ImportContext().Import(type, reader);
		}

		private static ArrayList ReadList(JsonReader reader, Type elementType)
		{
			ArrayList items = new ArrayList();
			reader.ReadToken(JsonTokenClass.Array);
			while (reader.TokenClass != JsonTokenClass.EndArray)
			{
				items.Add(ReadValue(reader, elementType, null));
			}
			reader.Read();
			return items;
		}

		private static object ReadDictionary(JsonReader reader, Type type, Type keyType, Type valueType)
		{
			IDictionary dict = (IDictionary)CreateInstance(type);
			reader.ReadToken(JsonTokenClass.Object);
			while (reader.TokenClass != JsonTokenClass.EndObject)
			{
				string strKey = reader.ReadMember();
				object key;
				if (keyType == typeof(string) || keyType == typeof(object))
					key = strKey;
				else if (keyType.IsEnum)
					key = Enum.Parse(keyType, strKey, true);
				else if (keyType == typeof(Guid))
					key = new Guid(strKey);
				else
					key = Convert.ChangeType(strKey, keyType, CultureInfo.InvariantCulture);
				dict[key] = ReadValue(reader, valueType, null);
			}
			reader.Read();
			return dict;
		}

		/// <summary>
		/// Key and value types of a dictionary type; string and object for a non-generic IDictionary.
		/// </summary>
		private static bool GetDictionaryTypes(Type type, out Type keyType, out Type valueType)
		{
			keyType = null;
			valueType = null;
			foreach (Type iface in type.GetInterfaces())
			{
				if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IDictionary<,>))
				{
					Type[] args = iface.GetGenericArguments();
					keyType = args[0];
					valueType = args[1];
					return true;
				}
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				keyType = typeof(string);
				valueType = typeof(object);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The writable [Serialize] member serialized under strName; the name is matched exactly
		/// first, then ignoring case.
		/// </summary>
		private static MemberInfo FindMember(Type type, string strName, out SerializeAttribute sa)
		{
			Reflection.MemberData members = Reflection.GetSerializableMembersCached(type, false);
			MemberInfo found = null;
			sa = null;

			Pair<SerializeAttribute, PropertyInfo> property;
			Pair<SerializeAttribute, FieldInfo> field;
			if (members.properties.TryGetValue(strName, out property))
			{
				found = property.Second;
				sa = property.First;
			}
			else if (members.fields.TryGetValue(strName, out field))
			{
				found = field.Second;
				sa = field.First;
			}
			else
			{
				foreach (KeyValuePair<string, Pair<SerializeAttribute, PropertyInfo>> pair in members.properties)
				{
					if (string.Equals(pair.Key, strName, StringComparison.OrdinalIgnoreCase))
					{
						found = pair.Value.Second;
						sa = pair.Value.First;
						break;
					}
				}
				if (found == null)
				{
					foreach (KeyValuePair<string, Pair<SerializeAttribute, FieldInfo>> pair in members.fields)
					{
						if (string.Equals(pair.Key, strName, StringComparison.OrdinalIgnoreCase))
						{
							found = pair.Value.Second;
							sa = pair.Value.First;
							break;
						}
					}
				}
			}

			PropertyInfo pi = found as PropertyInfo;
			if (pi != null && pi.GetSetMethod(true) == null)
			{
				return null;
			}
			FieldInfo fi = found as FieldInfo;
			if (fi != null && fi.IsInitOnly)
			{
				return null;
			}
			return found;
		}

		private static object CreateInstance(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				// No parameterless constructor: the members are all set from the Json.
				return FormatterServices.GetUninitializedObject(type);
			}
		}

		#endregion
	}
}
