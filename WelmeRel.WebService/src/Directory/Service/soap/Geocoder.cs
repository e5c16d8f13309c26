/*
 * Serves forward and reverse geocoding as SOAP web methods that return XmlDocument responses. Each
 * method opens a Profile scope, logs its arguments and validates input. It then gets the geocoder
 * facade for the caller's encrypted session ID and wraps the facade's result in a
 * SerializationWrapper inside an XmlResponse. An exception thrown inside the try, including the
 * argument checks, is logged and turned into an error XmlResponse. The facade is cached in an
 * instance field after the first call, and Dispose ends the directory session round trip.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Collections.Generic;

using Privitix.Web.Services.Soap;
using Privitix.Serialization;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Profiling;
using Privitix.Collections;
using Privitix.Geo;
using Privitix.Geo.Geocoding;

using WelmeRel.Online.Services.Geo;

namespace WelmeRel.Directory.Service.soap
{
    [global::System.Web.Services.WebServiceBindingAttribute(ConformsTo=global::System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [global::System.Web.Services.WebServiceAttribute(Namespace="http://tracker.example/services/")]
    public class Geocoder : System.Web.Services.WebService
    {
        private NLog.Logger       m_nlog  = NLog.LogManager.GetCurrentClassLogger();   
        private WelmeRel.Online.Services.Geo.GeocoderFacade    m_GeocoderBase;

        #region Profiling
        /// <summary>
        /// Times a web method on the "Soap" profiler channel under "Geocoder.&lt;label&gt;". The
        /// profile starts in the constructor and ends in Dispose, so a using block closes it on
        /// every exit path, including a return after the catch.
        /// </summary>
        class Profile : IDisposable
        {
            private string _strChannel = "Soap";

            public Profile(string strLabel)
            {
                ProfilerManager.Profile(_strChannel, "Geocoder." + strLabel);
            }
            #region IDisposable Members

            public void Dispose()
            {
                ProfilerManager.EndProfile(_strChannel);
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Session.EndSessionRoundTrip runs only on explicit disposal (disposing true), and before
        /// the base WebService cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Privitix.Directory.Session.EndSessionRoundTrip();
            }
            base.Dispose(disposing);
        }


        [WebMethod()]
        public XmlDocument ReverseGeocode(
            string strSessionID, int iApplicationID, decimal[] lats, decimal[] lngs)
        {
            using (new Profile("ReverseGeocode"))
            {
                m_nlog.Info("SOAP.ReverseGeocode(iApplicationID: {0}, lats: {1}, lngs: {2})",
                    iApplicationID, lats, lngs);
                XmlResponse response = null;

                try
                {
                    // Null arrays and mismatched lengths throw inside the try, so they reach the
                    // client as an error XmlResponse rather than a SOAP fault.
                    if (lats == null || lngs == null)
                        throw new ArgumentException("Invalid latitude and longitude parameters. Parameters cannot be null.");

                    if (lats.Length != lngs.Length)
                        throw new ArgumentException("Latitude and Longitude parameters must have same length.");

                    List<Position> positions = new List<Position>();
                    for (int i = 0; i < lats.Length; i++)
                    {
                        // The longitude is passed first and both decimals are narrowed to double.
                        // For example, lats {52.5} and lngs {13.4} build Position(13.4, 52.5);
                        // empty arrays leave the list empty, and it is still sent to the facade.
                        positions.Add(new Position((double)lngs[i], (double)lats[i]));
                    }

                    // All positions go to the facade in a single call, and the result is wrapped
                    // under "reverseGeocodeResult".
                    response = XmlResponse.Create(new SerializationWrapper(
                        GetGeocoderService(strSessionID).ReverseGeocode(iApplicationID, positions), "reverseGeocodeResult"));
                }
                catch (Exception exc)
                {
                    // Logs the exception with its full type name and details, then the bare
                    // message, before converting it into the error response.
                    m_nlog.ErrorException(exc.GetType().FullName, exc);
                    m_nlog.Error(exc.Message);
                    response = XmlResponse.Create(exc);
                }

                return response.ResponseXml;
            }
        }

        [WebMethod()]
        public XmlDocument Geocode(
            string strSessionID, int iApplicationID, string[] addresses)
        {
            using (new Profile("Geocode"))
            {
                m_nlog.Info("SOAP.Geocode(iApplicationID: {0}, strAddress: {1})",
                    iApplicationID, addresses);
                XmlResponse response = null;

                try
                {  
                    if (addresses == null)
                        throw new ArgumentException("Invalid addresses parameter. Parameters cannot be null.");

                    // Results are collected in input order; an empty addresses array yields an
                    // empty list wrapped under "geocodeResult".
                    List<GeocodeResult> response0 = new List<GeocodeResult>();

                    foreach (string address in addresses)
                    {
                        // One null or empty entry aborts the whole batch and discards results
                        // already gathered. For example, {"a", ""} returns only an error, not one
                        // result.
                        if (string.IsNullOrEmpty(address))
                            throw new ArgumentException("Invalid address parameter. Parameters cannot be null or empty");
                        
                        // Each address is a separate facade call; GetGeocoderService returns the
                        // same cached facade every time after the first.
                        response0.Add(GetGeocoderService(strSessionID).Geocode(iApplicationID, address));
                    }
                    
                    response = XmlResponse.Create(new SerializationWrapper(response0, "geocodeResult"));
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
        /// Creates a SoapGeocoderFacade from the session ID of the first call on this instance and
        /// returns that facade afterwards. A different strEncSessionID passed on a later call is
        /// neither decrypted nor used.
        /// </summary>
        protected WelmeRel.Online.Services.Geo.GeocoderFacade GetGeocoderService(string strEncSessionID)
        {
            if (m_GeocoderBase == null)
            {
                m_GeocoderBase = new SoapGeocoderFacade(strEncSessionID);
            }
            return m_GeocoderBase;
        }
        #endregion
    }
}
