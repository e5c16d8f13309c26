using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Privitix.Geo;
using Privitix.DAO;

namespace WelmeRel.Online.Geofence.DAO
{
    public abstract class GeofenceCollectionDAOSQL : DAOReaderBase
    {
        private string m_strSQL;

        public GeofenceCollectionDAOSQL()
            : base()
        {
        }

        /// <summary>
        /// Gets all geofences depending on search text. 
        /// Will search on geofence name and return only geofences that is in the tagIDs supplied
        /// </summary>
        public IEnumerable<GeofenceBag> GetByApplicationAndQuery(int iAppID, string strQuery)
        {
            // The search text is escaped before it is placed inside the LIKE pattern, so wildcard
            // characters typed by the user match literally.
            string escapedQuery = DAOBase.EscapeLike(strQuery);
            
            // DISTINCT removes the repeat rows that the tag join produces when a geofence has
            // several tags in the application.
            m_strSQL = @"SELECT DISTINCT g.*,
						 (SELECT COUNT(*)
						  FROM   tag
								 INNER JOIN tag_geofences
								   ON tag.tag_id = tag_geofences.tag_id
						  WHERE  tag_geofences.geofence_id = g.geofence_id
								 AND tag.application_id = " + iAppID + @"
								 AND tag.use_in_geocoding = 1) AS geocoding_allowed_tag_count,
						 (SELECT COUNT(*)
						  FROM   tag_geofences
						  WHERE  tag_geofences.geofence_id = g.geofence_id) AS tag_count
				  FROM   geofence g	
						 JOIN tag_geofences tg ON tg.geofence_id = g.geofence_id
						 JOIN tag t ON t.tag_id = tg.tag_id
				  WHERE  t.application_id = " + iAppID + @"
						 AND g.geofence_name LIKE '%" + escapedQuery + "%'";            

            return ExecuteGeofenceBagReader();
        }

        /// <summary>
        /// Gets number of Geofence relations
        /// </summary>
        public int GetGeofenceCount(int iTagID)
        {
            int iCount = 0;
            // Counts how many geofences are linked to the tag.
            m_strSQL = "SELECT COUNT(*) AS geofence_count FROM tag_geofences WHERE tag_id = " + iTagID;
            Execute();
            // COUNT(*) returns a single row, so the loop body sets iCount once.
            foreach (IDataReader reader in Execute())
            {
                iCount = GetInteger("geofence_count");
            }
            return iCount;
        }

        /// <summary>
        /// Gets all bounding boxes for all the geofences in the system. Only retrieves ID and bounding boxes.
        /// </summary>
        internal IEnumerable<GeofenceCacheBag> GetAllGeofenceCacheBags()
        {
            m_strSQL = "SELECT geofence_id, min_latitude, max_latitude, min_longitude, max_longitude FROM geofence";
            // The reader is used lazily: the query runs only when the caller enumerates, and
            // m_strSQL is read at that moment, so a later call on the same instance can change
            // which query runs.
            foreach (IDataReader reader in Execute())
            {
                yield return new GeofenceCacheBag(
                    GetInteger(reader, "geofence_id"),                    
                    new BoundingBox(GetDouble(reader, "min_longitude"), GetDouble(reader, "max_longitude"), 
                        GetDouble(reader, "min_latitude"), GetDouble(reader, "max_latitude")));
            }
        }

        /// <summary>
        /// Gets all geofences depending on tagID.
        /// </summary>
        /// <param name="iTagID">The ID of the tag.</param>
        /// <returns>Returns all geofences for the submitted tagID.</returns>
        public IEnumerable<Geofence> GetByTag(int iTagID)
        {

            m_strSQL = @"SELECT g.*,
						 1 AS geocoding_allowed_tag_count,
						 1 AS tag_count
				  FROM   geofence g
						 JOIN tag_geofences tg 
						   ON tg.geofence_id = g.geofence_id 
				  WHERE  tg.tag_id = " + iTagID + @"
				  ORDER  BY g.geofence_name";    

            return ExecuteGeofenceReader();
        }

