namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO class for GeofenceEventExpressionDAOMSSQL, implementations suitable for
    /// MySQL.
    /// </summary>
    public class GeofenceEventExpressionDAOMySQL : GeofenceEventExpressionDAOSQL
    {
    }
}
