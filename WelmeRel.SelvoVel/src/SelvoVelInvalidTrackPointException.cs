/*
 * Exception for an invalid track point; deriving from FormatException lets catch blocks for
 * FormatException handle it too.
 */
using System;

namespace WelmeRel.SelvoVel
{
    public class SelvoVelInvalidTrackPointException : FormatException
    {
        public SelvoVelInvalidTrackPointException(string strMessage)
            : base(strMessage) {
        }

        /// <summary>
        /// Keeps the underlying cause available as InnerException.
        /// </summary>
        public SelvoVelInvalidTrackPointException(string strMessage, Exception exInner)
            : base(strMessage, exInner) {
        }
    }
}
