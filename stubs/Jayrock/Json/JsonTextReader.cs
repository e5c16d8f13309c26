// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Jayrock.Json
{
	/// <summary>
	/// Reads JSON text; the tokenizing is done by Newtonsoft.Json. Closing the reader closes the
	/// TextReader it reads from.
	/// </summary>
	public class JsonTextReader : JsonReader
	{
		private readonly Newtonsoft.Json.JsonTextReader m_reader;

		public JsonTextReader(TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			m_reader = new Newtonsoft.Json.JsonTextReader(reader);
			// Strings stay strings and floats keep their full double value; conversions are left to
			// the importers.
			m_reader.DateParseHandling = DateParseHandling.None;
			m_reader.FloatParseHandling = FloatParseHandling.Double;
			m_reader.SupportMultipleContent = true;
		}

		protected override bool ReadTokenImpl(out JsonTokenClass tokenClass, out string strText)
		{
			while (true)
			{
				bool bRead;
				try
				{
					bRead = m_reader.Read();
				}
				catch (JsonReaderException e)
				{
					throw new FormatException(e.Message, e);
				}
				if (!bRead)
				{
					tokenClass = JsonTokenClass.EOF;
					strText = null;
					return false;
				}

				strText = null;
				switch (m_reader.TokenType)
				{
					case JsonToken.StartObject:
						tokenClass = JsonTokenClass.Object;
						return true;
					case JsonToken.EndObject:
						tokenClass = JsonTokenClass.EndObject;
						return true;
					case JsonToken.StartArray:
						tokenClass = JsonTokenClass.Array;
						return true;
					case JsonToken.EndArray:
						tokenClass = JsonTokenClass.EndArray;
						return true;
					case JsonToken.PropertyName:
						tokenClass = JsonTokenClass.Member;
						strText = (string)m_reader.Value;
						return true;
					case JsonToken.String:
						tokenClass = JsonTokenClass.String;
						strText = (string)m_reader.Value;
						return true;
					case JsonToken.Integer:
						tokenClass = JsonTokenClass.Number;
						strText = Convert.ToString(m_reader.Value, CultureInfo.InvariantCulture);
						return true;
					case JsonToken.Float:
						tokenClass = JsonTokenClass.Number;
						strText = ((double)m_reader.Value).ToString("R", CultureInfo.InvariantCulture);
						return true;
					case JsonToken.Boolean:
						tokenClass = JsonTokenClass.Boolean;
						strText = (bool)m_reader.Value ? "true" : "false";
						return true;
					case JsonToken.Null:
					case JsonToken.Undefined:
						tokenClass = JsonTokenClass.Null;
						strText = "null";
						return true;
					default:
						// Comments and the like carry no data.
						continue;
				}
			}
		}

		public override void Close()
		{
			m_reader.Close();
		}
	}
}
