/*
 * Edits one note category record and its note links through a writer DAO. Callers add or load a
 * category, change it, and then call Update to persist the change.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteCategoryWriter : BOItem
    {
        public NoteCategoryWriter()
        {
            SetDaoObject(DAO.NoteDAOFactory.GetDAOFactory().GetNoteCategoryWriterDAO());
        }

        internal void AddNoteCategory(NoteCategory category)
        {
            m_DAO.AddNoteCategory(category);
        }

        /// <summary>
        /// Loads the category by ID and appends the note ID to that category's NoteIDs list.
        /// Nothing is stored until the caller calls Update.
        /// </summary>
        internal void AddCategoryToNote(int iNoteID, NoteCategory category)
        {
            LoadByID(category.ID);
            m_DAO.NoteIDs.Add(iNoteID);
        }

        /// <summary>
        /// Mirrors AddCategoryToNote: removes the note ID from the loaded category's NoteIDs list,
        /// to be saved by a later Update.
        /// </summary>
        internal void RemoveCategoryFromNote(int iNoteID, NoteCategory category)
        {
            LoadByID(category.ID);
            m_DAO.NoteIDs.Remove(iNoteID);
        }
        private DAO.NoteCategoryWriterDAO m_DAO
        {
            get
            {
                return (DAO.NoteCategoryWriterDAO)this.DaoBaseObject;
            }
        }

        internal String Name
        {
            get
            {
                return m_DAO.Name;
            }
            set
            {
                m_DAO.Name = value;
            }
        }

        internal String Description
        {
            get
            {
                return m_DAO.Description;
            }
            set
            {
                m_DAO.Description = value;
            }
        }
    }
}
