/*
 * Persists a single scheduled report status row through a ScheduledReportStatusWriterDAOSQL held
 * as the base class's DaoBaseObject. Callers either Add a ScheduledReportStatus or load an
 * existing row by report ID or job handle. They then adjust its state, times, transport or error
 * through the pass-through properties and call Update, which stamps LastUpdated in UTC before the
 * base update. Every property reads and writes the DAO directly, so this object holds no copy of
 * the values.
 */
using System;

using Privitix.DAO;

using WelmeRel;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    public class ScheduledReportStatusWriter : BOItem
    {
        public ScheduledReportStatusWriter()
        {
            this.SetDaoObject(new ScheduledReportStatusWriterDAOSQL());
        }

        public void Add(ScheduledReportStatus state)
        {
            this.DAO.Add(state);
        }

        public void LoadAScheduledReportByReportID(int strReportID)
        {
            // Fills the DAO from the row found for the given report ID; the properties below then
            // read that row's values.
            this.DAO.LoadAScheduledReportByReportID(strReportID);
        }

        /// <summary>
        /// Internal, so only code in this assembly can load a status by its job manager handle.
        /// </summary>
        internal void LoadByJobHandleID(int iJobHandleID)
        {
            this.DAO.LoadByJobHandleID(iJobHandleID);
        }

        /// <summary>
        /// Overrides the base ID with the DAO's ID and has no setter; the value comes from the
        /// added or loaded row.
        /// </summary>
        public override int ID
        {
            get { return this.DAO.ID; }
        }

        public int ReportID
        {
            get { return this.DAO.ReportID; }
            set { this.DAO.ReportID = value; }
        }

        public int JobHandleID
        {
            get { return this.DAO.JobHandleID; }
            set { this.DAO.JobHandleID = value; }
        }
        /// <summary>
        /// Backed by the DAO's ReportStage field, exposed here under the name used by
        /// ScheduledReportStatus.
        /// </summary>
        public ScheduledReportState ReportState
        {
            get { return this.DAO.ReportStage; }
            set { this.DAO.ReportStage = value; }
        }

        public DateTime ScheduledAt
        {
            get { return this.DAO.ScheduledAt; }
            set { this.DAO.ScheduledAt = value; }
        }

        public DateTime ScheduledFor
        {
            get { return this.DAO.ScheduledFor; }
            set { this.DAO.ScheduledFor = value; }
        }

        public DateTime PeriodStart
        {
            get { return this.DAO.PeriodStart; }
            set { this.DAO.PeriodStart = value; }
        }

        public DateTime PeriodEnd
        {
            get { return this.DAO.PeriodEnd; }
            set { this.DAO.PeriodEnd = value; }
        }

        public ReportDeliveryTransport Transport
        {
            get { return this.DAO.Transport; }
            set { this.DAO.Transport = value; }
        }

        public string ErrorMessage
        {
            get { return this.DAO.ErrorMessage; }
            set { this.DAO.ErrorMessage = value; }
        }

        public override void Update()
        {
            // Rows marked for removal keep their old timestamp; otherwise LastUpdated is set to
            // the current UTC time before base.Update runs.
            if (!this.IsMarkedForRemoval)
            {
                this.DAO.LastUpdated = DateTime.UtcNow;
            }

            base.Update();
        }

        private ScheduledReportStatusWriterDAOSQL DAO
        {
            get { return (ScheduledReportStatusWriterDAOSQL)this.DaoBaseObject; }
        }
    }
}
