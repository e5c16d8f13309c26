/*
 * Contract for fetching one EventExpressionEvaluator by its integer ID.
 */
using WelmeRel.Online.Event;

namespace WelmeRel.Online.DataAdapters
{
    public interface IEventExpressionEvaluatorDataAdapter
    {
        EventExpressionEvaluator GetEventExpressionEvaluatorByID(int iEventExpressionEvaluatorID);
    }
}
