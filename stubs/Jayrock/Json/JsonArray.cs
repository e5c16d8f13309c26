// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Collections;
using Jayrock.Json.Conversion;

namespace Jayrock.Json
{
	/// <summary>
	/// A JSON array: a list of values. ToString gives the array as compact JSON text.
	/// </summary>
	[Serializable]
	public class JsonArray : ArrayList, IJsonImportable, IJsonExportable
	{
		public JsonArray()
		{
		}

		/// <summary>Number of values (same as Count).</summary>
		public int Length
		{
			get { return Count; }
		}

		/// <summary>Appends a value.</summary>
		public void Put(object value)
		{
			Add(value);
		}

		/// <summary>
		/// Returns a new array with the values of this one followed by the given values, as
		/// JavaScript's Array.concat does: a value that is itself an array adds its elements, any
		/// other value is added as it is. This array is left unchanged.
		/// </summary>
		public JsonArray Concat(params object[] values)
		{
			JsonArray result = new JsonArray();
			result.AddRange(this);
			if (values != null)
			{
				foreach (object value in values)
				{
					if (value is ICollection && !(value is IDictionary))
						result.AddRange((ICollection)value);
					else
						result.Add(value);
				}
			}
			return result;
		}

		public void Import(ImportContext context, JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (context == null)
				context = new ImportContext();
			reader.ReadToken(JsonTokenClass.Array);
			while (reader.TokenClass != JsonTokenClass.EndArray)
				Add(context.Import(reader));
			reader.Read();
		}

		public void Export(ExportContext context, JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (context == null)
				context = new ExportContext();
			writer.WriteStartArray();
			foreach (object value in this)
				context.Export(value, writer);
			writer.WriteEndArray();
		}

		public override string ToString()
		{
			return JsonConvert.ExportToString(this);
		}
	}
}
