// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Jayrock.Json
{
	/// <summary>
	/// Writes JSON text; the writing (separators, escaping, indentation) is done by Newtonsoft.Json.
	/// Every call goes straight through to the TextWriter, so text the caller writes to the same
	/// TextWriter in between lands in order. Closing this writer closes the TextWriter.
	/// </summary>
	public class JsonTextWriter : JsonWriter
	{
		private readonly TextWriter m_writer;
		private readonly Newtonsoft.Json.JsonTextWriter m_jsonWriter;

		/// <summary>Writes into a string; ToString returns what was written.</summary>
		public JsonTextWriter()
			: this(new StringWriter(CultureInfo.InvariantCulture))
		{
		}

		public JsonTextWriter(TextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			m_writer = writer;
			m_jsonWriter = new Newtonsoft.Json.JsonTextWriter(writer);
			m_jsonWriter.Formatting = Formatting.None;
		}

		/// <summary>Indents the output, one member or element a line.</summary>
		public bool PrettyPrint
		{
			get { return m_jsonWriter.Formatting == Formatting.Indented; }
			set { m_jsonWriter.Formatting = value ? Formatting.Indented : Formatting.None; }
		}

		public override void WriteStartObject()
		{
			m_jsonWriter.WriteStartObject();
		}

		public override void WriteEndObject()
		{
			m_jsonWriter.WriteEndObject();
		}

		public override void WriteStartArray()
		{
			m_jsonWriter.WriteStartArray();
		}

		public override void WriteEndArray()
		{
			m_jsonWriter.WriteEndArray();
		}

		public override void WriteMember(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			m_jsonWriter.WritePropertyName(name);
		}

		public override void WriteString(string value)
		{
			if (value == null)
				m_jsonWriter.WriteNull();
			else
				m_jsonWriter.WriteValue(value);
		}

		public override void WriteNumber(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			m_jsonWriter.WriteRawValue(value);
		}

		public override void WriteBoolean(bool value)
		{
			m_jsonWriter.WriteValue(value);
		}

		public override void WriteNull()
		{
			m_jsonWriter.WriteNull();
		}

		public override void Flush()
		{
			m_jsonWriter.Flush();
		}

		public override void Close()
		{
			m_jsonWriter.Close();
		}

		/// <summary>The text written so far when the TextWriter is a StringWriter.</summary>
		public override string ToString()
		{
			m_jsonWriter.Flush();
			return m_writer.ToString();
		}
	}
}
