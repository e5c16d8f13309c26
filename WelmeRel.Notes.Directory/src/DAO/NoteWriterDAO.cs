/*
 * Maps a Note entity onto one row of the note table and loads rows by note_id. SaveNote copies the
 * application, object, type, subject, both timestamps and the deleted flag into the current row.
 * DirtyTimestamp is write-only and is not set by SaveNote. Deleting notes for an object is left to
 * database-specific subclasses, which build their own row-limited DELETE.
 */
using System;
using WelmeRel.Notes.Directory;
using static WelmeRel.Notes.Directory.Entities;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    internal abstract class NoteWriterDAO : DAOItem
    {
        #region Construcors

        public NoteWriterDAO()
            : base(NoteTable.TableName)
        {

        }
        #endregion

        #region Functions

        public void SaveNote(Note note)
        {
            SetInteger(NoteTable.TableName, NoteTable.ApplicationID, note.AppID);
            SetInteger(NoteTable.TableName, NoteTable.ObjectID, note.ObjectID);
            // The type is stored as the enum name, so NoteType.User is written as "User" and not
            // as 1.
            SetString(NoteTable.TableName, NoteTable.NoteType, note.NoteType.ToString());
            SetString(NoteTable.TableName, NoteTable.Subject, note.Subject);
            MinTimestamp = note.MinTimestamp;
            MaxTimestamp = note.MaxTimestamp;
            Deleted = note.Deleted;
        }

        public abstract int RemoveNotes(int iObjectID, NoteType type, int iCount);
        #endregion Functions

        #region DAO Class

        public override void LoadByID(int iID)
        {
            // The key column is written as the literal note_id rather than as a NoteTable member.
            string query = string.Format("SELECT * FROM {0} WHERE note_id = {1}", NoteTable.TableName, iID);
            Fill(query);
            if (IsBaseEmpty)
            {
                throw new NotFoundException(string.Format("ID {0} not found in {1}", iID, NoteTable.TableName));
            }
        }

        public override string BOType
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Read and written through the base's UTC date-time helpers, as is MaxTimestamp.
        /// </summary>
        public DateTime MinTimestamp
        {
            get
            {
                return GetUtcDateTime(NoteTable.MinTimestamp);
            }
            set
            {
                SetUtcDateTime(NoteTable.MinTimestamp, value);
            }
        }

        public DateTime MaxTimestamp
        {
            get
            {
                return GetUtcDateTime(NoteTable.MaxTimestamp);
            }
            set
            {
                SetUtcDateTime(NoteTable.MaxTimestamp, value);
            }
        }

        /// <summary>
        /// There is no getter, so the column can be set but not read back through this class.
        /// </summary>
        public DateTime DirtyTimestamp
        {
            set
            {
                SetUtcDateTime(NoteTable.DirtyTimestamp, value);
            }
        }

        public bool Deleted
        {
            get
            {
                return GetBool(NoteTable.Deleted);
            }
            set
            {
                SetBool(NoteTable.Deleted, value);
            }
        }

        #endregion
    }
}
