/*
 * Format error raised by the Taip parsing code, optionally wrapping the exception that caused it.
 */
using System;

namespace Privitix.Taip
{
	public class TaipFormatException : FormatException
	{
		public TaipFormatException(string strMessage) : base(strMessage)
		{
		}

		public TaipFormatException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}
	}
}
