/*
 * Saves and edits a single note record through a writer DAO and exposes the note's time range and
 * deleted flag. Every Update on a record not marked for removal restamps the DAO's DirtyTimestamp
 * with the current UTC time. NoteManager relies on this when it updates a note without any other
 * change.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteWriter : BOItem
    {
        public NoteWriter()
        {
            SetDaoObject(DAO.NoteDAOFactory.GetDAOFactory().GetNoteWriterDAO());
        }

        public void SaveNote(Note note)
        {
            m_DAO.SaveNote(note);
        }

        /// <summary>
        /// This static method uses its own DAO from the factory, independent of any loaded note,
        /// and returns the DAO's result unchanged.
        /// </summary>
        public static int RemoveNotes(int iObjectID, NoteType type, int iCount)
        {
            return DAO.NoteDAOFactory.GetDAOFactory().GetNoteWriterDAO().RemoveNotes(iObjectID, type, iCount);
        }

        internal DateTime MaxTimestamp
        {
            get
            {
                return m_DAO.MaxTimestamp;
            }
            set
            {
                m_DAO.MaxTimestamp = value;
            }
        }

        internal DateTime MinTimestamp
        {
            get
            {
                return m_DAO.MinTimestamp;
            }
            set
            {
                m_DAO.MinTimestamp = value;
            }
        }

        internal bool Deleted
        {
            get
            {
                return m_DAO.Deleted;
            }
            set
            {
                m_DAO.Deleted = value;
            }
        }

        /// <summary>
        /// The stamp is set before base.Update runs, so it is saved together with any other pending
        /// changes. It is skipped when the record is marked for removal.
        /// </summary>
        public override void Update()
        {
            if (!IsMarkedForRemoval)
                m_DAO.DirtyTimestamp = DateTime.UtcNow;

            base.Update();
        }

        private DAO.NoteWriterDAO m_DAO
        {
            get
            {
                return (DAO.NoteWriterDAO)this.DaoBaseObject;
            }
        }
    }
}
