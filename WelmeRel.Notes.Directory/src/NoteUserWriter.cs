/*
 * Adds or edits one note recipient through a writer DAO. Callers add a recipient or load one by
 * user and note, set Read, Open or Pinned, and then call Update to save.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteUserWriter : BOItem
    {
        public NoteUserWriter()
        {
            SetDaoObject(DAO.NoteDAOFactory.GetDAOFactory().GetNoteUserWriterDAO());
        }

        public void AddUpdateNoteUser(NoteUser user)
        {
            m_DAO.AddUpdateNoteUser(user);
        }

        public void AddNoteUser(NoteUser user)
        {
            m_DAO.AddNoteUser(user);
        }

        /// <summary>
        /// This static method works on a separate DAO taken from the factory, not on any loaded
        /// instance, and returns the DAO's int result unchanged.
        /// </summary>
        public static int RemoveNoteUser(int iUserID, int iCount)
        {
            return DAO.NoteDAOFactory.GetDAOFactory().GetNoteUserWriterDAO().RemoveNoteUser(iUserID, iCount);
        }

        public bool Read
        {
            get { return m_DAO.Read; }
            set { m_DAO.Read = value; }
        }

        public bool Open
        {
            get { return m_DAO.Open; }
            set { m_DAO.Open = value; }
        }

        public int UserID
        {
            get { return m_DAO.UserID; }
            set { m_DAO.UserID = value; }
        }

		/// <summary>
		/// Write-only: the pinned value cannot be read back through this class.
		/// </summary>
		internal Boolean Pinned
		{
			set { m_DAO.Pinned = value; }
		}

        /// <summary>
        /// Call this before setting the flags, so that the following Update applies to that user's
        /// entry for that note.
        /// </summary>
        internal void LoadByUserIDAndNoteID(int iUserID, int iNoteID)
        {
            m_DAO.LoadByUserIDAndNoteID(iUserID, iNoteID);
        }

        private DAO.NoteUserWriterDAO m_DAO
        {
            get
            {
                return (DAO.NoteUserWriterDAO)this.DaoBaseObject;
            }
        }
    }
}
