namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for EventWriter using MySQL as back-end
    /// </summary>
    public class EventWriterDAOMySQL : EventWriterDAOSQL
    {
    }
}
