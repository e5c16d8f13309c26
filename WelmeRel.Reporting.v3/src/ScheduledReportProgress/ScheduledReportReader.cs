/*
 * Read-only query layer for scheduled report status records and their recipients. The constructor
 * installs a ScheduledReportReaderDAOSQL as the base class's DaoBaseObject. Every query method
 * passes its arguments unchanged through the private m_DAO cast and returns the status bags or
 * recipient bags the data layer builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.DAO;
using WelmeRel.Online;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    public class ScheduledReportReader: BOReaderBase
    {
        public ScheduledReportReader()
        {
            // Must run before any query, because m_DAO casts DaoBaseObject back to
            // ScheduledReportReaderDAOSQL and every query method goes through that cast.
            this.DaoBaseObject = new ScheduledReportReaderDAOSQL();

        }

        public IEnumerable<ScheduledReportStatusBag> GetAll(DateTime dtMin, DateTime dtMax)
        {
            // GetAll is exactly GetByApplication with an application ID of 0 over the same date
            // range.
            return this.GetByApplication(0, dtMin, dtMax);
        }

        public IEnumerable<ScheduledReportStatusBag> GetByApplication(int iAppID, DateTime dtMin, DateTime dtMax)
        {
            return this.m_DAO.GetByApplication(iAppID, dtMin, dtMax);
        }

        public ScheduledReportStatusBag GetByID(int iID)
        {
            return this.m_DAO.GetByID(iID);
        }

        public IEnumerable<ScheduledReportStatusBag> GetByReportID(int iReportID)
        {
            return this.m_DAO.GetByReportID(iReportID);
        }

        public IEnumerable<ScheduledReportRecipientBag> GetRecipientsForReportStatus(int iReportStatusID)
        {
            return this.m_DAO.GetRecipientsForReportStatus(iReportStatusID);
        }

        public IEnumerable<ScheduledReportRecipientBag> GetRecipientsByIDs(IEnumerable<int> lstScheduledRecipientIDs)
        {
            return this.m_DAO.GetRecipientsByIDs(lstScheduledRecipientIDs);
        }

        public ScheduledReportRecipientBag GetRecipientByID(int iScheduledRecipientID)
        {
            return this.m_DAO.GetRecipientByID(iScheduledRecipientID);
        }

        private ScheduledReportReaderDAOSQL m_DAO
        {
            // The cast is done on each access rather than cached in a field, so the reader and its
            // base class keep using the one DAO instance.
            get { return (ScheduledReportReaderDAOSQL)this.DaoBaseObject; }
        }
    }
}
