/*
 * Queries notes through a reader DAO that the constructor gets from NoteDAOFactory. Each method
 * forwards to one DAO call and fills in fixed values for any arguments a caller leaves out.
 * Missing time bounds become DateTime.MinValue and DateTime.MaxValue. The DAO's parameter order
 * differs from these public signatures, so arguments are reordered when passed on.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteReader : BOReaderBase
    {
        public NoteReader()
        {
            this.DaoBaseObject = DAO.NoteDAOFactory.GetDAOFactory().GetNoteReaderDAO();
        }

        public IEnumerable<Note> GetNotesByObjectID(int iObjectID, int iAppID, int iUserID, NoteType noteType, int iStartIndex, int iCount)
        {
            // When no range is supplied, DateTime.MinValue is passed as the lower bound and
            // DateTime.MaxValue as the upper bound.
            return GetNotesByObjectID(iObjectID, iAppID, iUserID, noteType, iStartIndex, iCount, DateTime.MinValue, DateTime.MaxValue);
        }

        public IEnumerable<Note> GetNotesByObjectID(int iObjectID, int iAppID, int iUserID, NoteType noteType, int iStartIndex, int iCount, DateTime dtMin, DateTime dtMax)
        {
            // The DAO takes the date bounds before the start index and count, which is the reverse
            // of this method's order.
            return m_DAO.GetNotesForObject(iObjectID, iAppID, iUserID, noteType, dtMin, dtMax, iStartIndex, iCount);
        }

        public Note GetNoteByID(int iNoteID)
        {
            return m_DAO.GetNoteByID(iNoteID);
        }

        public Note GetVanillaNoteByID(int iNoteID)
        {
            return m_DAO.GetVanillaNoteByID(iNoteID);
        }

        public IEnumerable<Note> GetUpdatedNotesForUser(int iUserID, int iAppID, DateTime dtSince, Boolean bIncludeClosed)
        {
            return m_DAO.GetUpdatedNotesForUser(iUserID, iAppID, dtSince, bIncludeClosed);
        }

        public IEnumerable<Note> GetUpdatedNotesForObject(int iObjectID, int iAppID, NoteType noteType, DateTime dtSince)
        {
            return m_DAO.GetUpdatedNotesForObject(iObjectID, iAppID, noteType, dtSince);
        }

        public IEnumerable<Note> GetNotesForUser(int iUserID, int iAppID, int iStartIndex, int iCount, Boolean bIncludeClosed)
        {
            // Passes the full DateTime span, as the object overload does, together with the
            // caller's start index and count.
            return m_DAO.GetNotesForUser(iUserID, iAppID, DateTime.MinValue, DateTime.MaxValue, iStartIndex, iCount, bIncludeClosed);
        }

        public IEnumerable<Note> GetNotesForUser(int iUserID, int iAppID, DateTime dtMin, DateTime dtMax, int iCount, bool bIncludeClosed)
        {
            // This overload passes 0 as the start index, together with the caller's count and
            // range.
            return m_DAO.GetNotesForUser(iUserID, iAppID, dtMin, dtMax, 0, iCount, bIncludeClosed);
        }

        public IEnumerable<Note> GetNotesByCategory(NoteCategory category)
        {
            // Wraps the single category in a one-element list, because the DAO call takes a list
            // of categories.
            return m_DAO.GetNotesByCategory(new List<NoteCategory>() { category });
        }

        public IEnumerable<Note> GetNotesByCategoryForUser(NoteCategory category, int iUserID, DateTime dtMin, DateTime dtMax, Boolean bIncludeClosed)
        {
            return m_DAO.GetNotesByCategoryForUser(category, iUserID, dtMin, dtMax, bIncludeClosed);
        }

        public IEnumerable<Note> GetNotesByCategoryForObject(NoteCategory category, int iObjectID, NoteType type, DateTime dtMin, DateTime dtMax)
        {
            return m_DAO.GetNotesByCategoryForObject(category, iObjectID, type, dtMin, dtMax);
        }

        public IEnumerable<Note> GetNotesByUserAndSearchString(int iUserID, int iAppID, String strSearchString, DateTime dtMin, DateTime dtMax, Boolean bIncludeClosed)
        {
            // Passes the fixed values 0, -1 and false for the DAO's trailing parameters.
            return m_DAO.GetNotesByUserAndSearchString(iUserID, iAppID, strSearchString, dtMin, dtMax, bIncludeClosed, 0, -1, false);
        }

        public IEnumerable<Note> GetNotesByObjectAndSearchString(int iObjectID, int iAppID, int iUserID, NoteType noteType, String strSearchString, DateTime dtMin, DateTime dtMax)
        {
            // Passes two fixed -1 values before the search string and a fixed false after it.
            return m_DAO.GetNotesByObjectAndSearchString(iObjectID, iAppID, iUserID, noteType, dtMin, dtMax, -1, -1, strSearchString, false);
        }

        /// <summary>
        /// Casts DaoBaseObject to the concrete reader DAO on each access. If a DAO of another type
        /// were assigned, every query would throw InvalidCastException.
        /// </summary>
        private WelmeRel.Notes.Directory.DAO.NoteReaderDAO m_DAO
        {
            get
            {
                return (WelmeRel.Notes.Directory.DAO.NoteReaderDAO)this.DaoBaseObject;
            }
        }
    }
}
