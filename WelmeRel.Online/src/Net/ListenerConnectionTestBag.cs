using System;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Result of the last connection (firewall) test of one listener, a row of listener_conn_test.
    /// </summary>
    public class ListenerConnectionTestBag
    {
        private int m_iID = 0;
        private int m_iListenerID = 0;
        private DateTime m_dtTestDate;
        private bool m_bTestSuccess = false;

        /// <summary>
        /// iID is listener_conn_test_id, 0 for a result not stored yet. dtTestDate is UTC.
        /// </summary>
        public ListenerConnectionTestBag(int iID, int iListenerID, DateTime dtTestDate, bool bTestSuccess)
        {
            m_iID = iID;
            m_iListenerID = iListenerID;
            m_dtTestDate = dtTestDate;
            m_bTestSuccess = bTestSuccess;
        }

        public int ID
        {
            get { return m_iID; }
        }

        public int ListenerID
        {
            get { return m_iListenerID; }
        }

        /// <summary>
        /// When the test ran, in UTC.
        /// </summary>
        public DateTime TestDate
        {
            get { return m_dtTestDate; }
        }

        public bool TestSuccess
        {
            get { return m_bTestSuccess; }
        }
    }
}
