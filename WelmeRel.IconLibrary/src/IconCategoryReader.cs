/*
 * Lists icon categories by delegating to a reader DAO that the constructor installs in the base
 * class. It also produces the entries shown for this category type in the privilege system,
 * labelling each category with its application when it has one.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.IconLibrary
{
    public class IconCategoryReader: Privitix.DAO.BOReaderBase, Privitix.IBORepresentationReaderTypeProvider, Privitix.IBORepresentationReader
    {
        #region Constructor
        public IconCategoryReader()
            : base()
        {
            // Must be set here because the DAO property below casts DaoBaseObject to this exact
            // DAO type.
            this.DaoBaseObject = new WelmeRel.IconLibrary.DAO.IconCategoryReaderDAO();
        }
        #endregion

        #region Methods

        public IEnumerable<IconCategoryBag> GetIconCategories(int iApplicationID)
        {
            return this.DAO.GetIconCategories(iApplicationID);
        }


        /// <summary>
        /// A simple property for accessing the data access object for this class.
        /// </summary>
        protected WelmeRel.IconLibrary.DAO.IconCategoryReaderDAO DAO
        {
            get { return (WelmeRel.IconLibrary.DAO.IconCategoryReaderDAO)this.DaoBaseObject; }
        }

        #endregion

        #region IBORepresentationReader Members

        public IEnumerable<Privitix.IBORepresentation> GetByApplication(int iApplicationID)
        {
            // Lazy: the DAO query runs only when the caller starts enumerating, and each result is
            // copied into a new bag holding just ID and Name.
            foreach (IconCategoryBag category in DAO.GetCategoriesExt())
            {
                IconCategoryBag temp = new IconCategoryBag();
                temp.ID = category.ID;
                // A non-zero ApplicationID adds the application name, so "Events" owned by
                // application "Fleet" is listed as "Events (Fleet)"; application 0 keeps the bare
                // name.
                if (category.ApplicationID != 0) 
                    temp.Name = category.Name + " (" + category.ApplicationName + ")";
                else 
                    temp.Name = category.Name;
                yield return temp;
            }
        }

        public Type RepresentingBOType
        {
            get { return typeof(IconCategoryWriter); }
        }

        #endregion
    }
}
