/*
 * Raised when a note rule is broken, such as a missing owner or an unknown note ID.
 */
using System;

namespace WelmeRel.Notes.Directory
{
    public class NoteException : Exception
    {
        public NoteException(String strMessage)
            : base(strMessage)
        {
        }
    }
}
