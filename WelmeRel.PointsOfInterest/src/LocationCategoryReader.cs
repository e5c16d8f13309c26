/*
 * Reads location categories through a LocationCategoryReaderDAO that the constructor installs.
 * Category names starting with an underscore are left out of both the session listing and
 * GetByApplication. The ID lookups copy the DAO results into arrays.
 */
namespace WelmeRel.PointsOfInterest
{
    using System;
    using System.Data.SqlClient;
    using System.Collections;
    
    using Privitix;
    using Privitix.Threading;
    using Privitix.Directory;
    using Privitix.DAO;

    using System.Collections.Generic;

    using WelmeRel.PointsOfInterest.DAO;
    
    public class LocationCategoryReader : BOReaderBase, IBORepresentationReader, IBORepresentationReaderTypeProvider
    {
        public LocationCategoryReader()
        {
            DaoBaseObject = new LocationCategoryReaderDAO();
        }

        public LocationCategoryReaderDAO DAO
        {
            get
            { return (LocationCategoryReaderDAO)DaoBaseObject; }
        }

        public IEnumerable<LocationCategoryBag> GetCategoriesBySession(Session session)
        {
            foreach (var cat in GetCategories())
            {
                // A category is listed only if the session holds the read privilege for that
                // category's ID.
                if (!cat.Name.StartsWith("_") && session.CheckApplicationPrivilege("_ReadLocationCategory", cat.ID))
                {
                    var newcat = cat;
                    // Two more privileges are checked against the same category ID to set the edit
                    // flags.
                    newcat.Editable = session.CheckApplicationPrivilege("_EditLocationCategory", cat.ID);
                    newcat.EditableLocations = session.CheckApplicationPrivilege("_EditLocation", cat.ID);
                    // The method is an iterator, so the privilege checks run while the caller
                    // enumerates, not when the method is called.
                    yield return newcat;
                }
            }
        }

        public IEnumerable<LocationCategoryBag> GetCategoriesByApplication(int iApplicationID)
        {
            return DAO.GetCategoriesByApplication(iApplicationID);
        }

        public int[] GetCategoryIDsByApplication(int iApplicationID)
        {
            // The DAO sequence is enumerated once into a list and returned as an array.
            return (new List<int>(DAO.GetCategoryIDsByApplication(iApplicationID))).ToArray();
        }

        internal int[] GetApplicationIDsByCategory(int iCategoryID)
        {
            return (new List<int>(DAO.GetApplicationIDsByCategory(iCategoryID))).ToArray();
        }

		public IEnumerable<LocationCategoryBag> GetCategories()
        {
            return DAO.GetCategoriesExt();
        }

        public IEnumerable<IBORepresentation> GetByApplication(int iApplicationID)
        {
            foreach (var item in DAO.GetCategoriesExt())
            {
                if (!item.Name.StartsWith("_"))
                {
                    var loocat = new LocationCategoryBag();
                    loocat.ID = item.ID;
                    // The label joins both names, e.g. Name "Depots" with ApplicationName "Fleet"
                    // gives "Depots (Fleet)".
                    loocat.Name = item.Name + " (" + item.ApplicationName + ")";
                    yield return loocat;
                }
            }        
        }

        #region IBORepresentationReader Members

        public System.Type RepresentingBOType
        {
            // Objects this reader represents map to LocationCategoryWriter.
            get { return typeof(LocationCategoryWriter); }
        }

        #endregion
    }
}
