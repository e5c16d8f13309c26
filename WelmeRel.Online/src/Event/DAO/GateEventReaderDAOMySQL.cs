namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for GeofetEvent-class that reads data from MySQL database.
    /// </summary>
    public class GateEventReaderDAOMySQL : GateEventReaderDAOSQL
    {
    }
}