        /// <summary>
        /// Gets geofences in a collection and for each geofence counts how many tags it is assigned to. 
        /// Tag count is only for the specified application.
        /// </summary>
        /// <param name="iAppID">The ID of the application.</param>
        /// <returns>Returns all geofences for the submitted application.</returns>
        public IEnumerable<Geofence> GetByApplication(int iAppID)
        {
            m_strSQL = @"SELECT g.*,
						 1 AS geocoding_allowed_tag_count,
						 1 AS tag_count 
				  FROM   geofence g
				  WHERE  g.application_id = " + iAppID + @"
				  ORDER  BY g.geofence_name";

            return ExecuteGeofenceReader();
        }

        /// <summary>
        /// Gets geofences in a collection. Valid information for UI is returned.(Item does not have a class coresponding to the UI)
        /// </summary>
        /// <param name="iTagID">The ID of the tag.</param>
        /// <returns>Collection of geofences.</returns>
        public IEnumerable<GeofenceBag> GetForUIByTag(int iTagID)
        {
            m_strSQL = @"SELECT gf.*, 
						 p.*, 
						 c.*, 
						 r.vertices as route_vertices, 
						 r.radius as route_radius, 
						 t.tag_id,
						 tag.use_in_geocoding
				  FROM   geofence gf
						 JOIN tag_geofences t ON t.geofence_id = gf.geofence_id
						 JOIN tag ON tag.tag_id = t.tag_id
						 LEFT JOIN geofence_polygon p ON p.geofence_id = gf.geofence_id
						 LEFT JOIN geofence_route r ON r.geofence_id = gf.geofence_id
						 LEFT JOIN geofence_circular c ON c.geofence_id = gf.geofence_id
				  WHERE  t.tag_id = " + iTagID + @"
				  ORDER  BY gf.geofence_id";

            return ExecuteGeofenceBagReaderWithShape();
        }

        /// <summary>
        /// Gets geofences in a collection. Valid information for UI is returned.(Item does not have a class coresponding to the UI)
        /// </summary>
        /// <param name="iAppID">The ID of the application.</param>
        /// <returns>Collection of geofences.</returns>
        public IEnumerable<GeofenceBag> GetForUIByApplication(int iAppID)
        {
            m_strSQL = @"SELECT gf.*, 
						 p.*, 
						 c.*, 
					     r.vertices as route_vertices, 
						 r.radius as route_radius, 
						 t.tag_id,
						 tag.use_in_geocoding
				  FROM   geofence gf
						 LEFT JOIN tag_geofences t ON t.geofence_id = gf.geofence_id
						 LEFT JOIN geofence_polygon p ON p.geofence_id = gf.geofence_id
						 LEFT JOIN geofence_route r ON r.geofence_id = gf.geofence_id
						 LEFT JOIN geofence_circular c ON c.geofence_id = gf.geofence_id
						 LEFT JOIN tag ON tag.tag_id = t.tag_id
				  WHERE  gf.application_id = " + iAppID + @"
				  ORDER  BY gf.geofence_id";
            return ExecuteGeofenceBagReaderWithShape();
        }

