// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Jayrock.Json.Conversion
{
	/// <summary>
	/// Writes .NET objects as JSON: IJsonExportable objects write themselves; null and DBNull give
	/// null; strings, chars, bools and numbers their JSON forms; enums their name; DateTime ISO 8601
	/// text; Guid its text; dictionaries an object; other enumerables an array; any other object
	/// an object of its public instance properties and fields.
	/// </summary>
	public class ExportContext
	{
		public void Export(object value, JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			if (value == null || value is DBNull)
			{
				writer.WriteNull();
				return;
			}

			IJsonExportable exportable = value as IJsonExportable;
			if (exportable != null)
			{
				exportable.Export(this, writer);
				return;
			}

			if (value is string)
			{
				writer.WriteString((string)value);
				return;
			}
			if (value is JsonNumber)
			{
				writer.WriteNumber(value.ToString());
				return;
			}
			if (value is Enum)
			{
				writer.WriteString(value.ToString());
				return;
			}

			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean:
					writer.WriteBoolean((bool)value);
					return;
				case TypeCode.Char:
					writer.WriteString(value.ToString());
					return;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Decimal:
					writer.WriteNumber(Convert.ToString(value, CultureInfo.InvariantCulture));
					return;
				case TypeCode.Single:
					writer.WriteNumber((float)value);
					return;
				case TypeCode.Double:
					writer.WriteNumber((double)value);
					return;
				case TypeCode.DateTime:
					writer.WriteString(((DateTime)value).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK", CultureInfo.InvariantCulture));
					return;
			}

			if (value is Guid)
			{
				writer.WriteString(value.ToString());
				return;
			}

			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					writer.WriteMember(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Export(entry.Value, writer);
				}
				writer.WriteEndObject();
				return;
			}

			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				Type keyType, valueType;
				if (TypeReflection.TryGetDictionaryTypes(value.GetType(), out keyType, out valueType))
				{
					// A generic dictionary that is not an IDictionary: its items are KeyValuePairs.
					writer.WriteStartObject();
					foreach (object item in enumerable)
					{
						Type itemType = item.GetType();
						writer.WriteMember(Convert.ToString(itemType.GetProperty("Key").GetValue(item, null), CultureInfo.InvariantCulture));
						Export(itemType.GetProperty("Value").GetValue(item, null), writer);
					}
					writer.WriteEndObject();
					return;
				}

				writer.WriteStartArray();
				foreach (object item in enumerable)
					Export(item, writer);
				writer.WriteEndArray();
				return;
			}

			ExportMembers(value, writer);
		}

		private void ExportMembers(object value, JsonWriter writer)
		{
			Type type = value.GetType();
			writer.WriteStartObject();
			foreach (PropertyInfo property in TypeReflection.GetReadableProperties(type))
			{
				writer.WriteMember(property.Name);
				Export(property.GetValue(value, null), writer);
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				writer.WriteMember(field.Name);
				Export(field.GetValue(value), writer);
			}
			writer.WriteEndObject();
		}
	}
}
