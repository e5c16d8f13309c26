/*
 * Context handed to event expression evaluation. The evaluator, last event, user and child user
 * are read-only, while the four day-boundary flags and Distance can also be set.
 */
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Event
{
    public interface IEventExpressionEvaluationContext
    {
        EventExpressionEvaluator Evaluator { get; }
        GateEventWriter LastEvent { get; }
        GateUser User { get; }
        GateUser ChildUser { get; }
        bool FirstInDay { get; set; }
        bool LastInDay { get; set; }
        bool FirstValidInDay { get; set; }
        bool LastValidInDay { get; set; }
        IExposedDistance Distance { get; set; }
    }
}
