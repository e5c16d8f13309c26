/*
 * Exposes track operations as SOAP web methods that each return an XmlDocument. Every method opens
 * a Profile scope, logs its arguments with the session ID masked, gets the facade through
 * GetTracksFacade and calls one facade method. A returned value is wrapped, usually in a
 * SerializationWrapper with a fixed element name, and turned into an XmlResponse. Any exception
 * inside the try is logged twice and turned into an XmlResponse built from the exception, so
 * facade failures come back as XML instead of propagating. The facade is created on first use and
 * then kept in a field for the life of the service instance.
 */
using System;
using System.Web.Services;
using System.Xml;
using Privitix.Profiling;
using Privitix.Serialization;
using Privitix.Web.Services.Soap;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Services.Tracks;
using NLog;

namespace WelmeRel.Tracks.Service.soap
{
    [WebService(Namespace = "http://welmerel.com/services/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Tracks : System.Web.Services.WebService
    {
        /// <summary>
        /// Logged in place of the caller's session ID, so the Info calls never write the encrypted
        /// value.
        /// </summary>
        private const string HiddenSessionID = "***";

        /// <summary>
        /// One logger for the class, named after it by NLog's GetCurrentClassLogger.
        /// </summary>
        private Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Disposable profiling scope: the constructor starts a profile on the Soap channel
        /// labelled Tracks. followed by the method label, and Dispose ends it, so a using block
        /// closes the profile on normal return and on exception alike.
        /// </summary>
        private class Profile : IDisposable
        {
            private string _strChannel = "Soap";

            public Profile(string strLabel)
            {
                ProfilerManager.Profile(_strChannel,
                    string.Format("Tracks.{0}", strLabel));
            }

            public void Dispose()
            {
                ProfilerManager.EndProfile(_strChannel);
            }
        }
        /// <summary>
        /// Filled by GetTracksFacade; it stays null until the first web method call on this
        /// instance.
        /// </summary>
        private WelmeRel.Online.Services.Tracks.TracksFacade m_TracksFacade;

        #region [  WebMethods  ]

        [WebMethod]
        public XmlDocument GetTracksByUsers(string strSessionID,
                                           int iApplicationID,
                                           int[] arrUserIDs,
                                           DateTime dtStart,
                                           DateTime dtEnd)
        {
            using (new Profile("GetTracksByUsers"))
            {
                m_nlog.Info("SOAP.GetTracksByUsers(strSessionID: {0}, iApplicationID: {1}, arrUserIDs: {2}, dtStart: {3}, dtEnd: {4})",
                    HiddenSessionID, iApplicationID, arrUserIDs, dtStart, dtEnd);
                // Assigned in both the try and the catch, so it is always set before ResponseXml
                // is read.
                XmlResponse xmlResponse = null;

                try
                {
                    // The facade lookup, the facade call and the serialization all sit inside the
                    // try, so a failure in any of them, including session decryption on first use,
                    // becomes an error response; the result is wrapped under the name tracks.
                    xmlResponse = XmlResponse.Create(
                        new SerializationWrapper(
                            GetTracksFacade(strSessionID).GetTracksByUsers(iApplicationID, arrUserIDs, dtStart, dtEnd), "tracks"));
                }
                catch (Exception ex)
                {
                    // The full exception is logged under its type name, then its message is logged
                    // again on its own, before the error response is built.
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    // Replaces the response with one describing the exception, and that is what
                    // the caller receives.
                    xmlResponse = XmlResponse.Create(ex);
                }
                // Read inside the using block, so the profile ends only after the XML has been
                // produced.
                return xmlResponse.ResponseXml;
            }
        }

        [WebMethod]
        public XmlDocument GetTripsByUser(string strSessionID, int iApplicationID, int iUserID, DateTime dtStart, DateTime dtEnd)
        {
            using (new Profile("GetTripsByUser"))
            {
                m_nlog.Info("SOAP.GetTripsByUser(strSessionID: {0}, iApplicationID: {1}, iUserID: {2}, dtStart: {3}, dtEnd: {4})",
                    HiddenSessionID, iApplicationID, iUserID, dtStart, dtEnd);
                XmlResponse xmlResponse = null;

                try
                {
                    var tripsReader = new FatFreakReader();
                    // Unlike the other web methods, this one also passes the encrypted session ID
                    // on to the facade call; the result is wrapped under trips.
                    xmlResponse = XmlResponse.Create(new SerializationWrapper(GetTracksFacade(strSessionID).GetTripsByUser(strSessionID,
                                iApplicationID,
                                iUserID,
                                dtStart,
                                dtEnd), "trips"));
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    xmlResponse = XmlResponse.Create(ex);
                }
                return xmlResponse.ResponseXml;
            }
        }

        /// <summary>
        /// Fetches the points of one track; the time window and the iStartIndex and iStopIndex
        /// values are all passed unchanged to GetTrackDataByTrackInfoId.
        /// </summary>
        [WebMethod]
        public XmlDocument GetTrackDataChunk(string strSessionID,
                                            int iApplicationID,
                                            int iTrackInfoID,
                                            DateTime dtStart,
                                            DateTime dtEnd,
                                            int iStartIndex,
                                            int iStopIndex)
        {
            using (new Profile("GetTrackDataChunk"))
            {
                m_nlog.Info(
                    "SOAP.GetTrackDataChunk(strSessionID: {0}, iApplicationID: {1}, iTrackInfoID: {2}, dtStart: {3}, dtEnd: {4}, iStartIndex: {5}, iStopIndex: {6})",
                    HiddenSessionID, iApplicationID, iTrackInfoID, dtStart, dtEnd, iStartIndex, iStopIndex);
                XmlResponse xmlResponse = null;

                try
                {
                    // The returned points are wrapped under the name trackPoints.
                    xmlResponse = XmlResponse.Create(new SerializationWrapper(GetTracksFacade(strSessionID).
                            GetTrackDataByTrackInfoId(iApplicationID, iTrackInfoID, dtStart, dtEnd, iStartIndex, iStopIndex), "trackPoints"));
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    xmlResponse = XmlResponse.Create(ex);
                }
                return xmlResponse.ResponseXml;
            }
        }

        [WebMethod]
        public XmlDocument GetFatPoints(string strSessionID,
                                       int iApplicationID,
                                       int iTrackInfoID,
                                       DateTime dtStart,
                                       DateTime dtEnd)
        {
            using (new Profile("GetFatPoints"))
            {
                m_nlog.Info("SOAP.GetFatPoints(strSessionID: {0}, iApplicationID: {1}, iTrackInfoID: {2}, dtStart: {3}, dtEnd: {4})",
                    HiddenSessionID, iApplicationID, iTrackInfoID, dtStart, dtEnd);
                XmlResponse xmlResponse = null;

                try
                {
                    // The result is wrapped under the name fatPoints.
                    xmlResponse = XmlResponse.Create(new SerializationWrapper(GetTracksFacade(strSessionID).GetFatPoints(iApplicationID,
                                iTrackInfoID,
                                dtStart,
                                dtEnd), "fatPoints"));
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    xmlResponse = XmlResponse.Create(ex);
                }
                return xmlResponse.ResponseXml;
            }
        }

        [WebMethod]
        public XmlDocument GetLifeRecorderByUser(string strSessionID, int iApplicationID, int iOwnerID)
        {
            using (new Profile("GetLifeRecorderByUser"))
            {
                m_nlog.Info("SOAP.GetLifeRecorderByUser(strSessionID: {0}, iApplicationID: {1}, iOwnerID: {2})",
                    HiddenSessionID, iApplicationID, iOwnerID);
                XmlResponse xmlResponse;
                try
                {
                    // The facade result goes straight to XmlResponse.Create without a
                    // SerializationWrapper or element name, unlike the web methods above.
                    xmlResponse = XmlResponse.Create(GetTracksFacade(strSessionID).GetLifeRecorderByUser(iApplicationID, iOwnerID));
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    xmlResponse = XmlResponse.Create(ex);
                }
                return xmlResponse.ResponseXml;
            }
        }

        [WebMethod]
        public XmlDocument SetLifeTrackRecorderFilters(string strSessionID, int iApplicationID, int iOwnerID,
                                                        double dblTimeFilter,
                                                        double dblDistanceFilter,
                                                        double dblRestartInterval,
                                                        double dblRestartIntervalOffset,
                                                        double dblDirectionFilter,
                                                        double dblDirectionThreshold,
                                                        double dblSpeedFilter,
                                                        double dblRestartTime,
                                                        double dblRestartDistance,
                                                        double dblSmsTimeFilter,
                                                        bool bMotion)
        {
            using (new Profile("SetLifeTrackRecorderFilters"))
            {
                // Only the session, application and owner are logged; the ten filter values and
                // bMotion are not.
                m_nlog.Info("SOAP.SetLifeTrackRecorderFilters(strSessionID: {0}, iApplicationID: {1}, iOwnerID: {2})",
                    HiddenSessionID, iApplicationID, iOwnerID);
                // Starts as an empty response because the facade call returns nothing to
                // serialize; on success the XML of this empty response is returned, and only an
                // exception replaces it.
                var xmlResponse = new XmlResponse();
                try
                {
                    // All ten filter values and bMotion are passed through in declaration order
                    // with no checks at this layer.
                    GetTracksFacade(strSessionID).SetLifeTrackRecorderFilters(iApplicationID, iOwnerID,
                                  dblTimeFilter,
                                  dblDistanceFilter,
                                  dblRestartInterval,
                                  dblRestartIntervalOffset,
                                  dblDirectionFilter,
                                  dblDirectionThreshold,
                                  dblSpeedFilter,
                                  dblRestartTime,
                                  dblRestartDistance,
                                  dblSmsTimeFilter,
                                  bMotion);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    xmlResponse = XmlResponse.Create(ex);
                }
                return xmlResponse.ResponseXml;
            }
        }

        [WebMethod]
        public XmlDocument DeleteTrack(string strSessionID, int iApplicationID, int iTrackInfoID)
        {
            using (new Profile("DeleteTrack"))
            {
                m_nlog.Info("SOAP.DeleteTrack(strSessionID: {0}, iApplicationID: {1}, iTrackInfoID: {2})",
                    HiddenSessionID, iApplicationID, iTrackInfoID);
                // Same pattern as SetLifeTrackRecorderFilters: an empty response signals success,
                // and a response built from the exception signals failure.
                XmlResponse xmlResponse = new XmlResponse();
                try
                {
                    GetTracksFacade(strSessionID).DeleteTrackInfo(iApplicationID, iTrackInfoID);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    xmlResponse = XmlResponse.Create(ex);
                }

                return xmlResponse.ResponseXml;
            }
        }

        #endregion
        /// <summary>
        /// Creates the SoapTracksFacade from the session ID given on the first call and returns
        /// that same object afterwards. A different session ID passed later on the same instance
        /// has no effect, because the session was decrypted and stored when the facade was
        /// constructed.
        /// </summary>
        protected WelmeRel.Online.Services.Tracks.TracksFacade GetTracksFacade(string strEncSessionID)
        {
            if (m_TracksFacade == null)
            {
                m_TracksFacade = new SoapTracksFacade(strEncSessionID);
            }

            return m_TracksFacade;
        }
    }
}
