using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// Exception Thrown by NMEA Parser when the given sentence does not have the right format.
	/// </summary>
	public class NmeaFormatException : FormatException
	{
		/// <summary>
		/// Deriving from FormatException lets callers that catch FormatException handle NMEA errors
		/// too.
		/// </summary>
		public NmeaFormatException(string strMessage) : base(strMessage)
		{
		}

		public NmeaFormatException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}
	}

	/// <summary>
	/// Exception thrown by NMEA when it cannot build an NMEA Sentence from its parameters.
	/// </summary>
	public class NmeaBuildException : ArgumentException
	{
		/// <summary>
		/// Deriving from ArgumentException marks build failures as bad input parameters.
		/// </summary>
		public NmeaBuildException(string strMessage) : base(strMessage)
		{
		}
	}

	public class NmeaParserException : Exception
	{
		public NmeaParserException(string strMessage) : base(strMessage)
		{
		}

		public NmeaParserException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}
	}
}
