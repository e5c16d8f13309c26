using System.Net;
using System.IO;

using NLog;
using Jayrock.Json;

using Privitix.Geo;

namespace Privitix.Geo.Geocoding.Providers
{
    /// <summary>
    /// Methods used for testing Google Maps Standard API.
    /// </summary>
    public class GoogleStandardAPIKeyTester
    {
        /// <summary>
        /// Shared by all instances, so every tester writes to the same class logger.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private int m_HTTP_REQUEST_TIMEOUT = 30000;

        /// <summary>
        /// Create an instance with the default time out (30000 milli seconds).
        /// </summary>
        public GoogleStandardAPIKeyTester() : this(30000) { }

        /// <summary>
        /// Create an instance with a specified time out parameter (in milli seconds).
        /// </summary>
        public GoogleStandardAPIKeyTester(int iHttpRequestTimeOut)
        {
            m_HTTP_REQUEST_TIMEOUT = iHttpRequestTimeOut;
        }

        /// <summary>
        /// Tests a Google Standard API key by making a reverse geocode request.
        /// </summary>
        /// <param name="position">A Position object tat will be passed to the Google API.</param>
        /// <param name="strKey">The key that will be tested.</param>
        /// <returns>True if the key is OK. False if the key (or something else) is invalid.</returns>
        public bool TestStandardAPIReverseGeocode(Position position, string strKey)
        {
            // Stays false on any non-OK status, on a 403, on any other web error and for keyed or
            // premier accounts, so false does not tell which of these happened.
            bool bReturnValue = false;
            if (position == null)
                throw new System.ArgumentException("position can not be null");
            string strRequestUri = "";
            try
            {
                GoogleGeocoderProvider prov = new GoogleGeocoderProvider();
                string requestUri = prov.Url;
                //There is no signing of the reverse geocode request URI if the API key is the only parameter in the query
                GoogleUriParser uricreator = new GoogleUriParser(new GeocodeContext(0, "[ADDRESS]", "en"), null, strKey, null);
                // Only a free account is tested; with no map key and no premier key this should
                // hold, since the geocoding key is the only key passed in.
                if (uricreator.Account == GoogleUriParser.AccountType.Free) // This test is made for the standard API only...
                {
                    strRequestUri = uricreator.CreateReverseGeocodeRequestUri(requestUri, position, GoogleUriParser.AccountType.Free);
                    JsonObject jsonObjectResponse = null;
                    // The timeout is the instance value, 30000 ms unless the caller gave another.
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(strRequestUri);
                    request.Timeout = m_HTTP_REQUEST_TIMEOUT;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response != null)
                        {
                            using (TextReader textReader = new StreamReader(response.GetResponseStream()))
                            {
                                JsonTextReader jsonReader = new JsonTextReader(textReader);
                                jsonObjectResponse = new JsonObject();
                                jsonObjectResponse.Import(jsonReader);
                                // A missing status field counts as an empty status, which is
                                // logged as a failure rather than thrown.
                                string strResponseStatus = jsonObjectResponse["status"] == null ? "" : (string)jsonObjectResponse["status"];
                                if (strResponseStatus == "OK")
                                {
                                    bReturnValue = true;
                                }
                                else
                                {
                                    // The key is masked before logging so it never reaches the log
                                    // file in clear text.
                                    m_nlog.Error("Google reverse geocode response status was \"" +
                                        strResponseStatus + "\" for request Uri \"" + m_MaskKey(strRequestUri, strKey) + "\".");
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebExceptions are caught; other failures, such as invalid JSON, reach the
                // caller.
                using (HttpWebResponse webResponse = ex.Response as HttpWebResponse)
                if (webResponse != null)
                {
                    // Only a 403 is logged; other HTTP errors and timeouts return false without a
                    // log entry.
                    if (webResponse.StatusCode.Equals(HttpStatusCode.Forbidden))
                    {
                        m_nlog.Error("HttpGetToJsonObject: Google HTTP response StatusCode was 403 (Forbidden) for request Uri \"" + m_MaskKey(strRequestUri, strKey) + "\".");
                    }
                }
            }
            return bReturnValue;
        }

        /// <summary>
        /// Hides the API key in a request Uri before it is logged.
        /// </summary>
        private static string m_MaskKey(string strUri, string strKey)
        {
            // With an empty key there is nothing to hide, and an empty key passed to Replace would
            // throw.
            if (string.IsNullOrEmpty(strUri) || string.IsNullOrEmpty(strKey))
                return strUri;
            return strUri.Replace(strKey, "***");
        }
    }
}
