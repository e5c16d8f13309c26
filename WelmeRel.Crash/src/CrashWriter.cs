using System;
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.Crash.DAO;

namespace WelmeRel.Crash
{
    /// <summary>
    /// A crash record of a user (device): the time of the crash, where it happened, the window of
    /// samples around it and the samples, which come in several packets. Update stores a new
    /// record or the changes and new samples of a loaded one.
    /// </summary>
    public class CrashWriter
    {
        private int m_iID = 0;
        private int m_iStoredItems = 0;
        private List<CrashDataItem> m_lstItems = new List<CrashDataItem>();

        public DateTime Timestamp { get; set; }

        public int UserID { get; set; }

        /// <summary>
        /// Start of the sample window, in milliseconds from the crash time.
        /// </summary>
        public int StartMilis { get; set; }

        /// <summary>
        /// End of the sample window, in milliseconds from the crash time.
        /// </summary>
        public int EndMilis { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public int TotalPackets { get; set; }

        /// <summary>
        /// Number of the last packet stored (from 1).
        /// </summary>
        public int LastPacket { get; set; }

        public CrashStatus Status { get; set; }

        /// <summary>
        /// The samples in order; new ones are added at the end.
        /// </summary>
        public List<CrashDataItem> Items
        {
            get { return m_lstItems; }
        }

        /// <summary>
        /// Loads the record of the user with this crash time. Throws NotFoundException when there
        /// is none.
        /// </summary>
        public void LoadByTimestampAndUserID(DateTime dtTimestamp, int iUserID)
        {
            CrashReaderDAO reader = new CrashReaderDAO();
            if (!reader.LoadCrash(dtTimestamp, iUserID, this))
            {
                throw new NotFoundException(string.Format("No crash record of user {0} at {1:s}", iUserID, dtTimestamp));
            }
            m_lstItems = new List<CrashDataItem>(reader.GetItems(m_iID));
            m_iStoredItems = m_lstItems.Count;
        }

        /// <summary>
        /// Stores the record (inserted the first time) and the samples added since it was loaded
        /// or last stored.
        /// </summary>
        public void Update()
        {
            CrashWriterDAO writer = new CrashWriterDAO();
            if (m_iID == 0)
            {
                m_iID = writer.InsertCrash(this);
            }
            else
            {
                writer.UpdateCrash(m_iID, this);
            }
            for (int i = m_iStoredItems; i < m_lstItems.Count; i++)
            {
                writer.InsertItem(m_iID, m_lstItems[i]);
            }
            m_iStoredItems = m_lstItems.Count;
        }

        internal void SetID(int iID)
        {
            m_iID = iID;
        }
    }
}
