/*
 * Lists location categories for a session. Categories come from LocationCategoryReaderDAO, names
 * starting with an underscore are dropped, and the rest pass through AuthorizedReader under the
 * "_ReadLocationCategory" right. The survivors are unboxed back to LocationCategoryBag. The
 * listing methods are iterators, so the DAO read and the authorization check run only when the
 * result is enumerated, and again on each enumeration. The full list and lookups by name go
 * straight to the DAO.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

using Privitix.Geo.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace Privitix.Geo
{
    public class LocationCategoryReader : BOReaderBase, IBORepresentationReader
    {
        public LocationCategoryReader()
            : base()
        {
            this.DaoBaseObject = new LocationCategoryReaderDAO();
        }

        public LocationCategoryReaderDAO DAO
        {
            get { return (LocationCategoryReaderDAO)this.DaoBaseObject; }
        }

        public IEnumerable<LocationCategoryBag> GetCategoriesByApplication( Session session )
        {
            // Get all locationcategories for the application the session may read.
            IEnumerable<IBORepresentation> enumCategories = this.GetByApplication( session.ApplicationID );
            AuthorizedReader<IBORepresentation> authReader = new AuthorizedReader<IBORepresentation>();
            // Authorization works on the IBORepresentation view. Its input comes from
            // GetByApplication, which yields only LocationCategoryBag values, so the cast back
            // after the check unboxes each permitted item.
            foreach ( IBORepresentation boItem in authReader.Read( enumCategories, session, "_ReadLocationCategory" ) )
            {
                // Don't do anything with internal location categories.
                if ( !boItem.Name.StartsWith( "_" ) )
                {
                    yield return (LocationCategoryBag)boItem;
                }
            }
            yield break;
        }

        public int[] GetCategoryIDsByApplication( Session session )
        {
            // Collects the filtered, authorized IDs in enumeration order. A session that may read
            // no category gets an empty array, not null.
            List<int> lCategoryIDs = new List<int>();
            foreach ( LocationCategoryBag lcb in this.GetCategoriesByApplication( session ) )
            {
                lCategoryIDs.Add( lcb.ID );
            }
            return lCategoryIDs.ToArray();
        }

        /// <summary>
        /// Unlike the session-based methods, this returns the DAO's result unfiltered and
        /// unauthorized, with the underscore-prefixed internal categories included.
        /// </summary>
        public IEnumerable<LocationCategoryBag> GetCategories()
        {
            return this.DAO.GetCategories();
        }

        public LocationCategoryBag GetCategoryByName( string strName )
        {
            return this.DAO.GetCategoryByName( strName );
        }

        /// <summary>
        /// Yields the DAO's categories minus the underscore-prefixed ones. A category with a null
        /// Name makes StartsWith throw NullReferenceException once enumeration reaches it.
        /// </summary>
        public IEnumerable<IBORepresentation> GetByApplication( int iApplicationID )
        {
            // Get all locationcategories for the application.
            foreach ( LocationCategoryBag lcb in this.DAO.GetCategories() )
            {
                // Don't do anything with internal location categories.
                if ( !lcb.Name.StartsWith( "_" ) )
                {
                    yield return lcb;
                }
            }
            yield break;
        }
    }
}
