/*
 * Lists the texts of one note by forwarding the note ID to a reader DAO that the constructor gets
 * from NoteDAOFactory.
 */
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteTextReader : BOReaderBase
    {
        public NoteTextReader()
        {
            this.DaoBaseObject = DAO.NoteDAOFactory.GetDAOFactory().GetNoteTextReaderDAO();
        }

        public IEnumerable<NoteText> GetNoteTextsByNoteID(int iNoteID)
        {
            return m_DAO.GetNoteTextsByNoteID(iNoteID);
        }

        /// <summary>
        /// Casts the stored DAO to its concrete type on each access.
        /// </summary>
        private WelmeRel.Notes.Directory.DAO.NoteTextReaderDAO m_DAO
        {
            get
            {
                return (WelmeRel.Notes.Directory.DAO.NoteTextReaderDAO)this.DaoBaseObject;
            }
        }
    }
}
