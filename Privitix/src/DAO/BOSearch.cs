using System;
using NLog;
using Privitix.ObjectEvent;
using Privitix.DomainEvent;
using Privitix.DAO;

namespace Privitix.DAO
{
    /// <summary>
    /// This is the Base class for a BO Search
    /// </summary>
    public class BOSearch : BOBase
    {
        #region Private Variables
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion
        #region Public Properties
        /// <summary>
        /// How many hits in database matching the search.
        /// Always execute (Not cached) the query.
        /// </summary>
        public virtual Int32 Count
        {
            get
            {
                return m_DAO.Count;
            }
        }
        private DAOSearch m_DAO
        {
            get { return (DAOSearch)this.DaoBaseObject; }
        }
        #endregion
    }
}
