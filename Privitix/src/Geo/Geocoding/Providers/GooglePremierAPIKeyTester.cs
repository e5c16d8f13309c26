/*
 * Checks whether a client ID and private key form a working premier account by sending one reverse
 * geocode request and reporting true only when the reply's status is OK. The keys are passed to
 * GoogleUriParser, which decides the account type and builds the request URI for the given
 * position. The JSON reply is read straight from the response stream, and a non-OK status is
 * logged with the request URI. Web errors end in false, not an exception.
 */
using System;
using System.Net;
using System.IO;
using Jayrock.Json;
 

namespace Privitix.Geo.Geocoding.Providers
{
    public class GooglePremierAPIKeyTester
    {
		/// <summary>
		/// Timeout in milliseconds for the single request, 30 seconds by default; the second
		/// constructor replaces it.
		/// </summary>
		private int m_HTTP_REQUEST_TIMEOUT = 30 * 1000;
		public GooglePremierAPIKeyTester()
		{
			;
		}

		public GooglePremierAPIKeyTester(int iHttpRequestTimeOut)
		{
			m_HTTP_REQUEST_TIMEOUT = iHttpRequestTimeOut;
		}

		public bool TestPremierAPIReverseGeocode(Position position, string strClientID, string strEncryptedPrivateKey)
		{
			bool bRes = false;
			// Null arguments throw before any request is made; empty strings are passed on as
			// given.
			if (position == null)
				throw new ArgumentException("position can not be null");

			if (strClientID == null)
				throw new ArgumentException("strClientID can not be null");

			if (strEncryptedPrivateKey == null)
				throw new ArgumentException("strEncryptedPrivateKey can not be null");

            string strUri = "";

            try
            {
                GoogleGeocoderProvider geocoder = new GoogleGeocoderProvider();
                // The endpoint comes from the provider's Url getter, which returns the relay URL
                // from site settings when a retail key is set, and the Google JSON endpoint
                // otherwise.
                string googleUri = geocoder.Url;
                GeocodeContext context = new GeocodeContext(0, "[ADDRESS]", "en");

                // The client ID goes in the first key slot and the private key in the premier
                // slot; the account type comes from which slots are filled.
                GoogleUriParser uriparser = new GoogleUriParser(context, strClientID, null, strEncryptedPrivateKey, null);

                // When the keys do not give a premier account, no request is made and false is
                // returned.
                if (uriparser.Account == GoogleUriParser.AccountType.Premier)
                {
                    // The account type is passed again here, so the URI is built for a premier
                    // request.
                    strUri = uriparser.CreateReverseGeocodeRequestUri(googleUri, position, GoogleUriParser.AccountType.Premier);

                    JsonObject result = null;
                    HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(strUri);
                    httpWebRequest.Timeout = m_HTTP_REQUEST_TIMEOUT;

                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        if (httpWebResponse != null)
                        {
                            TextReader textReader = new StreamReader(httpWebResponse.GetResponseStream());
                            using (textReader)
                            {
                                JsonTextReader textreader = new JsonTextReader(textReader);
                                result = new JsonObject();
                                result.Import(textreader);

                                // A reply with no status gives an empty string, which counts as a
                                // failure and is logged.
                                string strStatus = (result["status"] == null) ? "" : (string)result["status"];
                                if (strStatus == "OK")
                                {
									bRes = true;
                                }
                                else
                                {
                                    m_nlog.Error("Google reverse geocode response status was \"" + strStatus + "\" for request Uri \"" + strUri + "\".");
                                }

                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // Only a 403 reply is logged; any other web failure returns false silently, and
                // exceptions that are not WebException, such as a JSON parse error, reach the
                // caller.
                using (HttpWebResponse errorResponse = ex.Response as HttpWebResponse)
                if (errorResponse != null)
                {
                    if (errorResponse.StatusCode.Equals(HttpStatusCode.Forbidden))
                    {
                        m_nlog.Error("HttpGetToJsonObject: Google HTTP response StatusCode was 403 (Forbidden) for request Uri \"" + strUri + "\".");
                    }
                }
            }

			return bRes;
		}

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
