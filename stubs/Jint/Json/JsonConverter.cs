// Stands in for the old Jint 0.9 API (Jint.Json.JsonConverter); hands the work to Jint 2.10.4.
extern alias JintReal;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Jint.Native;
using ArrayInstance = JintReal::Jint.Native.Array.ArrayInstance;
using DateInstance = JintReal::Jint.Native.Date.DateInstance;
using FunctionInstance = JintReal::Jint.Native.Function.FunctionInstance;
using IObjectWrapper = JintReal::Jint.Runtime.Interop.IObjectWrapper;
using JavaScriptException = JintReal::Jint.Runtime.JavaScriptException;
using JsValue = JintReal::Jint.Native.JsValue;
using ObjectInstance = JintReal::Jint.Native.Object.ObjectInstance;
using TypeConverter = JintReal::Jint.Runtime.TypeConverter;

namespace Jint.Json
{
	/// <summary>
	/// JSON text to and from script values and .NET objects. Script objects and arrays are
	/// written member by member (undefined and function members are left out, and are null in
	/// arrays); dates and DateTime as ISO 8601 UTC text ("2014-05-01T10:20:30.000Z", which new
	/// Date(text) reads back); NaN and the infinities as null; wrapped and other .NET objects as
	/// Jayrock writes them (IJsonExportable objects write themselves).
	/// </summary>
	public static class JsonConverter
	{
		/// <summary>
		/// The JSON text of a value; null gives "null".
		/// </summary>
		public static string Serialize(object value)
		{
			using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
			using (JsonWriter writer = new JintJsonWriter(sw))
			{
				ExportValue(value, writer, new List<object>());
				return writer.ToString();
			}
		}

		/// <summary>
		/// Parses JSON text into script values of the engine whose global is given: a JsObject
		/// (JsArray for an array, JsNumber for a number; strings and booleans also come as
		/// JsObject), or null for JSON null and for null text. Text that is not JSON throws a
		/// JintException.
		/// </summary>
		public static object Deserialize(string strJson, IGlobal global)
		{
			JsGlobal jsGlobal = global as JsGlobal;
			if (jsGlobal == null)
				throw new ArgumentException("The global of a JintEngine is needed.", "global");
			if (strJson == null)
				return null;

			try
			{
				var engine = jsGlobal.Engine.Engine;
				return JsInstance.Wrap(engine.Json.Parse(JsValue.Undefined, new JsValue[] { new JsValue(strJson) }));
			}
			catch (JavaScriptException ex)
			{
				throw new JintException("Invalid JSON: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Writes one value to the writer. objectsInScope holds the objects being written around
		/// it; meeting one of them again throws InvalidOperationException.
		/// </summary>
		public static void ExportValue(object value, JsonWriter writer, List<object> objectsInScope)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (objectsInScope == null)
				objectsInScope = new List<object>();

			if (value == null || value is DBNull)
			{
				writer.WriteNull();
				return;
			}

			JsInstance instance = value as JsInstance;
			if (instance != null)
			{
				ExportScriptValue(instance.JsValue, writer, objectsInScope);
				return;
			}

			string str = value as string;
			if (str != null)
			{
				writer.WriteString(str);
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
					writer.WriteNumber(Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return;
				case TypeCode.UInt64:
					writer.WriteNumber((ulong)value);
					return;
				case TypeCode.Single:
				case TypeCode.Double:
					writer.WriteNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
					return;
				case TypeCode.Decimal:
					writer.WriteNumber((decimal)value);
					return;
				case TypeCode.DateTime:
					writer.WriteString(ToIsoText((DateTime)value));
					return;
			}

			IJsonExportable exportable = value as IJsonExportable;
			if (exportable != null)
			{
				exportable.Export(new ExportContext(), writer);
				return;
			}

			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				Enter(value, objectsInScope);
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					writer.WriteMember(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					ExportValue(entry.Value, writer, objectsInScope);
				}
				writer.WriteEndObject();
				objectsInScope.Remove(value);
				return;
			}

			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				Enter(value, objectsInScope);
				writer.WriteStartArray();
				foreach (object element in enumerable)
				{
					ExportValue(element, writer, objectsInScope);
				}
				writer.WriteEndArray();
				objectsInScope.Remove(value);
				return;
			}

			new ExportContext().Export(value, writer);
		}

		private static void ExportScriptValue(JsValue value, JsonWriter writer, List<object> objectsInScope)
		{
			if (value.IsUndefined() || value.IsNull())
			{
				writer.WriteNull();
				return;
			}
			if (value.IsBoolean())
			{
				writer.WriteBoolean(value.AsBoolean());
				return;
			}
			if (value.IsNumber())
			{
				writer.WriteNumber(value.AsNumber());
				return;
			}
			if (value.IsString())
			{
				writer.WriteString(value.AsString());
				return;
			}

			ObjectInstance obj = value.AsObject();

			IObjectWrapper wrapper = obj as IObjectWrapper;
			if (wrapper != null)
			{
				ExportValue(wrapper.Target, writer, objectsInScope);
				return;
			}

			DateInstance date = obj as DateInstance;
			if (date != null)
			{
				if (double.IsNaN(date.PrimitiveValue))
					writer.WriteNull();
				else
					writer.WriteString(ToIsoText(date.ToDateTime()));
				return;
			}

			if (obj is FunctionInstance)
			{
				writer.WriteNull();
				return;
			}

			if (obj.Class == "Number" || obj.Class == "String" || obj.Class == "Boolean")
			{
				ExportScriptValue(TypeConverter.ToPrimitive(value, JintReal::Jint.Runtime.Types.None), writer, objectsInScope);
				return;
			}

			Enter(obj, objectsInScope);

			ArrayInstance array = obj as ArrayInstance;
			if (array != null)
			{
				writer.WriteStartArray();
				uint iLength = TypeConverter.ToUint32(array.Get("length"));
				for (uint i = 0; i < iLength; i++)
				{
					JsValue element = array.Get(i.ToString(CultureInfo.InvariantCulture));
					if (element.IsObject() && element.AsObject() is FunctionInstance)
						writer.WriteNull();
					else
						ExportScriptValue(element, writer, objectsInScope);
				}
				writer.WriteEndArray();
			}
			else
			{
				writer.WriteStartObject();
				foreach (string strName in obj.GetOwnProperties()
					.Where(kv => kv.Value.Enumerable == true)
					.Select(kv => kv.Key)
					.ToList())
				{
					JsValue member = obj.Get(strName);
					if (member.IsUndefined() || (member.IsObject() && member.AsObject() is FunctionInstance))
						continue;

					writer.WriteMember(strName);
					ExportScriptValue(member, writer, objectsInScope);
				}
				writer.WriteEndObject();
			}

			objectsInScope.Remove(obj);
		}

		private static void Enter(object value, List<object> objectsInScope)
		{
			foreach (object o in objectsInScope)
			{
				if (ReferenceEquals(o, value))
					throw new InvalidOperationException("Converting circular structure to JSON");
			}
			objectsInScope.Add(value);
		}

		/// <summary>
		/// A DateTime of kind Local is converted to UTC; Utc and Unspecified are taken as UTC.
		/// </summary>
		private static string ToIsoText(DateTime dt)
		{
			DateTime dtUtc = dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt;
			return dtUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", CultureInfo.InvariantCulture);
		}
	}
}
