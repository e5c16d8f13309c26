namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for GeofenceEvent that writes data to Microsoft SQL-database
    /// </summary>
    public class GateEventWriterDAOMSSQL : GateEventWriterDAOSQL
    {
    }
}