        /// <summary>
        /// Builds one GeofenceBag per geofence from rows that repeat it once per tag, reading its
        /// shape once from the first row of each group.
        /// </summary>
        protected IEnumerable<GeofenceBag> ExecuteGeofenceBagReaderWithShape()
        {
            List<int> tagList = new List<int>();
            bool hasGeocodingTag = false;
            int geofenceID = 0;
            string geofenceName = null;
            string geofenceDesc = null;
            int applicationID = 0;
            Shape shape = null;
            string boType = null;
            BoundingBox bbox = null;

            // Rows are grouped by consecutive geofence_id, so each geofence's rows must arrive
            // together; the queries order by geofence_id so that they do.
            foreach (IDataReader reader in Execute())
            {
                //first time
                if (geofenceID == 0)
                {
                    geofenceID = GetInteger("geofence_id");
                    geofenceName = GetString("geofence_name");
                    geofenceDesc = GetString("geofence_description");
                    applicationID = GetInteger("application_id");
                    bbox = GetBoundingBox();
                    boType = GetString("bo_type");
                    shape = m_ReadShape(reader, boType);
                    tagList.Clear();
                    hasGeocodingTag = false;
                }

                //Still same geofence..
                if (geofenceID == GetInteger("geofence_id"))
                {
                    // Go on fetching tagids...
                    int iTagID = GetInteger("tag_id");
                    // Tag id 0 is skipped, and the Contains check drops the duplicate tag rows
                    // that the polygon, route and circle joins can produce.
                    if (!tagList.Contains(iTagID) && iTagID != 0)
                    {
                        tagList.Add(iTagID);
                    }
                    if (GetBool("use_in_geocoding"))
                    {
                        hasGeocodingTag = true;
                    }
                }
                else
                {
                    //return last geofence
                    if (tagList.Count == 0)
                    {
                        hasGeocodingTag = true;
                    }
                    // The yield comes before the state is reset, and tagList.ToArray() copies the
                    // list, so the bag keeps its own tags after tagList.Clear() below.
                    yield return new GeofenceBag(geofenceID, applicationID, geofenceName, geofenceDesc, boType, bbox, DateTime.MinValue, shape, tagList.ToArray(), hasGeocodingTag);
                    
                    //Start over..
                    geofenceID = GetInteger("geofence_id");
                    geofenceName = GetString("geofence_name");
                    geofenceDesc = GetString("geofence_description");
                    applicationID = GetInteger("application_id");
                    bbox = GetBoundingBox();
                    boType = GetString("bo_type");
                    shape = m_ReadShape(reader, boType);
                    tagList.Clear();
                    hasGeocodingTag = false;

                    int iTagID = GetInteger("tag_id");
                    if (!tagList.Contains(iTagID) && iTagID != 0)
                    {
                        tagList.Add(iTagID);
                    }

                    if (GetBool("use_in_geocoding"))
                    {
                        hasGeocodingTag = true;
                    }

                }
            }

            // This yields the last geofence, which no later row could end; if no rows were read
            // geofenceID stays 0 and nothing is yielded.
            if (geofenceID > 0)
            {
                if (tagList.Count == 0)
                {
                    hasGeocodingTag = true;
                }
                yield return new GeofenceBag(geofenceID, applicationID, geofenceName, geofenceDesc, boType, bbox, DateTime.MinValue, shape, tagList.ToArray(), hasGeocodingTag);
            }
        }

