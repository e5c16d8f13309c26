/*
 * Delegate type that receives an evaluator and the GateEventWriter of a created event.
 */
namespace WelmeRel.Online.Event
{
    public delegate void EventCreatedHandler(EventExpressionEvaluator evaluator, GateEventWriter e);
}
