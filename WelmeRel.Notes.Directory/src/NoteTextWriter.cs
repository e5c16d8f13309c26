/*
 * Inserts note texts through a writer DAO from NoteDAOFactory and is visible only inside this
 * assembly. Callers add a text and then call Update.
 */
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    class NoteTextWriter : BOItem
    {
        public NoteTextWriter()
        {
            SetDaoObject(DAO.NoteDAOFactory.GetDAOFactory().GetNoteTextWriterDAO());
        }

        public void AddNoteText(NoteText text)
        {
            m_DAO.AddNoteText(text);
        }

        private DAO.NoteTextWriterDAO m_DAO
        {
            get
            {
                return (DAO.NoteTextWriterDAO)this.DaoBaseObject;
            }
        }
    }
}
