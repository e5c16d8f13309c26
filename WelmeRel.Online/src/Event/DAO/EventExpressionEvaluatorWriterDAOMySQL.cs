/*
 * Subclasses the SQL evaluator writer without changes, inheriting all of its loading and saving.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Event.DAO
{
    public class EventExpressionEvaluatorWriterDAOMySQL : EventExpressionEvaluatorWriterDAOSQL
    {
        public EventExpressionEvaluatorWriterDAOMySQL() : base() { }
    }
}
