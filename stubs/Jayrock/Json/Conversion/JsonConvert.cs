// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.IO;

namespace Jayrock.Json.Conversion
{
	/// <summary>
	/// Shortcuts for converting between JSON text and objects (see ImportContext, ExportContext).
	/// </summary>
	public static class JsonConvert
	{
		/// <summary>Reads one JSON value as JsonObject, JsonArray, string, JsonNumber, bool or null.</summary>
		public static object Import(string text)
		{
			return Import(AnyType.Value, text);
		}

		public static object Import(JsonReader reader)
		{
			return new ImportContext().Import(reader);
		}

		/// <summary>Reads one JSON value as an instance of the given type.</summary>
		public static object Import(Type type, string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
				return new ImportContext().Import(type, reader);
		}

		public static void Export(object value, JsonWriter writer)
		{
			new ExportContext().Export(value, writer);
		}

		/// <summary>The value as compact JSON text.</summary>
		public static string ExportToString(object value)
		{
			using (StringWriter sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
			{
				JsonTextWriter writer = new JsonTextWriter(sw);
				Export(value, writer);
				writer.Flush();
				return sw.ToString();
			}
		}
	}
}
