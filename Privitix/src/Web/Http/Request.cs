using System;
using System.Net;
using System.IO;
using Privitix.Nmea;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace Privitix.Web.Http
{
    /// <summary>
    /// Wrappers for HTTP request methods
    /// </summary>
    public static class Request
    {
        /// <summary>
        /// Calls an URL with currently logged in users session credentials in a GET HTTP request any additional query string variables in the url will be passed with the REST request.
        /// </summary>
        /// <param name="strURL">URL representing a Dispatch ReST Service, to access with users session credentials</param>
        /// <param name="cmd">a command to send to the Rest Service</param>
        /// <returns>A Key-Value pair with the HTTP statuscode and the Response</returns>
        public static KeyValuePair<HttpStatusCode, string> Get(String strURL, FRCMD cmd)
        {
            // A null command is rejected here because BuildQueryString dereferences it.
            if (cmd == null) throw new System.ArgumentException("Must provide command");
            return Get(strURL, BuildQueryString(cmd));
        }
        /// <summary>
        /// Calls an URL with currently logged in users session credentials in a GET HTTP request any additional query string variables in the url will be passed with the REST request.
        /// </summary>
        /// <param name="strURL">URL representing a Dispatch ReST Service, to access with users session credentials</param>
        /// <param name="strQS">Content of a query string that will be added to the URL after any existing content in the URL, format of string must be ampersant delimited string of key-value pairs </param>
        /// <returns>A Key-Value pair with the HTTP statuscode and the Response</returns>
        public static KeyValuePair<HttpStatusCode, string> Get(String strURL, String strQS)
        {
            // Empty or null URLs are rejected before any parsing or request is built.
            if (string.IsNullOrEmpty(strURL)) throw new System.ArgumentException("Must provide an URL");

            string strResponse = null;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            //If a service address other than localhost is configured, use a bindIPendpoint
            IPAddress ip = null;
            BindIPEndPoint bindIpEndPoint = null;

            string strnewQS = string.Empty;
            int index;
            if (((index = strURL.IndexOf("?", StringComparison.InvariantCultureIgnoreCase)) >= 0))
            {

                string qs = strURL.Substring(index);
                strURL = strURL.Substring(0, index);

                // ParseQueryString accepts the leading "?" in qs, and ToString re-encodes the
                // pairs, so existing values are normalised rather than copied verbatim.
                NameValueCollection nvc = HttpUtility.ParseQueryString(qs);
                strnewQS = nvc.ToString();
            }
            if (!string.IsNullOrEmpty(strQS))
            {
                NameValueCollection nvc = HttpUtility.ParseQueryString(strQS);
                strnewQS += (string.IsNullOrEmpty(strnewQS)) ? nvc.ToString() : "&" + nvc.ToString();
            }

            string strURLFinal = strURL;
            if (!string.IsNullOrEmpty(strnewQS)) strURLFinal += "?" + strnewQS;

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(strURLFinal);

            // The end-point delegate is only installed when the configured service address is a
            // parseable IP other than "localhost"; returning null from it leaves the local end
            // point for the system to choose.
            if ( (m_GetIP() != "localhost") && IPAddress.TryParse(m_GetIP(), out ip))
            {
                bindIpEndPoint += (sp, rep, x) => { return null; };
                request.ServicePoint.BindIPEndPointDelegate = bindIpEndPoint;
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (TextReader responseReader = new StreamReader(response.GetResponseStream()))
                    {
                        strResponse = responseReader.ReadToEnd();
                        // The status is only set after a successful read; otherwise the method
                        // throws, so BadRequest is never returned on its own.
                        statusCode = response.StatusCode;
                    }
                }
            }
            catch (WebException wex)
            {
                // The error body, when the server sent one, is appended to the message so the
                // caller sees the server's reason.
                string content = string.Empty;
                if (wex.Response != null)
                {
                    Stream str = null;
                    if ((str = wex.Response.GetResponseStream()) != null)
                        content = new StreamReader(str).ReadToEnd();
                }
                    
                throw new WebException("Could not init request " + content, wex);
            }
            catch (Exception ex)
            {
                throw new WebException("Could not init request", ex);
            }
            finally
            {
                // The delegate lives on the shared ServicePoint for the host, so it is removed
                // after every call to keep it from affecting other requests.
                if (bindIpEndPoint != null)
                    request.ServicePoint.BindIPEndPointDelegate -= bindIpEndPoint;
            }
            return new KeyValuePair<HttpStatusCode, string>(statusCode, strResponse);
        }

        /// <summary>
        /// Convenience method to query for the IP address.
        /// </summary>
        /// <remarks>
        /// If not found, false situation occures (service/appserver not installed on host), the code referrs to locahost
        /// </remarks>
        private static string m_GetIP()
        {
            // ServiceAddress takes precedence over ServerAddress; with neither set the result is
            // "localhost", which turns off endpoint binding in Get and Post.
            string address = ConfigurationManager.AppSettings["ServiceAddress"];
            if (string.IsNullOrEmpty(address))
                address = ConfigurationManager.AppSettings["ServerAddress"];
            if (string.IsNullOrEmpty(address))
                address = "localhost";
            return address;
        }

        /// <summary>
        /// Builds querystring from a Command, Command must be of type command (FRCMD<MyCommand>).
        /// Command and all data arguments will expand into query string
        /// </summary>
        /// <param name="cmd">Command to build querystring from</param>
        /// <returns>the querystring</returns>
        private static string BuildQueryString(FRCMD cmd)
        {
            // Produces "cmd=X" followed by "&Name=Value" for each FRVAL argument; other sentence
            // arguments are skipped.
            string querystring = string.Format("cmd={0}", cmd.Command);
            try
            {
                for (int i = 0; i < cmd.SentenceCount; i++)
                {
                    Sentence s = cmd.GetSentenceArgument(i);
                    if (FRVAL.IsFRVAL(s))
                    {
                        FRVAL f = new FRVAL(s);
                        // Names and values are URL-encoded here; Get decodes and re-encodes the whole
                        // string through ParseQueryString afterwards.
                        querystring += "&" + HttpUtility.UrlEncode(f.Name) + "=" + HttpUtility.UrlEncode(f.Value);
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Could not build QueryString for command " + cmd.ToString(), e);
            }

            return querystring;
        }

        /// <summary>
        /// Calls an URL with currently logged in users session credentials in a POST HTTP request any additional query string variables in the url will be passed with the REST request.
        /// </summary>
        /// <param name="strURL">URL representing a Dispatch ReST Service, to access with users session credentials</param>
        /// <param name="strBody">A string to pass to the message body.</param>
        /// <returns>A Key-Value pair with the HTTP statuscode and the Response</returns>
        public static KeyValuePair<HttpStatusCode, string> Post(String strURL, String strBody)
        {
            if (string.IsNullOrEmpty(strURL)) throw new System.ArgumentException("Must provide an URL");

            string strResponse = null;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            //If a service address other than localhost is configured, use a bindIPendpoint
            IPAddress ip = null;
            BindIPEndPoint bindIpEndPoint = null;

            // Unlike Get, the URL is used as given, with no query string rewriting.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(strURL);

            if ((m_GetIP() != "localhost") && IPAddress.TryParse(m_GetIP(), out ip))
            {
                bindIpEndPoint += (sp, rep, x) => { return null; };
                request.ServicePoint.BindIPEndPointDelegate = bindIpEndPoint;
            }
            try {
                request.Method = "POST";
                // The body is sent as UTF-8 bytes with no content type set here.
                byte[] bodyArray = UTF8Encoding.UTF8.GetBytes(strBody);

                using ( var  stream = request.GetRequestStream())
                {
                    stream.Write(bodyArray, 0, bodyArray.Length);
                    stream.Close();
                }

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        //Make sure the response is decompressed with gunzip if needed
                        string contentEncoding = response.Headers.Get("Content-Encoding");

                        // Responses whose Content-Encoding mentions gzip are decompressed before
                        // reading; any other encoding is read as plain text.
                        if (!string.IsNullOrEmpty(contentEncoding) && contentEncoding.ToLowerInvariant().Contains("gzip"))
                        {
                            using (GZipStream gzr = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress))
                            {
                                using (StreamReader responseReader = new StreamReader(gzr))
                                {
                                    strResponse = responseReader.ReadToEnd();
                                    statusCode = response.StatusCode;
                                }
                            }
                        }
                        else
                        {
                            using (TextReader responseReader = new StreamReader(response.GetResponseStream()))
                            {
                                strResponse = responseReader.ReadToEnd();
                                statusCode = response.StatusCode;
                            }
                        }
                    }
                }
                catch (WebException wex)
                {
                    string content = string.Empty;
                    if (wex.Response != null)
                    {
                        Stream str = null;
                        if ((str = wex.Response.GetResponseStream()) != null)
                            content = new StreamReader(str).ReadToEnd();                    
                    }
                    throw new WebException("Could not init request " + content, wex);
                }
                catch (Exception ex)
                {
                    throw new WebException("Could not init request", ex);
                }
            }
            finally
            {
                // Removed in the outer finally so the shared ServicePoint is cleaned up even when
                // writing the body fails.
                if (bindIpEndPoint != null)
                    request.ServicePoint.BindIPEndPointDelegate -= bindIpEndPoint;
            }
            return new KeyValuePair<HttpStatusCode, string>(statusCode, strResponse);
        }
    }
}
