/*
 * Returns stored-report summaries for an application straight from the DAO, with no caching; the
 * DAO property casts DaoBaseObject, so the factory must supply a StoredReportReaderDAOSQL.
 */
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Reporting.DAO;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Reads the stored reports of an application.
    /// </summary>
    public class StoredReportReader : BOReaderBase
    {
        public StoredReportReader()
        {
            DaoBaseObject = (DAOReaderBase)GateDAOFactory.GetDAOFactory().GetStoredReportReaderDAO();
        }

        public IEnumerable<StoredReportBag> GetByApplication(int iApplicationID)
        {
            return DAO.GetByApplication(iApplicationID);
        }

        protected virtual StoredReportReaderDAOSQL DAO
        {
            get { return (StoredReportReaderDAOSQL)DaoBaseObject; }
        }
    }
}
