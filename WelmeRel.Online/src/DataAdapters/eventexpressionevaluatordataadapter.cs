/*
 * Resolves an event expression evaluator by handing the ID to a new EventExpressionEvaluatorReader
 * and returning its GetById result unchanged.
 */
using WelmeRel.Online.Event;


namespace WelmeRel.Online.DataAdapters
{
    public class EventExpressionEvaluatorDataAdapter : IEventExpressionEvaluatorDataAdapter
    {
        #region IEventExpressionEvaluatorDataAdapter Members

        public EventExpressionEvaluator GetEventExpressionEvaluatorByID(int iEventExpressionEvaluatorID)
        {
            return new EventExpressionEvaluatorReader().GetById(iEventExpressionEvaluatorID);
        }


        #endregion
    }
}
