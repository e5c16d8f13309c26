using Privitix.IocSetup;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using Privitix.Templating;
using Privitix.Directory;

namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// Relies entirely on GeofenceCollectionDAOSQL.
    /// </summary>
    public class GeofenceCollectionDAOMSSQL : GeofenceCollectionDAOSQL
    {
        public GeofenceCollectionDAOMSSQL()
        {
        }
    }

    /// <summary>
    /// Relies entirely on GeofenceCollectionDAOSQL.
    /// </summary>
    public class GeofenceCollectionDAOMySQL : GeofenceCollectionDAOSQL
    {
        public GeofenceCollectionDAOMySQL()
        {
        }
    }
}
