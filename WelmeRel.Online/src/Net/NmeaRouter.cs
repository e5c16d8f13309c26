/*
 * Forwards data from one source connection, tied to a source user name, to two sets of sink
 * connections: raw bytes go to every raw sink and parsed sentences go to every NMEA sink.
 * Assigning SourceConnection subscribes the router to the source's raw, sentence and disconnect
 * events. When the source disconnects, those handlers are removed and the source is cleared. A
 * sink leaves through RemoveSink or through its own Disconnected event, and both paths run the
 * same cleanup. An NMEA sink added with a nonzero interval gets an interval writer stored under
 * the source user name, and from then on it receives only RMC data, through that writer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privitix;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Threading;
using NLog;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// WelmeRel.Net.NmeaRouter routes Nmea messages to multiple connections.
    /// </summary>
    public class NmeaRouter {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source user name; it is also the key for each sink's interval writer and the user whose
        /// stored position is sent to new NMEA sinks.
        /// </summary>
        private string m_strSourceUserName = null;
        private NmeaConnection m_source = null;
        /// <summary>
        /// A connection sits in at most one of these two lists, because both add methods call
        /// RemoveSink first.
        /// </summary>
        private NmeaConnectionList m_listNmeaSink = new NmeaConnectionList();
        private NmeaConnectionList m_listRawSink = new NmeaConnectionList();
        /// <summary>
        /// Guards m_source and its event subscriptions while the source is replaced or
        /// disconnected.
        /// </summary>
        private object m_oLockThis = new object ();

        public NmeaRouter(string strSourceUserName) {
            m_strSourceUserName = strSourceUserName;
        }

        public virtual string SourceUserName {
            get {
                return m_strSourceUserName;
            }
        }

        public virtual NmeaConnection SourceConnection {
            get {
                return m_source;
            }
            set {
                using (TimedLock l = TimedLock.Lock(m_oLockThis)) {
                    // Setting the same connection again does not detach it. Its handlers are removed
                    // before they are added, so each sentence is still forwarded once.
                    if (m_source != null && m_source != value) {
                        m_nlog.Info("New source!");
                        // Detaches the old source's handlers, clears m_source and calls
                        // DoDisconnectedSource for the old connection before the new one is
                        // stored.
                        m_source_Disconnected(m_source);
                    }

                    m_source = value;

                    if (value != null) {
                        m_source.RawDataToWelmeRelEvent -= new NmeaConnection.RawDataToWelmeRelHandler(m_source_RawData);
                        m_source.NmeaDataToWelmeRelEvent -= new NmeaConnection.NmeaDataToWelmeRelHandler(m_source_NmeaData);
                        m_source.Disconnected -= new NmeaConnection.DisconnectedHandler(
                            m_source_Disconnected);
                        m_source.RawDataToWelmeRelEvent += new NmeaConnection.RawDataToWelmeRelHandler(m_source_RawData);
                        m_source.NmeaDataToWelmeRelEvent += new NmeaConnection.NmeaDataToWelmeRelHandler(m_source_NmeaData);
                        m_source.Disconnected += new NmeaConnection.DisconnectedHandler(
                            m_source_Disconnected);
                        // Runs after the handlers are attached and while the lock is still held.
                        // Assigning null skips it.
                        DoSetupSource(value);
                    }
                }
            }
        }

        /// <summary>
        /// Hook for subclasses, called under the router lock with the new source; it is empty here.
        /// </summary>
        protected virtual void DoSetupSource(NmeaConnection nmeaConnection) {
        }

        /// <summary>
        /// No interval, so the sink gets every sentence from the source unchanged.
        /// </summary>
        public virtual void AddNmeaSink(NmeaConnection nmeaConnection) {
            AddNmeaSink(nmeaConnection, 0, RouteDataType.GPRMC);
        }

        public virtual void AddNmeaSink(NmeaConnection nmeaConnection, double dblInterval) {
            AddNmeaSink(nmeaConnection, dblInterval, RouteDataType.GPRMC);
        }

        /// <summary>
        /// Registers a sink for parsed sentences and immediately sends it the source user's last
        /// stored position. An interval of 0 clears the sink's interval entry for this source, so
        /// sentences pass straight through; any other value stores a new NmeaConnInterval on the
        /// sink.
        /// </summary>
        public virtual void AddNmeaSink(NmeaConnection nmeaConnection, double dblInterval, RouteDataType routeType) {
            // Drops any earlier registration and its Disconnected handler, so adding the same sink
            // again does not duplicate it.
            RemoveSink(nmeaConnection);

            NmeaConnInterval conn = null;

            m_listNmeaSink.Add(nmeaConnection);
            m_SetupSink(nmeaConnection);

            if (dblInterval != 0) {
                conn = new NmeaConnInterval(dblInterval, nmeaConnection, routeType, 
                    m_strSourceUserName);
                nmeaConnection.SetConnIntervalForSource(m_strSourceUserName, conn);
            }
            else {
                // Clears an interval writer left over from an earlier add that used a nonzero
                // interval.
                nmeaConnection.SetConnIntervalForSource(m_strSourceUserName, null);
            }

            RMC rmc = GetLatestKnownPosition(nmeaConnection);

            if (rmc != null) {
                // The first position takes the same path later sentences will take: through the
                // interval writer, or directly as an RMC sentence.
                if (dblInterval != 0 && conn != null) {
                    conn.Write(rmc);
                }
                else {
                    nmeaConnection.WelmeRelToProtocol(rmc.ToSentence());
                }
            }
        }

        /// <summary>
        /// Raw sinks get no initial position.
        /// </summary>
        public virtual void AddRawSink(NmeaConnection nmeaConnection) {
            RemoveSink(nmeaConnection);

            m_listRawSink.Add(nmeaConnection);
            m_SetupSink(nmeaConnection);
        }

        /// <summary>
        /// A closed sink removes itself from both lists through this handler.
        /// </summary>
        private void m_SetupSink(NmeaConnection nmeaConnection) {
            nmeaConnection.Disconnected += new NmeaConnection.DisconnectedHandler(m_sink_Disconnected);
        }

        /// <summary>
        /// Runs the full disconnect cleanup, including DoDisconnectedSink, even for a connection
        /// that was never added.
        /// </summary>
        public virtual void RemoveSink(NmeaConnection nmeaConnection) {
            m_sink_Disconnected(nmeaConnection);
        }

        private void m_sink_Disconnected(NmeaConnection nmeaConnection) {
            m_listNmeaSink.Remove(nmeaConnection);
            m_listRawSink.Remove(nmeaConnection);
            nmeaConnection.Disconnected -= new NmeaConnection.DisconnectedHandler(m_sink_Disconnected);

            DoDisconnectedSink(nmeaConnection);
        }

        public virtual int RawSinkCount {
            get {
                return m_listRawSink.Count;
            }
        }

        public virtual int NmeaSinkCount {
            get {
                return m_listNmeaSink.Count;
            }
        }

        /// <summary>
        /// Loads the source user from the database on each call and returns its RMC when it has a
        /// position. A UserNotFoundException is logged and null is returned; other exceptions reach
        /// the caller of the add method.
        /// </summary>
        protected virtual RMC GetLatestKnownPosition(NmeaConnection nmeaConn) {
            GateUser gu = new GateUser();
            RMC rmc = null;

            try {
                gu.LoadByUsername(m_strSourceUserName);
            }
            catch (UserNotFoundException err) {
                m_nlog.Error("Source user not found in DB {0}", m_strSourceUserName);
                m_nlog.ErrorException(err.GetType().ToString(), err);
            }

            if (gu != null) {
                if (gu.HasPosition) {
                    rmc = gu.RMC;
                }
            }

            return rmc;
        }

        protected virtual void DoDisconnectedSink(NmeaConnection nmeaConnection) {
        }

        /// <summary>
        /// Detaches from whatever m_source currently holds, not necessarily the connection passed
        /// in, then calls DoDisconnectedSource outside the lock.
        /// </summary>
        private void m_source_Disconnected(NmeaConnection nmeaConnection) {
            using (TimedLock l = TimedLock.Lock(m_oLockThis)) {
                if (m_source != null) {
                    m_source.RawDataToWelmeRelEvent -= new NmeaConnection.RawDataToWelmeRelHandler(m_source_RawData);
                    m_source.NmeaDataToWelmeRelEvent -= new NmeaConnection.NmeaDataToWelmeRelHandler(m_source_NmeaData);
                    m_source.Disconnected -= new NmeaConnection.DisconnectedHandler(
                        m_source_Disconnected);
                    m_source = null;
                }
            }

            DoDisconnectedSource(nmeaConnection);
        }

        protected virtual void DoDisconnectedSource(NmeaConnection nmeaConnection) {
        }

        private void m_source_RawData(NmeaConnection nmeaConnection, byte[] data) {
            DoRawData(nmeaConnection, data);
        }

        /// <summary>
        /// The loop walks a DynamicIterator over the sink list's internal storage. A sink whose
        /// write throws ObjectDisposedException is removed from the list during the walk; any other
        /// exception is logged and the next sink still gets the data.
        /// </summary>
        protected virtual void DoRawData(NmeaConnection nmeaConnection, byte[] data) {
            DynamicIterator itr = new DynamicIterator(m_listRawSink.GetInternalList());

            foreach (NmeaConnection conn in itr) {
                try {
                    conn.WelmeRelToDevice(data);
                }
                catch (ObjectDisposedException err) {
                    m_nlog.WarnException(err.GetType().ToString(), err);
                    RemoveSink(conn);
                }
                catch (Exception err) {
                    // Ignore Nmea errors
                    m_nlog.WarnException(err.GetType().ToString(), err);
                }
            }
        }

        private void m_source_NmeaData(NmeaConnection nmeaConnection, Sentence nmeaSentence) {
            DoNmeaData(nmeaConnection, nmeaSentence);
        }

        /// <summary>
        /// For each sink, if it holds an interval writer for this source user, only RMC sentences
        /// are passed on, converted to RMC objects, and other sentence types are dropped for that
        /// sink. Otherwise the sentence goes to the sink unchanged. Errors are handled as in
        /// DoRawData.
        /// </summary>
        protected virtual void DoNmeaData(NmeaConnection nmeaConnection, Sentence nmeaSentence) {
            DynamicIterator itr = new DynamicIterator(m_listNmeaSink.GetInternalList());

            foreach (NmeaConnection conn in itr) {
                try {
                    NmeaConnInterval ci = conn.GetConnIntervalForSource(m_strSourceUserName);

                    if (ci != null) {
                        // only write RMC from source
                        if (RMC.IsRMC(nmeaSentence)) {
                            ci.Write(new RMC(nmeaSentence));
                        }
                    }
                    else {
                        conn.WelmeRelToProtocol(nmeaSentence);
                    }
                }
                catch (ObjectDisposedException err) {
                    m_nlog.WarnException(err.GetType().ToString(), err);
                    RemoveSink(conn);
                }
                catch (Exception err) {
                    // Ignore Nmea errors
                    m_nlog.WarnException(err.GetType().ToString(), err);
                }
            }
        }

        /// <summary>
        /// For example, the source user "tracker1" gives "tracker1@NmeaRouter".
        /// </summary>
        public override string ToString() {
            if (m_strSourceUserName == null) {
                return base.ToString();
            }
            else {
                return m_strSourceUserName + "@NmeaRouter";
            }
        }
    }
}
