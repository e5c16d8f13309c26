/*
 * Holds one recipient's link to a note, with a display name and per-user Read, Open, Owner and
 * Pinned flags. It can be serialized as a view model.
 */
using System;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Notes.Directory
{
    [Serialize]
    public class NoteUser : ViewBag
    {
        public NoteUser()
        {
        }

        /// <summary>
        /// The defaults come from the chained constructors. For example, NoteUser(5, 7) gives an
        /// empty display name, not owner, unread, open and unpinned.
        /// </summary>
        public NoteUser(int iNoteID, int iUserID)
            : this(iNoteID, iUserID, "", false)
        {
        }

        public NoteUser(int iNoteID, int iUserID, String strDisplayName, Boolean bIsOwner)
            : this(iNoteID, iUserID, strDisplayName, bIsOwner, false, true, false)
        {
        }

        public NoteUser(int iNoteID, int iUserID, String strDisplayName, Boolean bIsOwner, Boolean bRead, Boolean bOpen, Boolean bPinned)
        {
            NoteID = iNoteID;
            UserID = iUserID;
            DisplayName = strDisplayName;
            Read = bRead;
            Open = bOpen;
            Owner = bIsOwner;
            Pinned = bPinned;
        }

        [Serialize]
        public int NoteID { get; set; }

        [Serialize]
        public int UserID { get; set; }

        [Serialize]
        public String DisplayName { get; set; }

        [Serialize]
        public Boolean Read { get; set; }

        [Serialize]
        public Boolean Open { get; set; }

        /// <summary>
        /// NoteManager requires at least one owner per new note and marks owners as read when the
        /// note is saved.
        /// </summary>
        [Serialize]
        public Boolean Owner { get; set; }

        [Serialize]
        public Boolean Pinned { get; set; }
    }
}
