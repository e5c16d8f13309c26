/*
 * Reads note categories through a DAO that the constructor gets once from NoteDAOFactory. Each
 * query method forwards its arguments unchanged: to list categories for one application, to find
 * one by name within an application, or to list the categories of one note.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteCategoryReader : BOReaderBase
    {
        public NoteCategoryReader()
        {
            this.DaoBaseObject = DAO.NoteDAOFactory.GetDAOFactory().GetNoteCategoryReaderDAO();
        }

        public IEnumerable<NoteCategory> GetNoteCategoriesForApplication(int iAppID)
        {
            return m_DAO.GetNoteCategoriesForApplication(iAppID);
        }

        public NoteCategory GetCategoryByNameAndApplication(String strCategory, int iAppID)
        {
            return m_DAO.GetCategoryByNameAndApplication(strCategory, iAppID);
        }

        internal IEnumerable<NoteCategory> GetNoteCategories(int iNoteID)
        {
            return m_DAO.GetNoteCategories(iNoteID);
        }

        /// <summary>
        /// Casts the stored DaoBaseObject back to the concrete reader DAO on every access.
        /// </summary>
        private WelmeRel.Notes.Directory.DAO.NoteCategoryReaderDAO m_DAO
        {
            get
            {
                return (WelmeRel.Notes.Directory.DAO.NoteCategoryReaderDAO)this.DaoBaseObject;
            }
        }
    }
}
