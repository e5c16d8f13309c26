using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace WelmeRel.Online.CSV
{
	/// <summary>Parse CSV formatted stream</summary>
	/// <remarks>
	/// - Supporting UTF8/Stream
	/// - Supporting string parsing with empty value
	/// </remarks>
	public static class CSVStreamReader
	{
		/// <summary>
		/// Reads one character and folds a CR or CRLF line ending into a single '\n', so rows end
		/// the same way whatever line endings the file uses. A lone CR also becomes '\n'.
		/// </summary>
		private static int m_read(StreamReader reader)
		{
			int ch = reader.Read();
			if (ch == 13)
			{
				if (reader.Peek() == 10) // next character is '\n'
					reader.Read(); // skip the '\n'
				return 10; // convert to just '\n'.
			}
			return ch;
		}

		/// <summary>Reads the entire CSV file into memory</summary>
		/// <remarks>
		/// The returned data is structured as an array of rows, with each
		/// row being an array of columns.
		/// </remarks>
		public static List<string[]> Read(Stream stream)
		{
			// Disposing the StreamReader also closes the caller's stream. Its default encoding is
			// UTF-8, and it detects a byte order mark.
			using (StreamReader reader = new StreamReader(stream))
			{
				// Have we encountered a quotation mark at the beginning of the
				// current column?
				bool inQuotes = false;

				// The current row being parsed.
				List<string> columns = new List<string>();

				// The data being parsed.
				List<string[]> data = new List<string[]>();

				// The current column being parsed.
				StringBuilder worker = new StringBuilder();

				// The previous character.
				int prevChar = -1;

				// The next character in the stream.
				int nextChar = -1;

				// An empty stream never enters the inner read, so it still yields one row holding
				// a single null column.
				while (true)
				{
					// Quoted text is read with Read, not m_read, so CR and CRLF inside quotes are
					// kept as written.
					if (inQuotes)
					{
						// Skip all characters until the closing quotation mark,
						// inserting them into the column.
						while ((nextChar = reader.Read()) != '"')
						{
							// EndOfStream is checked after the character is consumed, so a quoted
							// field with no closing quote throws.
							if (reader.EndOfStream)
								throw new Exception(string.Format(
									@"Could not parse CSV after row {0}, column {1}.",
									data.Count, columns.Count));

							worker.Append((char)nextChar);
							prevChar = nextChar;
						}

						// If the next character is a quotation mark ("""), then
						// we must insert a '"' character into the column.
						if ((nextChar = reader.Peek()) == '"')
						{
							// A doubled quote adds one '"' and stays in quote mode. For example,
							// "a""b" reads as a"b.
							reader.Read(); // Skip a '"'
							worker.Append('"');
						}
						else
						{
							// Setting prevChar marks the column as read, so a quoted empty field
							// "" becomes an empty string rather than null.
							prevChar = '"';
							inQuotes = false;
						}
					}
					else
					{
						// Read all available characters into the column,
						// excluding quotation marks.
						while (
							// break this loop if at the end of the stream
							!reader.EndOfStream &&
							// read the next character
							(nextChar = m_read(reader)) != ',' &&
							// break if the next character is a delimiter (comma, newline, or quote)
							nextChar != '\n' && nextChar != '"')
						{
							worker.Append((char)nextChar);
							prevChar = nextChar;
						}

						// If the next character is a comma, then insert a column break.
						if (nextChar == ',')
						{
							// A column where nothing was read is stored as null, not "". For
							// example, a,,"" gives "a", null, "".
							columns.Add(prevChar == -1 ? null : worker.ToString());
							worker = new StringBuilder();
							// Clearing nextChar keeps the newline and quote checks below from
							// firing for this comma.
							nextChar = -1;

							// Start the next column as empty unless the stream has ended.
							if (!reader.EndOfStream)
								prevChar = -1;
						}

						// If we're at the end of the stream, insert the column,
						// and the row, into the data.
						if (reader.EndOfStream)
						{
							// Every row must have as many columns as the first row, or the parse
							// throws.
							columns.Add(prevChar == -1 ? null : worker.ToString());

							// Rows must have the matching amount of columns.
							if (data.Count > 0 && data[0].Length != columns.Count)
								throw new Exception(string.Format(
									"Bad CSV file: row {0} has {1} columns; {2} expected.",
									data.Count, columns.Count, data[0].Length));

							data.Add(columns.ToArray());
							break;
						}

						// If we're at the end of the line, insert the column,
						// and clear the worker.
						if (nextChar == '\n')
						{
							columns.Add(prevChar == -1 ? null : worker.ToString());

							// Rows must have the matching amount of columns.
							if (data.Count > 0 && data[0].Length != columns.Count)
								throw new Exception(string.Format(
									"Bad CSV file: row {0} has {1} columns; {2} expected.",
									data.Count, columns.Count, data[0].Length));

							data.Add(columns.ToArray());
							columns.Clear();
							worker = new StringBuilder();
							prevChar = -1;
							nextChar = -1;
						}

						// If this is an empty column with a quotation mark,
						// begin quotation mode.
						else if (nextChar == '"')
						{
							// Any quote outside quote mode starts quote mode, even mid-column, and
							// text already read is kept. For example, a"b"c reads as abc.
							inQuotes = true;
						}
					}
				}
				return data;
			}
		}
	}
}
