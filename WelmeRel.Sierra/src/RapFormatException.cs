/*
 * Format exception for RAP data; one constructor keeps the underlying exception as the inner
 * exception.
 */
using System;
using System.Net.Sockets;

namespace WelmeRel.Sierra
{
    public class RapFormatException : FormatException
    {
        public RapFormatException(string strMessage, Exception ex) : base(strMessage, ex) { }
        public RapFormatException(string strMessage) : base(strMessage) { }
    }
}
