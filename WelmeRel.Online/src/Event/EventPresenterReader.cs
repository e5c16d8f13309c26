/*
 * Reads presenter records. The constructor installs a SQL DAO, and GetByExpressionEvaluator
 * returns whatever that DAO yields for one evaluator ID.
 */
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Event.DAO;

namespace WelmeRel.Online.Event
{
    public class EventPresenterReader : BOReaderBase
    {
        public EventPresenterReader()
        {
            DaoBaseObject = new EventPresenterReaderDAOSQL();
        }

        public IEnumerable<EventPresenterBag> GetByExpressionEvaluator(int iExpressionEvaluatorID)
        {
            return DAO.GetByExpressionEvaluator(iExpressionEvaluatorID);
        }


        protected virtual EventPresenterReaderDAOSQL DAO
        {
            get { return ((EventPresenterReaderDAOSQL)DaoBaseObject); }
        }
    }
}
