/*
 * Queries locations through LocationReaderDAOSQL, limited to a set of category IDs. When no list
 * is given, the IDs come from LocationCategoryReader, so only non-internal categories the session
 * may read are searched. The shorter overloads fill in an empty query string and a null list.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Geo.DAO;
using Privitix.Directory;

namespace Privitix.Geo
{
    public class LocationReader : BOReaderBase
    {
        public LocationReader()
            : base()
        {
            this.DaoBaseObject = new LocationReaderDAOSQL();
        }


        /// <summary>
        /// The user IDs go straight to the DAO, with no session or category filtering.
        /// </summary>
        public IEnumerable<KeyValuePair<int, Location>> GetLocationsByUsers(int[] userIDs)
        {
            return this.DAO.GetLocationsByUsers(userIDs);
        }


        public IEnumerable<Location> QueryLocations( Session session )
        {
            return this.QueryLocations( session, string.Empty, null );
        }

        public IEnumerable<Location> QueryLocations(Session session, string strQuery)
        {
            return this.QueryLocations(session, strQuery, null);
        }

        public IEnumerable<Location> QueryLocations( Session session, string strQuery, int[] arrCategoryIDs )
        {
            // Only null triggers the lookup. An explicitly passed empty array reaches the DAO
            // unchanged.
            if ( arrCategoryIDs == null )
            {
                // Gives the same result as LocationCategoryReader.GetCategoryIDsByApplication,
                // built here by enumerating the authorized categories.
                List<int> lCategoryIDs = new List<int>();
                LocationCategoryReader lcReader = new LocationCategoryReader();
                foreach ( LocationCategoryBag lcb in lcReader.GetCategoriesByApplication( session ) )
                {
                    lCategoryIDs.Add( lcb.ID );
                }
                arrCategoryIDs = lCategoryIDs.ToArray();
            }
            return this.DAO.QueryLocations( strQuery, arrCategoryIDs );
        }


        protected virtual LocationReaderDAOSQL DAO
        {
            get { return (LocationReaderDAOSQL)this.DaoBaseObject; }
        }
    }
}
