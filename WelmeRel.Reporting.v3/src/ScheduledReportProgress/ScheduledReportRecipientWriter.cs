/*
 * Persists changes to a single recipient row through a ScheduledReportRecipientWriterDAOSQL held
 * as the base class's DaoBaseObject. A caller either adds a new ScheduledReportRecipient or loads
 * an existing row with LoadByStateIDAndUserID. It then sets FilePath, Status or ErrorMessage and
 * calls Update, which stamps LastUpdated before handing over to the base class.
 */
using System;

using Privitix.DAO;

using WelmeRel;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    public class ScheduledReportRecipientWriter : BOItem
    {
        public ScheduledReportRecipientWriter()
        {
            this.SetDaoObject(new ScheduledReportRecipientWriterDAOSQL());
        }

        public void Add(ScheduledReportRecipient recipient)
        {
            this.DAO.Add(recipient);
        }

        /// <summary>
        /// The status ID, user ID and update time have no setters here; they come from Add or a
        /// load, and LastUpdated changes only inside Update.
        /// </summary>
        public int ScheduledReportStatusID
        {
            get { return this.DAO.ScheduledReportStatusID; }
        }

        public int UserID
        {
            get { return this.DAO.UserID; }
        }

        public DateTime LastUpdated
        {
            get { return this.DAO.LastUpdated; }
        }

        public string FilePath
        {
            get { return this.DAO.FilePath; }
            set { this.DAO.FilePath = value; }
        }

        /// <summary>
        /// Maps to the DAO's RecipientStatus, the value the recipient record exposes as
        /// RecipientState.
        /// </summary>
        public ScheduledReportRecipientState Status
        {
            get { return this.DAO.RecipientStatus; }
            set { this.DAO.RecipientStatus = value; }
        }

        public string ErrorMessage
        {
            get { return this.DAO.ErrorMessage; }
            set { this.DAO.ErrorMessage = value; }
        }

        public void LoadByStateIDAndUserID(int iReportStateID, int iUserID)
        {
            this.DAO.LoadByStateIDAndUserID(iReportStateID, iUserID);
        }

        public override void Update()
        {
            // Rows marked for removal keep their old timestamp, and every other update records the
            // current time in UTC rather than server local time.
            if (!this.IsMarkedForRemoval)
            {
                this.DAO.LastUpdated = DateTime.UtcNow;
            }

            base.Update();
        }

        private ScheduledReportRecipientWriterDAOSQL DAO
        {
            get { return (ScheduledReportRecipientWriterDAOSQL)this.DaoBaseObject; }
        }
    }
}
