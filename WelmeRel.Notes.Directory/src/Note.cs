/*
 * Holds one note as a serializable view model: the application and object it belongs to, its type,
 * subject, texts, recipients, categories, time range and deleted flag. NoteManager reads the lists
 * when saving a new note and fills MinTimestamp and MaxTimestamp itself.
 */
using System;
using System.Collections.Generic;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Notes.Directory
{
    [Serialize]
    public class Note : ViewBag
    {
        /// <summary>
        /// Leaves every list null, so SaveNewNote throws NullReferenceException on such an instance
        /// unless NoteUsers and NoteTexts are set first.
        /// </summary>
        public Note()
        {
        }

        /// <summary>
        /// Starts with empty lists and not deleted. MinTimestamp starts at DateTime.MaxValue and
        /// MaxTimestamp at DateTime.MinValue.
        /// </summary>
        public Note(int iNoteID, int iAppID, int iObjectID, String strObjectName, NoteType type, String strSubject)
            : this(iNoteID, iAppID, iObjectID, strObjectName, type, strSubject, new List<NoteText>(), new List<NoteUser>(), new List<NoteCategory>(), DateTime.MaxValue, DateTime.MinValue, false)
        {
        }

        public Note(int iNoteID, int iAppID, int iObjectID, String strObjectName, NoteType type, String strSubject, List<NoteText> lstNoteText, List<NoteUser> lstNoteUsers, List<NoteCategory> lstNoteCategories, DateTime dtMin, DateTime dtMax, Boolean bDeleted)
        {
            ID = iNoteID;
            AppID = iAppID;
            ObjectID = iObjectID;
            ObjectName = strObjectName;
            NoteType = type;
            Subject = strSubject;
            NoteTexts = lstNoteText;
            NoteUsers = lstNoteUsers;
            NoteCategories = lstNoteCategories;
            MinTimestamp = dtMin;
            MaxTimestamp = dtMax;
            Deleted = bDeleted;
        }

        /// <summary>
        /// This is the only property given an explicit serialized name.
        /// </summary>
        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public int AppID { get; set; }

        [Serialize]
        public int ObjectID { get; set; }

        [Serialize]
        public string ObjectName { get; set; }

        [Serialize]
        public NoteType NoteType { get; set; }

        [Serialize]
        public String Subject { get; set; }

        [Serialize]
        public List<NoteText> NoteTexts { get; set; }

        [Serialize]
        public List<NoteUser> NoteUsers { get; set; }

        [Serialize]
        public List<NoteCategory> NoteCategories { get; set; }

        [Serialize]
        public DateTime MaxTimestamp { get; set; }

        [Serialize]
        public DateTime MinTimestamp { get; set; }

        [Serialize]
        public Boolean Deleted { get; set; }
        
    }
}
