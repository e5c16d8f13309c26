namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for GeofetEvent-class that reads data from Microsoft SQL database.
    /// </summary>
    public class GateEventReaderDAOMSSQL : GateEventReaderDAOSQL
    {
    }
}
