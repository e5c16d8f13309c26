using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Geo;
using System.Data;
using System.Data.Common;
using Privitix.DAO;

namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// The MS SQL Server implementation of the PolygonGeofenceDAO.
    /// </summary>
    public class PolygonGeofenceDAOMSSQL : PolygonGeofenceDAOSQL
    {
    }

    /// <summary>
    /// The MySQL Server implementation of the PolygonGeofenceDAO.
    /// </summary>
    public class PolygonGeofenceDAOMySQL : PolygonGeofenceDAOSQL
    {
    }

    /// <summary>
    /// The base DAO for the polygon geofence, shared as much as possible among all SQL based editions.
    /// </summary>
    public class PolygonGeofenceDAOSQL : GeofenceDAOSQL
    {
        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public PolygonGeofenceDAOSQL() : base(true)
        {
            // Add the "derived" table
            AddTable(TableName());
        }

        /// <summary>
        /// Called when the dataset is created.
        /// </summary>
        /// <param name="ds">the data set</param>
        protected override void OnDataSetCreated(DataSet ds)
        {
            // The base call must run first so that the geofence table and its autoincrement column
            // exist before this relation is linked to them.
            base.OnDataSetCreated(ds);

            // Connect the tables
            ds.Relations.Add("geofence_rel", ds.Tables[BaseTableName].Columns["geofence_id"], ds.Tables[TableName()].Columns["geofence_id"]);
        }
        #endregion

        /// <summary>
        /// The vertices belonging to the geofence.
        /// </summary>
        public Position[] Vertices
        {
            get
            {
                // The parsed vertices are cached; the setter replaces both the cache and the
                // stored string.
                if (m_vertices == null)
                {
                    string strVertices = GetString(TableName(), "vertices");
                    List<Position> lstPositions = new List<Position>();
                    // The stored format is "lon,lat|lon,lat", for example
                    // "18.06,59.33|18.07,59.34". An empty string yields one empty entry, which
                    // throws FormatException.
                    string[] vertices = strVertices.Trim().Split(new char[] { '|' });
                    foreach(string strVertex in vertices)
                    {
                        string[] xy = strVertex.Trim().Split(new char[] { ',' });
                        if (xy.Length == 2)
                        {
                            // InvariantCulture is used so that "." parses as the decimal point
                            // whatever the server culture is.
                            double dLongitude = Double.Parse(xy[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                            double dLatitude = Double.Parse(xy[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                            lstPositions.Add(new Position(dLongitude, dLatitude));
                        }
                        else
                        {
                            throw new FormatException("Could not parse vertices");
                        }
                    }
                    m_vertices = lstPositions.ToArray();
                }
                return m_vertices; 
            }
            set 
            {
                m_vertices = value;
                SetString(TableName(), "vertices", BuildVerticesString(value)); 
            }
        }

        /// <summary>
        /// Builds the vertices string in format <Longitude>,<Latitude>|<Longitude>,<Latitude>....
        /// </summary>
        /// <param name="vertices">the vertices</param>
        /// <returns>the string in the above format</returns>
        private string BuildVerticesString(Position[] vertices)
        {
            StringBuilder buffer = new StringBuilder();
            int i = 0;
            foreach (Position pos in vertices)
            {
                if (++i > 1)
                {
                    buffer.Append("|");
                }
                // ToString uses the current culture, so a decimal comma is replaced by "." (for
                // example "18,06" becomes "18.06"). This keeps the output readable by the
                // invariant parser in the getter.
                buffer.Append(pos.Longitude.ToString().Replace(",", ".").Replace(" ", "").Trim());
                buffer.Append(",");
                buffer.Append(pos.Latitude.ToString().Replace(",", ".").Replace(" ", "").Trim());
            }
            return buffer.ToString().Trim();
        }

        /// <summary>
        /// Obtain the table name.
        /// </summary>
        /// <returns>the name of the "derived" table.</returns>
        protected virtual string TableName()
        {
            // Route geofences override this name, so every table access in this class is
            // redirected to the route table.
            return "geofence_polygon";
        }

        protected override string ChildTableName
        {
            get { return TableName(); }
        }

        /// <summary>
        /// The vertices as read from the database.
        /// </summary>
        private Position[] m_vertices;

    }
}
