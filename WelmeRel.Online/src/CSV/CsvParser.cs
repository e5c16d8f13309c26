using System;
using System.IO;
using NLog;

namespace WelmeRel.Online.CSV
{
	/// <summary>
	/// Parser for converting CSV to objects
	/// </summary>
	/// <typeparam name="T">Type of the object to create</typeparam>
    [Obsolete("Use Privitix.Parser.CsvParser instead")]
	public abstract class CsvParser<T> : Privitix.Parsers.CsvParser<T>
	{
		protected CsvParser(Stream stream) : base(stream)
		{
		}
	}

	public class CsvParserException : Exception
	{
		public CsvParserException(string message) : base(message)
		{
		}

        public CsvParserException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
