/*
 * Queries locations through a DAO obtained from PointsOfInterestDAOFactory. Text search returns an
 * empty list for a null or empty query without calling the DAO. The position-list search uses only
 * the first position, converts kilometres to metres and caps the results at ten. GetLocations
 * works out a distance from the view's corners and requests at most 500 rows from a given offset.
 */
namespace WelmeRel.PointsOfInterest
{
	using System.Data.SqlClient;

	using Privitix;
    using Privitix.Threading;
	using Privitix.Directory;
	using Privitix.DAO;

	using System.Collections.Generic;

    using Privitix.Geo;

    using WelmeRel.PointsOfInterest.DAO;

	public class LocationReader : BOReaderBase 
	{
		public LocationReader() : base()
		{
            DaoBaseObject = PointsOfInterestDAOFactory.GetDAOFactory().GetLocationReaderDAO();
		}
        /// <summary>
        /// Passed unchanged to GetLocationsByPosition on every call.
        /// </summary>
        static readonly double m_dblFactor = 111.044736; 

		public IEnumerable<Location> QueryLocations(string strQuery, int[] arrCategoryIDs, int iLimit)
		{
			// Custom field values are not searched by default.
			return QueryLocations(strQuery, arrCategoryIDs, iLimit, false);
		}

		public IEnumerable<Location> QueryLocations(string strQuery, int[] arrCategoryIDs, int iLimit, bool bQueryCustomFieldValues)
		{
			if (string.IsNullOrEmpty(strQuery))
			{
				return (new List<Location>());
			}

			return DAO.QueryLocations(strQuery, arrCategoryIDs, iLimit, bQueryCustomFieldValues);
		}

		public IEnumerable<Location> QueryLocations(List<Position> lstPositions,  double dblDistance, int[] arrCategoryIDs)
		{
			// This is an iterator, so the null or empty check runs only when enumeration starts,
			// and then it yields nothing.
			if (lstPositions == null || lstPositions.Count == 0)
				yield break;

			Position posFirst = lstPositions[0];

			int i = 0;
			// The distance is multiplied by 1000 for QueryNearest's metre argument, e.g. 2.5
			// becomes 2500. Any positions after the first are ignored.
			foreach (Location loc in QueryNearest(posFirst, dblDistance* 1000, arrCategoryIDs))
			{
				yield return loc;
				// The pre-increment stops enumeration right after the tenth location is yielded;
				// fewer come back if the DAO returns fewer.
				if (++i == 10)
					break;
			}
		}

		public IEnumerable<Location> QueryNearest(Position position, double dblDistanceMeter, int [] arrCategoryIDs)
		{
			return DAO.QueryNearest(position, dblDistanceMeter, arrCategoryIDs);			
		}

		public IEnumerable<Location> GetLocations(Position min, Position max, Position center, int iZoom, int[] arrCategoryIDs)
		{
			// An offset of 0 requests the first page.
			return GetLocations(min, max, center, iZoom, arrCategoryIDs, 0)	;
		}

		public IEnumerable<Location> GetLocations(Position min, Position max, Position center, int iZoom, int[] arrCategoryIDs, int iOffset)
		{
		    // The corner-to-corner distance is divided by 1000, e.g. 12000 gives 12, before it is
		    // passed on with the view centre and bounds.
		    double dblDistance = min.Distance(max) / 1000;
		    // The bounds go in as min and max longitude followed by min and max latitude. The
		    // fixed 500 together with iOffset pages through the results.
		    return DAO.GetLocationsByPosition(arrCategoryIDs,
		                                      dblDistance,
		                                      m_dblFactor,
		                                      center.Longitude,
		                                      center.Latitude,
		                                      min.Longitude,
		                                      max.Longitude,
		                                      min.Latitude,
		                                      max.Latitude,
		                                      iZoom,
		                                      500,
		                                      iOffset);
		}

	    public IEnumerable<Location> GetByBoundingBox(BoundingBox box)
		{
		    return DAO.GetByBoundingBox(box);
		}

        public Location GetByID(long iLocationID)
        {
            return DAO.GetByID(iLocationID);
        }
		
        public IEnumerable<Location> GetByCategory(int[] arrCategories)
        {
			return DAO.GetByCategory(arrCategories);
        }

        protected virtual LocationReaderDAO DAO
        {
            // This cast relies on the constructor having set the factory's LocationReaderDAO.
            get
            { return (LocationReaderDAO)DaoBaseObject; }
        }
	}
}
