/*
 * Observer callbacks for an evaluator that is created, updated or removed; removal passes no
 * evaluator.
 */
namespace WelmeRel.Online.Event
{
    public interface IEventExpressionEvaluatorObserver
    {
        void OnNew(EventExpressionEvaluator evaluator);
        void OnUpdated(EventExpressionEvaluator evaluator);
        void OnRemoved();
    }
}
