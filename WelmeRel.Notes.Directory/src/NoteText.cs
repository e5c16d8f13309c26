/*
 * Carries one message of a note: the note ID, the author's ID and display name, a timestamp and
 * the text. It can be serialized as a view model.
 */
using System;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Notes.Directory
{
    [Serialize]
    public class NoteText : ViewBag
    {
        public NoteText()
        {
        }

        /// <summary>
        /// DisplayName defaults to an empty string.
        /// </summary>
        public NoteText(int iNoteID, int iUserID, DateTime dateTime, String strText)
            : this(iNoteID, iUserID, dateTime, strText, "" )
        {
        }

        public NoteText(int iNoteID, int iUserID, DateTime dateTime, String strText, String strDisplayName)
        {
            NoteID = iNoteID;
            UserID = iUserID;
            Timestamp = dateTime;
            Text = strText;
            DisplayName = strDisplayName;
        }

        [Serialize]
        public int NoteID { get; set; }

        [Serialize]
        public int UserID { get; set; }

        [Serialize]
        public String DisplayName { get; set; }

        /// <summary>
        /// DateTime.MinValue counts as unset here; SaveNewNote replaces it with the note's start
        /// time.
        /// </summary>
        [Serialize]
        public DateTime Timestamp { get; set; }

        [Serialize]
        public String Text { get; set; }
    }
}
