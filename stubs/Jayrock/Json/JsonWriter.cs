// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Globalization;

namespace Jayrock.Json
{
	/// <summary>
	/// Forward-only JSON writer. Inside an object, WriteMember writes a member name and the next
	/// write is its value.
	/// </summary>
	public abstract class JsonWriter : IDisposable
	{
		public abstract void WriteStartObject();
		public abstract void WriteEndObject();
		public abstract void WriteStartArray();
		public abstract void WriteEndArray();
		public abstract void WriteMember(string name);

		/// <summary>Writes a string value; null is written as null.</summary>
		public abstract void WriteString(string value);

		/// <summary>Writes a number given as JSON number text.</summary>
		public abstract void WriteNumber(string value);

		public abstract void WriteBoolean(bool value);
		public abstract void WriteNull();

		public void WriteNumber(int value)
		{
			WriteNumber(value.ToString(CultureInfo.InvariantCulture));
		}

		public void WriteNumber(long value)
		{
			WriteNumber(value.ToString(CultureInfo.InvariantCulture));
		}

		public void WriteNumber(ulong value)
		{
			WriteNumber(value.ToString(CultureInfo.InvariantCulture));
		}

		public void WriteNumber(decimal value)
		{
			WriteNumber(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>NaN and the infinities have no JSON form and are written as null.</summary>
		public void WriteNumber(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
				WriteNull();
			else
				WriteNumber(value.ToString("R", CultureInfo.InvariantCulture));
		}

		public void WriteNumber(float value)
		{
			if (float.IsNaN(value) || float.IsInfinity(value))
				WriteNull();
			else
				WriteNumber(value.ToString("R", CultureInfo.InvariantCulture));
		}

		public virtual void Flush()
		{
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
