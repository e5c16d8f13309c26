using System;
using System.Collections.Generic;

namespace WelmeRel.IconLibrary
{
    /// <summary>
    /// Read-only access to stored icons through IconReaderDAO.
    /// </summary>
    public class IconReader: Privitix.DAO.BOReaderBase
    {
        #region Constructor
        public IconReader()
            : base()
        {
            this.DaoBaseObject = new WelmeRel.IconLibrary.DAO.IconReaderDAO();
        }
        #endregion

        #region Methods

        public IEnumerable<IconBag> GetIcons(Int32 iCategoryID)
        {
            return this.DAO.GetIcons(iCategoryID);
        }

        /// <summary>
        /// Returns a sequence rather than a single bag; an unknown ID can give an empty sequence.
        /// </summary>
        public IEnumerable<IconBag> GetIconByID(Int32 iIconID)
        {
            return this.DAO.GetIconByID(iIconID);
        }

        /// <summary>
        /// Looks an icon up by name alone. Names are the file names within a category, so the same
        /// name can occur in more than one category.
        /// </summary>
        public IconBag GetIconByName(String strIconName)
        {
            return this.DAO.GetIconByName(strIconName);
        }


        /// <summary>
        /// Gets all the icons that exist in the IconLibrary database.
        /// </summary>
        public IEnumerable<IconBag> GetAllIcons()
        {
            return this.DAO.GetAllIcons();
        }


        /// <summary>
        /// A simple property for accessing the data access object for this class.
        /// </summary>
        protected WelmeRel.IconLibrary.DAO.IconReaderDAO DAO
        {
            get { return (WelmeRel.IconLibrary.DAO.IconReaderDAO)this.DaoBaseObject; }
        }

        #endregion
    }
}
