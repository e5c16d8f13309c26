/*
 * Exception type thrown when an MTP packet body cannot be parsed.
 */
using System;
using System.Net.Sockets;

namespace WelmeRel.Sierra
{
    public class MtpFormatException : FormatException
    {
        public MtpFormatException(string strMessage) : base(strMessage) { }
    }
}
