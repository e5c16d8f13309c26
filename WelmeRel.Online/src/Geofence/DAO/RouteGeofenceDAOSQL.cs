using Privitix.DAO;

namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// The MS SQL Server implementation of the RouteGeofenceDAO.
    /// </summary>
    public class RouteGeofenceDAOMSSQL : RouteGeofenceDAOSQL
    {
    }

    /// <summary>
    /// The MySQL Server implementation of the RouteGeofenceDAO.
    /// </summary>
    public class RouteGeofenceDAOMySQL : RouteGeofenceDAOSQL
    {
    }


    /// <summary>
    /// A route geofence reuses the polygon vertex storage but keeps its data in its own table,
    /// together with a corridor radius.
    /// </summary>
    public class RouteGeofenceDAOSQL : PolygonGeofenceDAOSQL{
        protected override string TableName()
        {
            return "geofence_route";
        }

        /// <summary>
        /// The corridor radius around the route.
        /// </summary>
        public double Radius
        {
            get { return GetDouble(TableName(), "radius"); }
            set { SetDouble(TableName(),"radius", value); }
        }
    }
}
