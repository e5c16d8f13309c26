namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for GeofenceEvent that maps to MySQL
    /// </summary>
    public class GateEventWriterDAOMySQL : GateEventWriterDAOSQL
    {
    }
}
