// Stands in for the old Jint 0.9 API (Jint.Json.JintJsonWriter); hands the work to Jint 2.10.4.
using System.IO;
using Jayrock.Json;

namespace Jint.Json
{
	/// <summary>
	/// The JSON text writer that JsonConverter writes script values with; ToString gives the
	/// text written so far when the TextWriter is a StringWriter.
	/// </summary>
	public class JintJsonWriter : JsonTextWriter
	{
		public JintJsonWriter(TextWriter writer)
			: base(writer)
		{
		}
	}
}
