namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// Summary description for GeofenceEventArgumentDAOMSSQL.
    /// </summary>
    public class GeofenceEventArgumentDAOMSSQL : GeofenceEventArgumentDAOSQL
    {
        public GeofenceEventArgumentDAOMSSQL()
        {
        }
    } // End of class

}
