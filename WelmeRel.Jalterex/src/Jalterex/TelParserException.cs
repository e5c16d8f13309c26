/*
 * Parse failure exception deriving from FormatException, so catch blocks for FormatException also
 * catch it.
 */
using System;
using WelmeRel.Jalterex;

namespace WelmeRel.Jalterex
{
    public class TelParserException : FormatException
    {
        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public TelParserException(string strMessage, Exception exInner)
            : base(strMessage, exInner)
        { }
        public TelParserException(string strMessage)
            : base(strMessage)
        { }
    }
}
