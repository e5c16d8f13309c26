using System;
using WelmeRel.Archiving.Status.DAO;

namespace WelmeRel.Archiving.Status
{
    /// <summary>
    /// Writes the log of archiving runs (table archiving_status).
    /// </summary>
    public class ArchivingReportManager
    {
        /// <summary>
        /// Stores a new log entry and returns its ID.
        /// </summary>
        public int AddLog(ArchivingStatus status)
        {
            ArchivingStatusWriterDAO writer = new ArchivingStatusWriterDAO();
            writer.Add(status);
            writer.Update();
            status.ID = writer.ID;
            return status.ID;
        }

        /// <summary>
        /// Ends the run of the entry now: FINISHED or FAILED, with its report.
        /// </summary>
        public void UpdateLog(int iStatusID, string strReport, bool bSuccess)
        {
            new ArchivingStatusWriterDAO().Finish(iStatusID, strReport, bSuccess ? ArchivingState.FINISHED : ArchivingState.FAILED, DateTime.UtcNow);
        }
    }
}
