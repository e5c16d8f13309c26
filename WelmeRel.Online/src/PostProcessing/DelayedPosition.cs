/*
 * Runs a background loop that moves each delayed user's stored track point forward. For every user
 * of one group and application with a nonzero Delay, it sets the track point to the first point
 * recorded about Delay seconds ago, so the shown position lags by that delay. Start queues the
 * loop on the thread pool. Each cycle first waits UpdateInterval milliseconds on m_evStop, and
 * Stop sets that event to end the loop after the current cycle.
 */
using System;
using Privitix.Geo;
using Privitix.Logging;
using WelmeRel.Online.Directory;
using WelmeRel.Tracks;
using NLog;

namespace WelmeRel.Online.PostProcessing
{
    public class DelayedPosition
    {
        Logger m_nlog = LogManager.GetCurrentClassLogger();
        string m_strGroupName = null;
        int m_iAppID = 0;
        System.Threading.AutoResetEvent m_evStop = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Milliseconds between cycles; it also sets the width of the search window.
        /// </summary>
        int m_iUpdateInterval = 15000;
        public DelayedPosition(string strGroupName, int iAppID) {
            m_strGroupName = strGroupName;
            m_iAppID = iAppID;
        }
        public int UpdateInterval {
            get { return m_iUpdateInterval; }
            set { m_iUpdateInterval = value; }
        }
        public void Start() {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(m_ProcessData));
        }
        public void Stop() {
            m_evStop.Set();
        }
        void m_ProcessData(object o) {
            try {
                TrackInfoReader reader = new TrackInfoReader();
                TrackDataReader dataReader = new TrackDataReader();
                // WaitOne returns true once Stop has set the event, which ends the loop. A Stop
                // made during a cycle still counts, since an AutoResetEvent stays signaled until a
                // wait consumes it.
                while (!m_evStop.WaitOne(m_iUpdateInterval, false)) {
                    m_nlog.Info("Start delayed update {0}", m_strGroupName);
                    try {
                        GateUserCollection users = new GateUserCollection();
                        users.LoadByGroupNameAndApplication(m_strGroupName, m_iAppID);
                        foreach (GateUser user in users) {
                            try {
                                int iDelay = user.Delay;
                                if (iDelay == 0) continue;
                                // The window is one cycle long and ends Delay seconds ago. With
                                // Delay 60 and an interval of 15000 ms, it runs from 75 s to 60 s
                                // before now; integer division drops any sub-second part of the
                                // interval.
                                DateTime dtUtcStart = DateTime.UtcNow - new TimeSpan(0, 0, iDelay + m_iUpdateInterval / 1000);
                                DateTime dtUtcStop = DateTime.UtcNow - new TimeSpan(0, 0, iDelay);
                                TrackInfoBag? trackInfo = null;
                                // Keeps the last track info the reader yields for the window.
                                foreach (TrackInfoBag ti in reader.GetTrackInfoByUser(user.ID, dtUtcStart, dtUtcStop)) {
                                    trackInfo = ti;
                                }
                                TrackPoint tp = null;
                                if (trackInfo.HasValue) {
                                    foreach (TrackPoint ttp in dataReader.GetTrackDataByTrackInfoId(trackInfo.Value.ID, dtUtcStart, dtUtcStop, true)) {
                                        tp = ttp;
                                        // get only the first one
                                        break;
                                    }
                                }
                                // Writes only when the point differs from the stored one, so the
                                // same point found in consecutive cycles is not written again.
                                if (tp != null && !tp.Equals(user.TrackPoint)) {
                                    user.TrackPoint = tp;
                                    user.Update();
                                    m_nlog.Info("Delayed update {0} {1}", user, tp);
                                }
                            }
                            catch (Exception e) {
                                // A failing user is logged and skipped, so the rest of the group
                                // is still processed.
                                m_nlog.ErrorException(e.GetType().ToString(), e);
                            }
                        }
                    }
                    catch (Exception e) {
                        m_nlog.ErrorException(e.GetType().ToString(), e);
                    }
                }
            }
            catch (Exception e) {
                m_nlog.ErrorException(e.GetType().ToString(), e);
            }
        }
    }
}
