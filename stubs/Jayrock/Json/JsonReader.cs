// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;

namespace Jayrock.Json
{
	/// <summary>
	/// Forward-only reader of JSON tokens. The reader stands on one token (TokenClass, Text) and
	/// Read moves it to the next. It starts on BOF and ends on EOF. An object member's name is a
	/// token of its own (Member), followed by the member's value.
	/// </summary>
	public abstract class JsonReader : IDisposable
	{
		private JsonTokenClass m_tokenClass = JsonTokenClass.BOF;
		private string m_strText;
		private int m_iDepth;

		/// <summary>Kind of the current token.</summary>
		public JsonTokenClass TokenClass
		{
			get { return m_tokenClass; }
		}

		/// <summary>
		/// Text of the current token: the member name, the string, the number as written,
		/// "true"/"false" or "null"; null for the structural tokens.
		/// </summary>
		public string Text
		{
			get { return m_strText; }
		}

		/// <summary>
		/// Number of objects and arrays that enclose the current token. A start token and its end
		/// token stand at the same depth.
		/// </summary>
		public int Depth
		{
			get { return m_iDepth; }
		}

		public bool EOF
		{
			get { return m_tokenClass == JsonTokenClass.EOF; }
		}

		/// <summary>
		/// Moves to the next token; false once the input is used up (the reader then stands on EOF).
		/// </summary>
		public bool Read()
		{
			if (m_tokenClass == JsonTokenClass.EOF)
				return false;
			if (m_tokenClass == JsonTokenClass.Object || m_tokenClass == JsonTokenClass.Array)
				m_iDepth++;

			JsonTokenClass tokenClass;
			string strText;
			if (!ReadTokenImpl(out tokenClass, out strText))
			{
				tokenClass = JsonTokenClass.EOF;
				strText = null;
			}
			if (tokenClass == JsonTokenClass.EndObject || tokenClass == JsonTokenClass.EndArray)
				m_iDepth--;

			m_tokenClass = tokenClass;
			m_strText = strText;
			return tokenClass != JsonTokenClass.EOF;
		}

		/// <summary>
		/// Reads the next token from the input. Returns false at the end of the input.
		/// </summary>
		protected abstract bool ReadTokenImpl(out JsonTokenClass tokenClass, out string strText);

		/// <summary>
		/// Reads the first token if nothing was read yet. False when there is no content.
		/// </summary>
		public bool MoveToContent()
		{
			if (m_tokenClass == JsonTokenClass.BOF)
				Read();
			return !EOF;
		}

		/// <summary>
		/// Checks that the current token is of the given kind, moves past it and returns its text.
		/// </summary>
		public string ReadToken(JsonTokenClass expected)
		{
			MoveToContent();
			if (m_tokenClass != expected)
				throw new FormatException(string.Format("Found {0} where {1} was expected.", m_tokenClass, expected));
			string strText = m_strText;
			Read();
			return strText;
		}

		/// <summary>Reads a member name and moves to its value.</summary>
		public string ReadMember()
		{
			return ReadToken(JsonTokenClass.Member);
		}

		public string ReadString()
		{
			return ReadToken(JsonTokenClass.String);
		}

		public JsonNumber ReadNumber()
		{
			return new JsonNumber(ReadToken(JsonTokenClass.Number));
		}

		public bool ReadBoolean()
		{
			return ReadToken(JsonTokenClass.Boolean) == "true";
		}

		public void ReadNull()
		{
			ReadToken(JsonTokenClass.Null);
		}

		/// <summary>
		/// Moves past the current value, with all it contains. On a member name, the member and its
		/// value are skipped.
		/// </summary>
		public void Skip()
		{
			MoveToContent();
			if (m_tokenClass == JsonTokenClass.Member)
				Read();
			if (m_tokenClass == JsonTokenClass.Object || m_tokenClass == JsonTokenClass.Array)
			{
				int iDepth = m_iDepth;
				while (Read())
				{
					if ((m_tokenClass == JsonTokenClass.EndObject || m_tokenClass == JsonTokenClass.EndArray) && m_iDepth == iDepth)
						break;
				}
			}
			Read();
		}

		/// <summary>
		/// Leaves the object or array that encloses the current token: the rest of it is skipped
		/// and the reader moves past its end token. Standing on an end token, it only moves past
		/// that token.
		/// </summary>
		public void StepOut()
		{
			MoveToContent();
			if (m_tokenClass != JsonTokenClass.EndObject && m_tokenClass != JsonTokenClass.EndArray)
			{
				int iDepth = m_iDepth;
				while (Read())
				{
					if ((m_tokenClass == JsonTokenClass.EndObject || m_tokenClass == JsonTokenClass.EndArray) && m_iDepth == iDepth - 1)
						break;
				}
			}
			Read();
		}

		public virtual void Close()
		{
		}

		public void Dispose()
		{
			Close();
		}
	}
}
