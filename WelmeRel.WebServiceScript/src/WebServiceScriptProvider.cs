/*
 * Serves web service scripts over HTTP. An HttpListener accepts requests on paths of the form
 * /webservicescript/{applicationId}/{serviceName}/..., the path selects a script through the
 * cached reader, and the script runs in a new evaluator whose response is written back. DoStart
 * creates the listener on first start and begins the accept loop; DoStop clears the running flag
 * and closes the listener. Failures are answered with an XML error body and status 404, 401 or
 * 500. Listener prefixes come from the ServerAddress app setting and the server hostname site
 * setting, or a wildcard host when ServerAddress is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Message;
using Privitix.Reflection;
using System.Net;
using Privitix.DAO;
using Privitix.Directory;
using System.Configuration;
using System.IO;
using Privitix.Nmea;
using System.Web;
using NLog;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.ApplicationConsole;
using ScriptLogger = WelmeRel.Online.Scripting.ScriptLogger;

namespace WelmeRel.WebServiceScript
{
    /// <summary>
    /// Script provider for Web service script.
    /// </summary>
	[Loadable(Installable=true, Description="WelmeRel Service Script Provider.")]
    public class WebServiceScriptProvider : MessageProvider
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();	// nlog logger

        #region Members

        private HttpListener m_httpListener = null;
        /// <summary>
        /// Checked at the start of each callback, so callbacks arriving after DoStop return without
        /// touching the closed listener.
        /// </summary>
        private bool m_bIsRunning = false;

        private static readonly int DefaultPort = 80;
        private static readonly string DefaultPrefix = "webservicescript";

        #endregion

        #region MessageProvider

        /// <summary>
        /// Reuses a listener kept from an earlier start; DoStop sets the field to null, so a stop
        /// followed by a start builds a new one.
        /// </summary>
        protected override void DoStart()
        {
            if (m_httpListener == null)
            {
                m_httpListener = m_CreateHttpListener();
            }
            m_httpListener.Start();
            m_bIsRunning = true;
            m_httpListener.BeginGetContext(m_RequestHandler, m_httpListener);
        }

        protected override void DoStop()
        {
            if (m_httpListener != null)
            {
                m_bIsRunning = false;
                m_httpListener.Close();
                m_httpListener = null;
            }
        }

        /// <summary>
        /// Handles one request end to end: ends the accept, resolves the bag, runs the script
        /// inside an AutoRoundTrip, then writes either the script's response or an XML error.
        /// Status starts at OK and changes only for a missing or disabled script or an exception.
        /// </summary>
        private void m_RequestHandler(IAsyncResult result)
        {
            if (!m_bIsRunning)
                return;

            HttpListener listener = null;
            try
            {
                listener = (HttpListener)result.AsyncState;
                HttpListenerContext context;
                try
                {
                    context = m_httpListener.EndGetContext(result);
                }
                finally
                {
                    // The next receive is queued before this request is processed, so slow scripts
                    // do not block new requests; a failed accept queues it too.
                    listener.BeginGetContext(m_RequestHandler, listener);
                }

                // Process the request
                HttpListenerResponseExposable responseExposable = null;
                HttpStatusCode status = HttpStatusCode.OK;
                string errorMessage = null;

                FileScriptLogger fileScriptLogger = null;
                ScriptLogger.ApplicationConsoleLogger consoleLogger = null;

                ScriptRoundTrip loggingRoundTrip = null;
                try
                {
                    string strProcess = "Web Service script: " + context.Request.Url.AbsolutePath;

                    // Each request runs in its own round trip labelled with the request path.
                    using (new AutoRoundTrip(default(DAOFactory.PoolID), null, strProcess))
                    {
                        // Get the script info and session
                        WebServiceScriptBag bag = m_GetWebServiceScriptBag(context.Request.Url);
                        // The logging round trip is created only for a found bag, since it needs
                        // the bag's name and its script app's name; reading bag.ScriptApp here
                        // loads that app.
                        if (bag != null)
                        {
                            loggingRoundTrip = new ScriptRoundTrip("WebServiceScript", bag.Name, bag.ScriptApp.Name, bag.ApplicationID);
                        }

                        // A missing script and a disabled script both answer 404, with different
                        // messages.
                        if (bag == null)
                        {
                            status = HttpStatusCode.NotFound;
                            errorMessage = "Web Service script not found.";
                            m_nlog.Error(errorMessage + " Url: {0}", context.Request.Url);
                        }
                        else if (bag != null && !bag.Enabled)
                        {
                            status = HttpStatusCode.NotFound;
                            errorMessage = "Web Service script is disabled.";
                            m_nlog.Error(errorMessage + " Name: {0}, App: {1}", bag.Name, bag.ApplicationID);
                        }
                        else
                        {
                            // Loggers exist only for a runnable script, so the catch block writes
                            // to them only when the failure happened after this point.
                            fileScriptLogger = new FileScriptLogger(bag.Name);
                            consoleLogger = new ScriptLogger.ApplicationConsoleLogger();

                            // InitializeContext
                            HttpListenerRequestExposable requestExposable = new HttpListenerRequestExposable(context.Request);
                            // Authentication is built from the bag's application id and the
                            // caller's remote IP address.
                            WebServiceScriptAuth auth = new WebServiceScriptAuthBasic(bag.ApplicationID, context.Request.RemoteEndPoint.Address.ToString());

                            // A new evaluator per request, so its instance fields are not shared
                            // between concurrent requests.
                            WebServiceScriptEvaluator evaluator = new WebServiceScriptEvaluator();
                            evaluator.SetScriptLogger(new IScriptLogger[] {
                                fileScriptLogger,
                                consoleLogger });

                            evaluator.Run(bag, requestExposable, auth);

                            responseExposable = evaluator.CurrentResponse;
                        }
                    }
                }
                catch (Exception exc)
                {
                    m_nlog.Error("Web Service script error: ");
                    m_nlog.ErrorException(exc.GetType().FullName, exc);

                    if (fileScriptLogger != null)
                    {
                        fileScriptLogger.Error(exc);
                    }

                    if (consoleLogger != null)
                    {
                        consoleLogger.Error(exc.Message);
                    }

                    // An AuthenticationException maps to 401; every other exception, including the
                    // path parse failure thrown by m_GetWebServiceScriptBag, maps to 500.
                    status = (exc is AuthenticationException) ? HttpStatusCode.Unauthorized : HttpStatusCode.InternalServerError;
                    errorMessage = "An unexpected error occurred: " + exc.Message;
                }
                finally
                {
                    // Runs on success and failure alike, before the logging round trip is
                    // disposed.
                    Privitix.Directory.Session.EndSessionRoundTrip();

                    if (loggingRoundTrip != null)
                        loggingRoundTrip.Dispose();
                }

                // Use using so the response and ouput stream are closed after writing the response
                using (HttpListenerResponse response = context.Response)
                {
                    response.StatusCode = (int)status;
                    // Only an OK status writes the script's headers and body; any other status
                    // writes just the HTML-encoded message, e.g. a disabled script gives 404 with
                    // <error><message>Web Service script is disabled.</message></error>.
                    if (status == HttpStatusCode.OK)
                    {
                        m_CreateResponse(responseExposable, response);
                    }
                    else
                    {
                        m_CreateResponse("<error><message>" + HttpUtility.HtmlEncode(errorMessage) + "</message></error>", response);
                    }
                }
            }
            catch (Exception exc)
            {
                // Ignore disposed object exception - the listener has been stopped or an exc occurred
                if (listener == null || listener.IsListening)
                {
                    m_nlog.Error("Error in Web Service script request handler: ");
                    m_nlog.ErrorException(exc.GetType().FullName, exc);
                }
            }
        }

        /// <summary>
        /// Splits the decoded path on '/': for /webservicescript/12/orders/list the parts are "",
        /// "webservicescript", "12", "orders", "list", giving application 12 and service "orders";
        /// later parts are not used here. The prefix match ignores case; a short path, another
        /// prefix, a non-numeric id or an empty name throws InvalidOperationException. Decoding
        /// happens before the split, so an encoded slash inside a name becomes a separator. Returns
        /// null when no cached script matches.
        /// </summary>
        private WebServiceScriptBag m_GetWebServiceScriptBag(Uri uri)
        {
            // URL format: /webservicescript/appId/serviceName/...
            string strRelative = HttpUtility.UrlDecode(uri.AbsolutePath);
            string[] arr = strRelative.Split('/');
            int iApplicationId;

            if (arr.Length < 4 || string.Compare(arr[1], DefaultPrefix, true) != 0 || !int.TryParse(arr[2], out iApplicationId) || string.IsNullOrEmpty(arr[3]))
            {
                throw new InvalidOperationException("Cannot parse parameters: " + uri.AbsolutePath);
            }

            string strServiceName = arr[3];

            CachedWebServiceScriptReader reader = new CachedWebServiceScriptReader();
            WebServiceScriptBag bag = reader.GetByApplicationAndName(iApplicationId, strServiceName);

            return bag;
        }

        /// <summary>
        /// Copies every header the script set, then writes its body; Set replaces a header already
        /// present on the response instead of adding a second value.
        /// </summary>
        private void m_CreateResponse(HttpListenerResponseExposable responseExposable, HttpListenerResponse response)
        {
            WebHeaderCollection headers = responseExposable.GetHeaders();
            foreach (string key in headers.AllKeys)
            {
                response.Headers.Set(key, headers[key]);
            }
            m_CreateResponse(responseExposable.body, response);
        }


        /// <summary>
        /// A null or empty body writes nothing and leaves ContentLength64 unset. Otherwise the
        /// length is the UTF-8 byte count, not the character count, e.g. "é" counts as 2.
        /// </summary>
        private void m_CreateResponse(string strResponse, HttpListenerResponse response)
        {
            if (!string.IsNullOrEmpty(strResponse))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(strResponse);
                response.ContentLength64 = bytes.Length;
                Stream output = response.OutputStream;
                output.Write(bytes, 0, bytes.Length);
            }
        }

            /// <summary>
            /// Builds the full service URL from the listener prefix plus application id and name,
            /// e.g. host "srv", application 12 and name "orders" give the port-80 prefix for srv
            /// followed by "12/orders", the shape m_GetWebServiceScriptBag parses.
            /// </summary>
            public static string GetFullServicePath(string strHost, int iApplicationID, string strServiceName)
            {
                return GetListenerPrefix(strHost) + string.Format("{0}/{1}", iApplicationID, strServiceName);
            }

            /// <summary>
            /// Port and path segment are fixed; the trailing slash is required for an HttpListener
            /// prefix.
            /// </summary>
            private static string GetListenerPrefix(string strHost)
            {
                return string.Format("http://{0}:{1}/{2}/", strHost, DefaultPort,DefaultPrefix);
            }

        /// <summary>
        /// With ServerAddress set, registers the hostname from the server site settings when
        /// present, plus ServerAddress unless it equals that hostname; without ServerAddress,
        /// registers the wildcard host "+". A prefix that fails to register is logged and skipped,
        /// so the listener can start with fewer prefixes than listed.
        /// </summary>
        private HttpListener m_CreateHttpListener()
        {
            List<string> prefixes = new List<string>();
            string serverAddress = ConfigurationManager.AppSettings["ServerAddress"];
            if (serverAddress != null)
            {
                SiteSettings siteSettings = new SiteSettings();
                siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);

                string serverHostname = siteSettings.GetValue("ServerHostname", typeof(string)) as string;
                if (serverHostname != null)
                {
                    prefixes.Add(GetListenerPrefix(serverHostname));
                }
                if (serverAddress != serverHostname)
                {
                    prefixes.Add(GetListenerPrefix(serverAddress));
                }
            }
            else
            {
                prefixes.Add(GetListenerPrefix("+"));
            }

            HttpListener listener = new HttpListener();
            foreach (string prefix in prefixes)
            {
                m_nlog.Info("Registering HTTP prefix: {0} {1}", prefix, this.GetType());

                try
                {
                    listener.Prefixes.Add(prefix);
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.GetType().FullName, exc);
                }
            }

            return listener;
        }
        #endregion

        #region Loadable
        public override void Install(LoadableType typeInfo)
        {
            // Defaults for a newly installed provider, set before the base install runs.
            Name = "Web Service script provider";
            Enabled = true;
            base.Install(typeInfo);
        }
        #endregion
    }
}
