/*
 * Writes and loads rows of the note-user table, which link one user to one note through Open,
 * Read, Owner and Pinned flags. Rows are addressed by the pair of user ID and note ID, so the
 * single-ID members of the inherited DAO base throw instead of loading. AddUpdateNoteUser first
 * loads any row for the pair through the inherited Fill and then copies the entity's values into
 * the current row. AddNoteUser alone sets those values without that lookup. Removal of rows is
 * left to subclasses.
 */
using System;
using WelmeRel.Notes.Directory;
using static WelmeRel.Notes.Directory.Entities;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    internal abstract class NoteUserWriterDAO : DAOItem
    {
        #region Construcors

        public NoteUserWriterDAO()
            : base(NoteUserTable.TableName)
        {

        }

        #endregion

        #region Functions

        public void AddUpdateNoteUser(NoteUser user)
        {
            // Same pair lookup as LoadByUserIDAndNoteID, but an empty result raises no error, so
            // the values below are written whether or not a row was found.
            string query = "SELECT * FROM " + NoteUserTable.TableName + " WHERE " + NoteUserTable.UserID + " = " + user.UserID + " AND " + NoteUserTable.NoteID + " = " + user.NoteID;
            Fill(query);
            AddNoteUser(user);
        }

        public void AddNoteUser(NoteUser user)
        {
            // NoteID goes through the table-qualified SetInteger overload, and the remaining
            // columns go through the properties below.
            SetInteger(NoteUserTable.TableName, NoteUserTable.NoteID, user.NoteID);
            UserID = user.UserID;
            Open = user.Open;
            Read = user.Read;
            Owner = user.Owner;
            Pinned = user.Pinned;
        }

        public abstract int RemoveNoteUser(int iUserID, int iCount);


        #endregion Functions

        #region DAO Class

        /// <summary>
        /// A note-user row has no single-column key, so callers identify one by user and note
        /// together.
        /// </summary>
        public override int ID
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override void LoadByID(int iID)
        {
            throw new NotSupportedException("Load by ID is not supported");
        }

        internal void LoadByUserIDAndNoteID(int iUserID, int iNoteID)
        {
            string query = "SELECT * FROM " + NoteUserTable.TableName + " WHERE " + NoteUserTable.UserID + " = " + iUserID + " AND " + NoteUserTable.NoteID + " = " + iNoteID;
            Fill(query);
            // An empty result after Fill means there is no row for that pair, and it is reported
            // as NotFoundException.
            if (IsBaseEmpty)
            {
                throw new NotFoundException("NoteUser not found");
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

        public bool Read
        {
            get
            {
                return GetBool(NoteUserTable.Read);
            }
            set
            {
                SetBool(NoteUserTable.Read, value);
            }
        }

        public bool Open
        {
            get
            {
                return GetBool(NoteUserTable.Open);
            }
            set
            {
                SetBool(NoteUserTable.Open, value);
            }
        }

        public bool Owner
        {
            get
            {
                return GetBool(NoteUserTable.Owner);
            }
            set
            {
                SetBool(NoteUserTable.Owner, value);
            }
        }

        public int UserID
        {
            get
            {
                return GetInteger(NoteUserTable.UserID);
            }
            set
            {
                SetInteger(NoteUserTable.UserID, value);
            }
        }

        public bool Pinned
        {
            get
            {
                return GetBool(NoteUserTable.Pinned);
            }
            set
            {
                SetBool(NoteUserTable.Pinned, value);
            }
        }

        #endregion
    }
}
