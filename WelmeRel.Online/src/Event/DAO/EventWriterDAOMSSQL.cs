namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for EventWriter using Microsoft SQL as back-end
    /// </summary>
    public class EventWriterDAOMSSQL : EventWriterDAOSQL
    {
    }
}
