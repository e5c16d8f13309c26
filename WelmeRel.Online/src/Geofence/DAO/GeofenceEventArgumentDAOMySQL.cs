namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// Summary description for GeofenceEventArgumentDAOMySQL.
    /// </summary>
    public class GeofenceEventArgumentDAOMySQL : GeofenceEventArgumentDAOSQL
    {
        public GeofenceEventArgumentDAOMySQL() : base()
        {
        }
    } // End of class
}
