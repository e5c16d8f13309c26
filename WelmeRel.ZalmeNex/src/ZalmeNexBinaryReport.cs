using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.ZalmeNex {
    /// <summary>
    /// Base of the ZalmeNex reports: the device ID and one or more records, each a track point with
    /// its status values. The protocol reads the first record, then calls Next to move on.
    /// </summary>
    public abstract class ZalmeNexBinaryReport {
        private string m_strDeviceID = null;
        private List<TrackPoint> m_listTP = new List<TrackPoint>();
        private List<Dictionary<string, object>> m_listStatus = new List<Dictionary<string, object>>();

        /// <summary>
        /// Parses the data at once; a report that cannot be parsed throws FormatException.
        /// </summary>
        protected ZalmeNexBinaryReport(byte[] arrData) {
            Parse(arrData);
        }

        protected abstract void Parse(byte[] arrData);

        public string DeviceID {
            get { return m_strDeviceID; }
        }

        /// <summary>
        /// The point of the current record, null when the report holds no record.
        /// </summary>
        public TrackPoint TrackPoint {
            get { return m_listTP.Count > 0 ? m_listTP[0] : null; }
        }

        /// <summary>
        /// The status values of the current record, null when the report holds no record.
        /// </summary>
        public Dictionary<string, object> Status {
            get { return m_listStatus.Count > 0 ? m_listStatus[0] : null; }
        }

        /// <summary>
        /// Drops the current record; true while another one remains.
        /// </summary>
        public bool Next() {
            if (m_listTP.Count > 0) {
                m_listTP.RemoveAt(0);
                m_listStatus.RemoveAt(0);
            }
            return m_listTP.Count > 0;
        }

        protected void SetDeviceID(string strDeviceID) {
            m_strDeviceID = strDeviceID;
        }

        /// <summary>
        /// Starts another record; the following SetTrackPoint and AddStatus calls fill it.
        /// </summary>
        protected void NewRecord() {
            m_listTP.Add(null);
            m_listStatus.Add(new Dictionary<string, object>());
        }

        /// <summary>
        /// Sets the point of the last record, starting the first record if there is none.
        /// </summary>
        protected void SetTrackPoint(TrackPoint tp) {
            if (m_listTP.Count == 0)
                NewRecord();
            m_listTP[m_listTP.Count - 1] = tp;
        }

        /// <summary>
        /// Adds a value to the last record, starting the first record if there is none. A repeated
        /// name overwrites the earlier value; a value without a name is not kept.
        /// </summary>
        protected void AddStatus(string strName, object oValue) {
            if (strName == null)
                return;
            if (m_listStatus.Count == 0)
                NewRecord();
            m_listStatus[m_listStatus.Count - 1][strName] = oValue;
        }
    }
}
