/*
 * Event expression that exposes a Privitix.Scheduling schedule trigger.
 */
namespace WelmeRel.Online.Event
{
    public interface IScheduledEventExpression
    {
        Privitix.Scheduling.IScheduleTrigger Trigger { get; }
    }
}