        /// <summary>
        /// Returns null for an unknown bo_type, or when a polygon or route has no vertices column
        /// value.
        /// </summary>
        private Shape m_ReadShape(IDataReader reader, string strType)
        {
            Shape shape = null;

            //Shape 
            if (strType == typeof(CircularGeofence).FullName)
            {
                shape = new Circle(
                        new Position(
                            GetDouble("center_longitude"),
                            GetDouble("center_latitude")),
                            GetDouble("radius"));
            }

            else if (strType == typeof(PolygonGeofence).FullName)
            {
                string strVertices = GetString("vertices");
                if (strVertices == null) return null;
                List<Position> vertices = new List<Position>();
                // Vertices are stored as "x,y|x,y|..." with invariant-culture numbers, so a
                // decimal point parses the same on any server culture; for example
                // "18.1,59.3|18.2,59.4" gives two positions.
                string[] strPositions = strVertices.Trim().Split('|');

                foreach (string vertexString in strPositions)
                {
                    string[] strPos = vertexString.Trim().Split(',');
                    //a complete position has x and y, string split for position coordinates
                    if (strPos.Length == 2)
                    {
                        double x = double.Parse(strPos[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        double y = double.Parse(strPos[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        vertices.Add(new Position(x, y));
                    }
                }

                shape = new Polygon(vertices.ToArray());

            }
            else if (strType == typeof (RouteGeofence).FullName)
            {
                // The route columns are read through their aliases because geofence_polygon also
                // has a vertices column, and p.* takes that name.
                string strVertices = GetString("route_vertices");
                if (strVertices == null) return null;
                List<Position> vertices = new List<Position>();
                string[] strPositions = strVertices.Trim().Split('|');
                

                foreach (string vertexString in strPositions)
                {
                  string[] strPos = vertexString.Trim().Split(',');
                  //a complete position has x and y, string split for position coordinates
                  if (strPos.Length == 2)
                  {
                    double x = double.Parse(strPos[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    double y = double.Parse(strPos[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    vertices.Add(new Position(x, y));
                  }
                }

                // The route radius is read as an integer, so any fractional part in the column
                // does not reach the Route.
                int iRadius = GetInteger("route_radius");
                shape = new Route(vertices.ToArray(), iRadius);
            }
            
            return shape;
        }


        protected IEnumerable<GeofenceBag> ExecuteGeofenceBagReader()
        {

            foreach (IDataReader reader in Execute())
            {

                // tag_count and geocoding_allowed_tag_count must be in the result set; GetByTag
                // and GetByApplication put a constant 1 in both so this reader works, which marks
                // every geofence as geocoding-allowed.
                int iTagCount = GetInteger("tag_count");
                int iGeocodingAllowedTagCount = GetInteger("geocoding_allowed_tag_count");
                GeofenceBag bag =
                    new GeofenceBag(
                        GetInteger("geofence_id"),
                        GetInteger("application_id"),
                        GetString("geofence_name"),
                        GetString("geofence_description"),
                        GetBoundingBox(),
                        GetUtcDateTime("created"),
                        (iTagCount == 0 || iGeocodingAllowedTagCount > 0));

                yield return bag;
            }
        }

        protected IEnumerable<Geofence> ExecuteGeofenceReader()
        {
            return ExecuteGeofenceReader(null, GeofenceAction.Undefined, false);
        }

        /// <summary>
        /// With a position and Inside or Outside, a cheap bounding-box test filters first, and when
        /// bTestInside is set the exact shape test then runs on the business object.
        /// </summary>
        protected IEnumerable<Geofence> ExecuteGeofenceReader(Position pos, GeofenceAction action, bool bTestInside)
        {
            //we loop through the Geofences retrieved fresh from the Database.
            List<GeofenceBag> geofences = new List<GeofenceBag>(ExecuteGeofenceBagReader());
            foreach (GeofenceBag bag in geofences)
            {
                bool isValidToCreateBO = false;

                // With no position or an Undefined action, every geofence is returned with no
                // filtering.
                if (pos == null || action == GeofenceAction.Undefined)
                {
                    //Constructing BusinessObject for each geofences
                    isValidToCreateBO = true;
                }
                else if (action == GeofenceAction.Inside && bag.BoundingBox.IsInside(pos.Longitude, pos.Latitude))
                {
                    //Constructing BusinessObject for each geofences
                    isValidToCreateBO = true;
                }
                else if (action == GeofenceAction.Outside && (bTestInside || !bag.BoundingBox.IsInside(pos.Longitude, pos.Latitude)))
                {
                    //Constructing BusinessObject for each geofences
                    isValidToCreateBO = true;
                }

                Geofence fence = null;

                //We only proceed if Business Object is valid
                if (isValidToCreateBO)
                {

                    //Construct business object
                    fence = (Geofence)Privitix.DAO.BOItem.CreateBoItem("geofence", "geofence_id", bag.ID);

                    //so now we have the geofence but we don't know if this points is inside
                    if (bTestInside && pos != null)
                    {
                        //check if point is INSIDE or OUTSIDE
                        if (action == GeofenceAction.Inside && fence.IsInside(pos))
                        {
                            //we're done here
                        }
                        else if (action == GeofenceAction.Outside && !fence.IsInside(pos))
                        {
                            //so the geofence did not contain the point
                        }
                        else
                        {
                            // The exact shape test disagreed with the requested action, so this
                            // geofence is left out.
                            fence = null;
                        }
                    }
                }
                //ok we are good
                if (fence != null)
                {
                    yield return fence;
                }
            }
        }

        /// <summary>
        /// Returns whatever query the last Get method set; the base reader runs it.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
