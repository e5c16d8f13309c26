/*
 * Declares two empty SchedulerWriterDAO subclasses that add no members.
 */
namespace Privitix.Scheduling.DAO
{
    public class SchedulerWriterDAOMSSQL : SchedulerWriterDAO { }
    public class SchedulerWriterDAOMySQL : SchedulerWriterDAO { }
}
