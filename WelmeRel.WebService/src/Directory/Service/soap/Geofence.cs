/*
 * Exposes geofence saving and removal as SOAP web methods returning XmlDocument. Each call runs
 * inside a Profile scope, logs the application ID and delegates to a GeofenceFacade. That facade
 * is built from the caller's encrypted session ID and cached on the instance. SaveGeofences
 * serializes the facade's result directly through m_ToXmlDocument, while RemoveGeofences returns a
 * fixed "OK" XmlResponse. In both methods, exceptions thrown inside the try are logged and
 * returned as an error XmlResponse.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

using Privitix.Web.Services.Soap;
using Privitix.Serialization;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Profiling;
using Privitix.Collections;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Online.Services.Directory;

namespace WelmeRel.Directory.Service.soap
{
    [global::System.Web.Services.WebServiceBindingAttribute(ConformsTo=global::System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [global::System.Web.Services.WebServiceAttribute(Namespace="http://tracker.example/services/")]
    public class Geofence : System.Web.Services.WebService
    {
        private NLog.Logger       m_nlog  = NLog.LogManager.GetCurrentClassLogger();   
        private WelmeRel.Online.Services.Directory.GeofenceFacade    m_GeofenceBase;
        #region Profiling
        /// <summary>
        /// Profiles under "Geofence.&lt;label&gt;" on the "Soap" channel from construction until
        /// Dispose, so a using block covers every exit path.
        /// </summary>
        class Profile : IDisposable
        {
            private string _strChannel = "Soap";

            public Profile(string strLabel)
            {
                ProfilerManager.Profile(_strChannel, "Geofence." + strLabel);
            }
            #region IDisposable Members

            public void Dispose()
            {
                ProfilerManager.EndProfile(_strChannel);
            }

            #endregion
        }
        #endregion

        [WebMethod()]
        public XmlDocument SaveGeofences(
            string strSessionID, int appId, System.Collections.Generic.List<GeofenceViewBag> geofences)
        {
            using (new Profile("SaveGeofences"))
            {
                m_nlog.Info("SOAP.SaveGeofences(iApplicationID: {0})",
                    appId);
                XmlDocument serializedResults;

                try
                {
                    // The facade result is not wrapped in a SerializationWrapper; its own
                    // XmlSerializer shape becomes the response body. A null result makes
                    // m_ToXmlDocument throw, and the catch turns that into an error response.
                    serializedResults = m_ToXmlDocument(GetGeofenceService(strSessionID).SaveGeofences(appId, geofences));
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.GetType().FullName, exc);
                    m_nlog.Error(exc.Message);
                    XmlResponse response = XmlResponse.Create(exc);
                    serializedResults = response.ResponseXml;
                }

                return serializedResults;
            }
        }

        /// <summary>
        /// Serializes an object with an XmlSerializer built for its runtime type into a memory
        /// stream, then reloads those bytes as an XmlDocument.
        /// </summary>
        private static XmlDocument m_ToXmlDocument(object input)
        {
            if (input == null)  throw new ArgumentNullException("input");

            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(input.GetType());
                serializer.Serialize(ms, input);
                // Rewinds the stream after writing; otherwise the reader would start at the end
                // and find no document to load.
                ms.Position = 0;

                XmlReaderSettings settings = new XmlReaderSettings();
                // Drops whitespace-only nodes from the serialized text, so the loaded document
                // holds only elements and their content.
                settings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(ms, settings))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);
                    return doc;
                }
            }
        }

        [WebMethod()]
        public XmlDocument RemoveGeofences(
            string strSessionID, int appId, int[] geofencesIDs)
        {
            using (new Profile("RemoveGeofences"))
            {
                m_nlog.Info("SOAP.RemoveGeofences(iApplicationID: {0})",
                    appId);
                XmlResponse response = null;

                try
                {
                    GetGeofenceService(strSessionID).RemoveGeofences(appId, geofencesIDs);
                    // Success returns the fixed "OK" response, and nothing from the facade is
                    // echoed back.
                    response = XmlResponse.Create("OK", "OK");
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.GetType().FullName, exc);
                    m_nlog.Error(exc.Message);
                    response = XmlResponse.Create(exc);
                }

                return response.ResponseXml;
            }
        }

        #region Sessions
        /// <summary>
        /// Builds the SoapGeofenceFacade from the first call's session ID and reuses it for later
        /// calls on this instance; session IDs passed later are ignored.
        /// </summary>
        protected WelmeRel.Online.Services.Directory.GeofenceFacade GetGeofenceService(string strEncSessionID)
        {
            if (m_GeofenceBase == null)
            {
                m_GeofenceBase = new SoapGeofenceFacade(strEncSessionID);
            }
            return m_GeofenceBase;
        }
        #endregion
    }
}
