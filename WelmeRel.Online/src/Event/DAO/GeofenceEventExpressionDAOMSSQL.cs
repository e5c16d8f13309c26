namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO class for GeofenceEventExpressionDAOMSSQL
    /// </summary>
    public class GeofenceEventExpressionDAOMSSQL : GeofenceEventExpressionDAOSQL
    {
    }
}
