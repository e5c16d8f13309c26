/*
 * Lists the recipients of one note by forwarding the note ID to a reader DAO that the constructor
 * gets from NoteDAOFactory.
 */
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteUserReader : BOReaderBase
    {
        public NoteUserReader()
        {
            this.DaoBaseObject = DAO.NoteDAOFactory.GetDAOFactory().GetNoteUserReaderDAO();
        }

        public IEnumerable<NoteUser> GetNoteUsersByNoteID(int iNoteID)
        {
            return m_DAO.GetNoteUsersByNoteID(iNoteID);
        }


        /// <summary>
        /// Casts DaoBaseObject back to the concrete reader type on every access.
        /// </summary>
        private WelmeRel.Notes.Directory.DAO.NoteUserReaderDAO m_DAO
        {
            get
            {
                return (WelmeRel.Notes.Directory.DAO.NoteUserReaderDAO)this.DaoBaseObject;
            }
        }
    }
}
