namespace Privitix.Serialization
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml;

	using NLog;

	using Privitix.Collections;

	/// <summary>
	/// Serializes and Deserializes objects into Xml.
	/// </summary>
	public class Xml
	{
		static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Deserializes an XmlReader into an object.
		/// </summary>
		/// <param name="obj">The object to save data into.</param>
		/// <param name="reader">The XmlReader posissionned at start of element. MoveToContent is used.</param>
		/// <returns>The updated <c>obj</c> parameter.</returns>
		public static object Deserialize(object obj, XmlReader reader)
        {
            // Only objects that import themselves are supported. All others throw.
            if (obj is IImportable importable)
            {
                importable.Import(reader);
            }
            else
            {
                throw new NotSupportedException("XmlDeserialization without Xml.IImportable is currentley not supported");
            }

			return obj;
		}

		/// <summary>
		/// Interface Exportable. Specify an custom export to Xml. Useful for backward compability Xml output formats.
		/// </summary>
		public interface IExportable
		{
			/// <summary>
			/// Export object to Xml
			/// </summary>
			/// <param name="writer">The XmlWriter.</param>
			void Export(XmlWriter writer);
		}

		/// <summary>
		/// Interface Importable. Specify an custom import from Xml. Useful for backward compability Xml input formats.
		/// </summary>
		public interface IImportable
		{
			/// <summary>
			/// Import from Xml.
			/// </summary>
			/// <param name="reader">The XmlReader.</param>
			void Import(XmlReader reader);
		}

		/// <summary>
		/// Serializes an object to Xml via an XmlWriter and the default namespace.
		/// </summary>
		/// <param name="obj">The object to serializer.</param>
		/// <param name="writer">A predefined writer.</param>
		public static void Serialize(object obj, XmlWriter writer)
		{
			Serialize(obj, writer, SerializeAttribute.DefaultNamespace);
		}
        
		/// <summary>
		/// Serializes an object to Xml via an XmlWriter.
		/// </summary>
		/// <param name="obj">The object to serializer.</param>
		/// <param name="writer">A predefined writer.</param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		public static void Serialize(object obj, XmlWriter writer, string strNamespace)
		{
			Serialize(obj, writer, false, strNamespace);
		}

		/// <summary>
		/// Serializes an object to Xml via an XmlWriter.
		/// </summary>
		/// <param name="obj">The object to serializer.</param>
		/// <param name="writer">A predefined writer.</param>
		/// <param name="bCamelCase">
		/// Transform the name of members to camel notation.
		/// So "this_is_my_string" becomes "thisIsMyString".
		/// </param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		public static void Serialize(object obj, XmlWriter writer, bool bCamelCase, string strNamespace)
		{
			// Use the Exportable interface if it exists, otherwise just serialize all public properties
			if (obj is IExportable exportable)
			{
				exportable.Export(writer);
			}
			else
			{
				// Objects without a serialize attribute for this namespace are written as nothing
				// at all. Exceptions are the one exception to this rule.
				SerializeAttribute serializeAttribute = Reflection.GetSerializeAttributeCached(obj.GetType(), strNamespace);
				if (serializeAttribute != null || obj is Exception)
				{
					WriteValue(obj, writer, bCamelCase, serializeAttribute != null ? serializeAttribute.numDecimals : -1, strNamespace);
				}
			}
		}
        
		/// <summary>
		/// Writes a value to Xml via an XmlWriter.
		/// </summary>
		/// <param name="obj">The object to serializer.</param>
		/// <param name="writer">A predefined writer.</param>
		/// <param name="bCamelCase">
		/// Transform the name of members to camel notation.
		/// So "this_is_my_string" becomes "thisIsMyString".
		/// </param>
		/// <param name="iNumDecimals">Round Double and Single with this number of decimals, -1 to ignore.</param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		public static void WriteValue(object obj, XmlWriter writer, bool bCamelCase, int iNumDecimals, string strNamespace)
		{
			if (obj == null)
			{
				return;
			}

			#region NUMBERS

			// Primitive numbers
			else if (obj is sbyte || obj is byte || obj is short	|| obj is ushort || obj is int
				|| obj is uint || obj is long || obj is ulong)
			{
				// "int"
				var value = Convert.ToString(obj, NumberFormatInfo.InvariantInfo);
				// Invariant culture keeps the decimal and group separators the same on every
				// machine.
				writer.WriteString(value);
			}

			// Decimal
			else if (obj is decimal)
			{
				// "decimal"
				var value = Convert.ToString(obj, NumberFormatInfo.InvariantInfo);
				writer.WriteString(value);
			}

			// Float
			else if (obj is double || obj is float)
			{
				// "double"

				// Round double?
				double dbl = Convert.ToDouble(obj, NumberFormatInfo.InvariantInfo);
				// -1 means no rounding. For example, 2 decimals turns 3.14159 into 3.14.
				if (iNumDecimals != -1)
				{
					dbl = Math.Round(dbl, iNumDecimals);
				}

				writer.WriteValue((double) dbl);
			}

			#endregion

			#region OTHER PRIMITIVES

			// Boolean
			else if (obj is bool)
			{
				// "boolean"
				writer.WriteValue((bool)obj);
			}

			// Char, Enum and Guid, store as string
			else if (obj is char || obj is Enum || obj is Guid)
			{
				// "string"
				writer.WriteValue(obj + "");
			}

			else if (obj is DateTime dateTime)
			{
                // A DateTime outside the range that can be converted is silently left out, which
                // leaves an empty element.
                try
				{
					// Please also note that we have changed the method used when
					// writing DateTime values to Xml from WriteValue() to
					// WriteString() since we have experienced exceptions that we
					// can not find a good explanation for ("The specified DateTime
					// value 'blahblahblah' is out of range. The valid range is
					// '«minDate»' to '«maxDate»'".)
					writer.WriteString(XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.Utc));
        		}
				catch (ArgumentOutOfRangeException)
				{
				}
            }

			#endregion
            
			#region STRING TYPES

			// String that has not reference loop
			else if (obj is string)
			{
				// Strings are checked before the IEnumerable branch, so they are not written
				// character by character.
				writer.WriteValue((string)obj);
        	}

			// Uri
			// Bugfix: argh, override Xml schema type 'anyURI' as string.
			// This forces a conversion to string.
			else if (obj is Uri)
			{
				// Written as a plain string, so the XML type is not anyURI.
				writer.WriteString(obj.ToString());
			}
			
			#endregion

			#region COMPLEX TYPES

			// Dictionary
			else if (obj is IDictionary)
			{
				// [listOfInts, listOfNames]
				WriteDictionary((IDictionary)obj, writer, bCamelCase, strNamespace);
			}

			// Array
			else if (obj is IEnumerable)
			{
				// [string, string, string]
				WriteArray((IEnumerable)obj, writer, bCamelCase, strNamespace);
			}

        	// Type
        	else if (obj is Type)
        	{
        		// Type comes after IEnumerable, so a Type that is also enumerable is written as an
        		// array.
        		writer.WriteString(((Type)obj).FullName);
        	}

			#endregion

			#region EXCEPTIONS

			// Serialization wrapper
			else if (obj is SerializationWrapper wrapper)
			{
				// All objects are serialize with the above serialize attribute method,
				// include some arbituary object without own serialize attribute. Create one
				// from custom name or as "noName".
				SerializeAttribute sa = new SerializeAttribute(wrapper.CustomName != null ?
					wrapper.CustomName : "noName");

				// Store start element
				writer.WriteStartElement(sa.Name);
				
				// Serialize object
				WriteValue(wrapper.ObjSerialize, writer, bCamelCase,
					sa.numDecimals, strNamespace);

				// End element
				writer.WriteEndElement();
			}

            // Exception
			else if (obj is Exception ex)
			{
				// Only the type, message and inner exception chain are written. The inner element
				// is empty when there is none.
				writer.WriteStartElement("exception");
				writer.WriteElementString("type", obj.GetType().ToString());
				writer.WriteElementString("message", ex.Message);
				writer.WriteStartElement("innerException");
				WriteValue(ex.InnerException, writer, bCamelCase, -1, strNamespace);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			#endregion
            
			#region OTHER
            
			// Encode everything else to Xml
			else
			{
				// Every object not matched above ends here, and WriteObject writes nothing unless
				// the type carries a serialize attribute.
				WriteObject(obj, writer, bCamelCase, strNamespace);
			}

			#endregion
		}

		#region PRIVATE METHODS

		/// <summary>
		/// Special function for serializing an object's properties only.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="writer">XmlWriter.</param>
		/// <param name="bCamelCase">
		/// Transform the name of members to camel notation.
		/// So "this_is_my_string" becomes "thisIsMyString".
		/// </param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		private static void WriteObject(object obj, XmlWriter writer, bool bCamelCase, string strNamespace)
		{
			// Check for exportable
			if (obj is IExportable exportable)
			{
				exportable.Export(writer);
				return;
			}

			// Check for serializable class
			if (Reflection.GetSerializeAttributeCached(obj.GetType(), strNamespace) == null)
			{
				return;
			}
        
			// Each member becomes an element named by its key, written with that member's own
			// decimal setting.
			foreach (KeyValuePair<string, Pair<SerializeAttribute, object>> pair in Reflection.GetMemberValues(obj, bCamelCase, strNamespace))
			{
				writer.WriteStartElement(pair.Key);
				WriteValue(pair.Value.Second, writer, bCamelCase, pair.Value.First.numDecimals,
					strNamespace);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Get an XML primitive type name.
		/// </summary>
		/// <param name="obj">The object to get the basic Xml type of.</param>
		/// <returns>An string with the type name of the object. Null if the value is unknown.</returns>
		private static string GetXmlPrimitiveTypeName(object obj)
		{
			// Returns null for types not listed here, including sbyte, uint, ulong, char and
			// enums. Arrays of these are left out.
			if (obj is int || obj is short)
			{
				return "int";
			}
			else if (obj is bool)
			{
				return "boolean";
			}
			else if (obj is double)
			{
				return "double";
			}
			else if (obj is string)
			{
				return "string";
			}
			else if (obj is DateTime)
			{
				return "dateTime";
			}
			else if (obj is long)
			{
				return "long";
			}
			else if (obj is byte)
			{
				return "byte";
			}
			else if (obj is decimal)
			{
				return "decimal";
			}
			else if (obj is Uri)
			{
				return "anyURI";
			}
			else if (obj is float)
			{
				return "single";
			}

			return null;
		}

		/// <summary>
		/// Save an Array.
		/// </summary>
		/// <param name="array">Array to write.</param>
		/// <param name="writer">XmlWriter to use.</param>
		/// <param name="bCamelCase">
		/// Transform the name of members to camel notation.
		/// So "this_is_my_string" becomes "thisIsMyString".
		/// </param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		private static void WriteArray(IEnumerable array, XmlWriter writer, bool bCamelCase, string strNamespace)
		{
			string strTypeName = null;
			foreach (object obj in array)
			{
				int iDecimals = -1;
				// The element name is taken from the first item and reused for all of them, so
				// mixed-type lists are written with the first item's name.
				if (strTypeName == null)
				{
					GetNameSerializeAttribute(obj, strNamespace, out strTypeName, out iDecimals);
					if (strTypeName == null)
					{
						// If the first item has no known name, the whole array is left out. A null
						// first item has no known name either.
						return;
					}
				}
                
				writer.WriteStartElement(strTypeName);
				WriteValue(obj, writer, bCamelCase, iDecimals, strNamespace);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Save a Dictionary.
		/// </summary>
		/// <param name="dicValues">Dictionary to write.</param>
		/// <param name="writer">XmlWriter to use.</param>
		/// <param name="bCamelCase">
		/// Transform the name of members to camel notation.
		/// So "this_is_my_string" becomes "thisIsMyString".
		/// </param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		private static void WriteDictionary(IDictionary dicValues, XmlWriter writer, bool bCamelCase, string strNamespace)
		{
			string strTypeName = null;
			int iDecimalsKey = -1, iDecimalsValue = -1;
			foreach (object objKey in dicValues.Keys)
			{
				// The key and value types are resolved once, from the first entry. If the value
				// has no name, "item" is used.
				if (string.IsNullOrEmpty(strTypeName))
				{
					string strKeyTypeName;
					GetNameSerializeAttribute(objKey, strNamespace, out strKeyTypeName, out iDecimalsKey);
					GetNameSerializeAttribute(dicValues[objKey], strNamespace, out strTypeName, out iDecimalsValue);

					// Default dictionary type
					if (string.IsNullOrEmpty(strTypeName))
					{
						strTypeName = "item";
					}
				}

				writer.WriteStartElement(strTypeName);

				// Key
				writer.WriteStartElement("key");
				WriteValue(objKey, writer, bCamelCase, iDecimalsKey, strNamespace);
				writer.WriteEndElement();
			
				// Value
				writer.WriteStartElement("value");
				WriteValue(dicValues[objKey], writer, bCamelCase, iDecimalsValue, strNamespace);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Get name and decimals from SerializeAttribute on obj type or primitive type name.
		/// </summary>
		/// <param name="obj">The object to get Type from.</param>
		/// <param name="strNamespace">Namespace for serialization filtering.</param>
		/// <param name="strTypeName">Output type name.</param>
		/// <param name="iDecimals">Output decimals.</param>
		private static void GetNameSerializeAttribute(object obj, string strNamespace, out string strTypeName, out int iDecimals)
		{
			strTypeName = null;
			iDecimals = -1;
			if (obj == null)
			{
				return;
			}
			SerializeAttribute serializeAttribute = Reflection.GetSerializeAttributeCached(obj.GetType(), strNamespace);
			if (serializeAttribute != null)
			{
				// An attribute without a Name gives no name, so the caller writes nothing for that
				// array.
				if (serializeAttribute.Name == null)
					return;

				iDecimals = serializeAttribute.numDecimals;
				strTypeName = serializeAttribute.Name;
			}
			else
			{
				strTypeName = GetXmlPrimitiveTypeName(obj);
			}
		}

		#endregion
	}
}
