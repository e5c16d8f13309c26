/*
 * Represents a report saved for an application: the application ID, the report viewer ID, a name,
 * a description and a parameter dictionary, all held in a StoredReportDAOSQL. The validating
 * constructor writes the two IDs into that DAO. LoadReport looks up the viewer by ID and hands it
 * the stored parameters.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using NLog;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Reporting.DAO;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// A report saved with its parameters for an application.
    /// </summary>
    public class StoredReport : BOItem, IApplicationAwareBOItem
    {
        #region Local variables
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion Local variables

        #region Constructors
        /// <summary>
        /// The chained default constructor runs first, so the DAO exists before the two IDs are
        /// written into it.
        /// </summary>
        public StoredReport(int iApplicationID, IStoreableReport report) : this()
        {
            // Zero is rejected as well as negative IDs.
            if (!(iApplicationID > 0))
            {
                throw new ArgumentException("Invalid Application ID.");
            }
            // An ID of zero or less means the report was never loaded, so it cannot be referenced.
            if (report == null || report.ID <= 0)
            {
                throw new ArgumentException("Stored Report cannot be null and must be loded.");
            }
            DAO.ApplicationID = iApplicationID;
            DAO.IStoreableReportID = report.ID;
        }

        public StoredReport()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetStoredReportDAO());
        }
        #endregion Constructors

        #region Properties
        public string Name
        {
            get { return DAO.Name; }
            set { DAO.Name = value; }
        }

        public string Description
        {
            get { return DAO.Description; }
            set { DAO.Description = value; }
        }

        public int IStoreableReportID
        {
            get { return DAO.IStoreableReportID; }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
        }

        public Dictionary<string, ReportParameter> Parameters
        {
            get { return DAO.Parameters; }
            set { DAO.Parameters = value; }
        }

        protected virtual StoredReportDAOSQL DAO
        {
            get { return (StoredReportDAOSQL)DaoBaseObject; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Loads the report viewer of this stored report with the stored parameters.
        /// </summary>
        /// <param name="context"></param>
        public IStoreableReport LoadReport(ReportContext context)
        {
            // GetByID always queries the DAO, so a fresh reader returns the same result as the
            // shared one.
            ReportViewerTypeInstanceReader reader = new ReportViewerTypeInstanceReader();
            // GetByID throws NotFoundException for an unknown ID; a viewer that does not implement
            // IStoreableReport becomes null here, so it is returned without parameters being
            // loaded.
            IStoreableReport report = reader.GetByID(IStoreableReportID) as IStoreableReport;
            if (report != null)
            {
                report.LoadReport(DAO.Parameters, context);
            }
            // When the viewer could not be used as an IStoreableReport, this logs a null report.
            m_nlog.Info("Report {0} loaded", report);
            return report;
        }

        public override string ToString()
        {
            return string.Format("ID: {0} Name: {1} IStoreableReportID = {2}", ID, Name, IStoreableReportID);
        }

        /// <summary>
        /// Gives the same value as ApplicationID, exposed through a method.
        /// </summary>
        public int GetApplicationID()
        {
            return ApplicationID;
        }
        #endregion Methods
    }
}
