/*
 * Holds what one parsed Falcom sentence yields: the device IMEI plus a queue of track points and a
 * parallel queue of status dictionaries, matched by index. Subclasses fill it while parsing
 * through SetIMEI, SetTrackPoint, NewStatus and AddStatus. The protocol then reads TrackPoint and
 * Status for the head entry and calls NextTrackPoint to drop it and move on.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Net;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Falcom
{
    public abstract class FalcomBase : NmeaBase
    {
        private string m_strIMEI = null;
        /// <summary>
        /// Index 0 is the current track point, and it pairs with the status at the same index in
        /// m_listStatus.
        /// </summary>
        private List<TrackPoint> m_listTP = new List<TrackPoint>();
        private List<Dictionary<string, object>> m_listStatus = new List<Dictionary<string, object>>();
        /// <summary>
        /// This is the dictionary AddStatus writes into, so NewStatus must be called before the
        /// first AddStatus.
        /// </summary>
        private Dictionary<string, object> m_dicStatus = null;

        protected FalcomBase(FalcomSentence sen)
            : base(sen)
        {
        }

        public string IMEI
        {
            get { return m_strIMEI; }
        }

        protected void SetIMEI(string strIMEI)
        {
            m_strIMEI = strIMEI;
        }

        // The same IMEI can return multiple trackpoints, let the protocol handle them by asking NextTrackPoint and TrackPoint.

        public bool NextTrackPoint
        {
            get
            {
                // Reading this property drops the head of both queues and reports whether any
                // entries remain. For example, with two points queued, the first read leaves one
                // and returns true, and the second leaves none and returns false.
                if (m_listTP.Count > 0)
                {
                    m_listTP.RemoveAt(0);
                    m_listStatus.RemoveAt(0);
                }

                return m_listTP.Count > 0;
            }
        }

        public TrackPoint TrackPoint
        {
            get
            {
                return m_listTP.Count > 0 ? (TrackPoint)m_listTP[0] : null;
            }
        }

        protected void SetTrackPoint(TrackPoint tp)
        {
            m_listTP.Add(tp);
        }

        public Dictionary<string, object> Status
        {
            get
            {
                return m_listStatus != null ? (m_listStatus.Count > 0 ? m_listStatus[0] : null) : null;
            }
        }

        protected void NewStatus()
        {
            m_dicStatus = new Dictionary<string, object>();
            m_listStatus.Add(m_dicStatus);
        }

        protected void AddStatus(string strName, object oValue)
        {
            m_dicStatus[strName] = oValue;
        }
    }
}
