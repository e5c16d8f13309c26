/*
 * Abstract NmeaListener that receives device traffic over HTTP. OnStart registers one http prefix
 * per path on ServerPort, for hosts taken from the ServerAddress app setting and the
 * ServerHostname site setting or else a wildcard host, and then starts the accept loop. Each
 * accepted request gets a connection in one of three ways: a subclass-built one from the ref
 * overload, a pooled one found by FindConnection and restarted, or a new one from
 * CreateHttpConnection. The connection runs inside a round trip and is disposed unless it may stay
 * pooled, and then the response is closed.
 */
using System;
using System.Configuration;
using System.Net;
using Privitix.DAO;
using Privitix.Directory;
using NLog;

namespace WelmeRel.Online.Net.Http
{
    abstract public class HttpNmeaListener : NmeaListener
    {
        private Logger _nlog = LogManager.GetCurrentClassLogger();

        private HttpListener _httpListener = null;

        /// <summary>
        /// Returns the connection object.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>A new connection object.</returns>
        protected abstract HttpNmeaConnection CreateHttpConnection(HttpListenerContext context);

        /// <summary>
        /// The HTTP path
        /// </summary>
        /// <remarks>The path is encoded in the root path of the URL.
        /// This means if the path is ABC the http sent to the server
        /// must be server+"/"+ABC to be delivered properly. The path
        /// cannot contain any directories, so no "/" in the string.</remarks>
        protected abstract string HttpPath { get; }

        /// <summary>
        /// Prefix failures for a named host are logged and skipped. Any exception outside those
        /// inner blocks, including one from Start, is logged and rethrown to the caller.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                _httpListener = new HttpListener();

                string pubhost = ConfigurationManager.AppSettings["ServerAddress"];
                string hostname = null;
                if (pubhost != null)
                //[Undocumented AppSetting ServerAddress] 
                {
                    var settings = new SiteSettings();
                    settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                    var tmpServerHostname = settings.GetValue("ServerHostname", typeof(string)) as string;
                    // A null ServerHostname skips its prefixes; ServerAddress is then still added,
                    // because it differs from null.
                    if (tmpServerHostname != null)
                    {
                        try
                        {
                            // The try encloses the whole loop, so one rejected prefix also skips
                            // the remaining paths for this host.
                            foreach (var http in HttpPathes)
                            {
                                hostname = "http://" + tmpServerHostname + ":" + ServerPort + "/" + http + "/";
                                _httpListener.Prefixes.Add(hostname);
                            }
                        }
                        catch (Exception ex)
                        {
                            _nlog.ErrorException(string.Format("Could not add prefix '{0}'", hostname), ex);
                        }

                    }
                    if (pubhost != tmpServerHostname)
                    {
                        try
                        {
                            foreach (var http in HttpPathes)
                            {
                                hostname = "http://" + pubhost + ":" + ServerPort + "/" + http + "/";
                                _httpListener.Prefixes.Add(hostname);
                            }
                        }
                        catch (Exception ex)
                        {
                            _nlog.ErrorException(string.Format("Could not add prefix '{0}'", hostname), ex);
                        }

                    }
                }
                else
                {
                    foreach (var http in HttpPathes)
                    {
                        // Without ServerAddress, the "*" host lets the listener accept the path on
                        // any host name that no more specific prefix claims.
                        hostname = "http://*:" + ServerPort + "/" + http + "/";
                        _httpListener.Prefixes.Add(hostname);
                    }
                }


                _httpListener.Start();
                _httpListener.BeginGetContext(_NewRequest, _httpListener);
            }
            catch (Exception ex)
            {
                _nlog.ErrorException("Error starting HTTP listener", ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            _httpListener.Stop();
        }

        /// <summary>
        /// The default has no pool, so every request gets a new connection.
        /// </summary>
        protected virtual HttpNmeaConnection FindConnection(HttpListenerContext context)
        {
            return null;
        }

        /// <summary>
        /// Accept-loop callback. It re-arms BeginGetContext before processing, so the next request
        /// can be accepted while this one is still handled on this thread.
        /// </summary>
        private void _NewRequest(IAsyncResult result)
        {
            HttpListenerContext context = null;
            try
            {
                HttpListener listener = (HttpListener)result.AsyncState;
                try
                {
                    context = _httpListener.EndGetContext(result);
                }
                finally
                {
                    // Make sure we keep listening
                    listener.BeginGetContext(_NewRequest, listener);
                }
                HttpNmeaConnection conn = null;
                object oCustomState = null; // Used to pass state on in CreateHttpConnection. Will be ignored for pool
                // Becomes true once the ref overload has returned a connection, and then stays
                // true.
                bool bTransactionDisabled = false;

                using (new AutoRoundTrip())
                {
                    // With the base ref overload, which always returns null, this body runs once.
                    // Once a subclass's ref overload returns a connection, the body repeats for as
                    // long as a pass ends with a non-null connection, and oCustomState is carried
                    // from pass to pass.
                    do
                    {
                        bool bRestart = false;
                        bool bError = false;

                        conn = CreateHttpConnection(context, ref oCustomState);
                        bTransactionDisabled = bTransactionDisabled || conn != null;
                        if (null == conn)
                        {
                            // Find connection if pooled
                            try
                            {
                                // A lookup failure is logged and treated as no pooled connection,
                                // so a fresh one is created below.
                                conn = FindConnection(context);
                                if (null != conn)
                                {
                                    // Rebinds the pooled connection to this request's context and
                                    // client address before it runs.
                                    conn.RestartPooledConnection(context);
                                    bRestart = true;
                                }
                            }
                            catch (Exception exc)
                            {
                                _nlog.ErrorException("Error finding connection",exc);
                                conn = null;
                            }
                        }

                        // Create new if needed
                        if (null == conn)
                        {
                            conn = CreateHttpConnection(context);
                            _nlog.Info("New HTTP connection from {0} type {1}", context.Request.RemoteEndPoint, GetType());
                        }

                        if (null != conn)
                        {
                            try
                            {
                                try
                                {
                                    // StartConnectionRoundTrip and EndConnectionRoundTrip bracket
                                    // the connection's work; the end call runs in finally even
                                    // when starting fails.
                                    conn.StartConnectionRoundTrip();
                                    if (bRestart)
                                    {
                                        // A pooled connection only needs Start; a new one goes
                                        // through StartConnection.
                                        conn.Start();
                                    }
                                    else
                                    {
                                        StartConnection(conn);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // The connection reports the error before the exception moves
                                    // on to the typed handlers below.
                                    conn.TriggerConnectionError(exc);
                                    throw;
                                }
                                finally
                                {
                                    conn.EndConnectionRoundTrip();
                                }
                            }
                            catch (Privitix.Threading.LockTimeoutException ex)
                            {
                                _nlog.ErrorException(ex.GetType().ToString(), ex);
                            }
                            catch (Privitix.Directory.AuthenticationException ex)
                            {
                                _nlog.InfoException(ex.GetType().ToString(), ex);
                            }
                            catch (AuthorizationException ex)
                            {
                                _nlog.InfoException(ex.GetType().ToString(), ex);
                            }
                            catch (DeviceNotFoundException ex)
                            {
                                _nlog.InfoException(ex.GetType().ToString(), ex);
                            }
                            catch (Privitix.DAO.BlockException)
                            {}
                            catch (Exception exc)
                            {
                                _nlog.ErrorException("Error processing HTTP request", exc);
                                bError = true;
                            }

                            // The connection is disposed unless it is already disposed, or it asks
                            // to be pooled, has a Session and ended without a generic error. Such
                            // a connection stays alive for FindConnection to return on a later
                            // request.
                            if (false == conn.IsDisposed() && ((false == conn.PoolConnection) || (null == conn.Session) || (bError)))
                            {
                                // Close if error or not in use. Otherwise keep in pool. 
                                conn.Dispose();
                            }
                        }
                    } while (bTransactionDisabled && conn != null);
                }
                // The response is closed once after the loop, whether the connection was kept or
                // disposed.
                context.Response.Close();
            }
            catch (Exception ex)
            {
                // While the listener is not started, errors are ignored with no log and no reply.
                if (!IsStarted) return;

                _nlog.ErrorException(ex.GetType().ToString(), ex);
                try
                {
                    //only respond if the context is not null
                    if (context != null)
                    {
                        // A 500 is sent only when a context was obtained; if EndGetContext failed
                        // there is no response to write to.
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }

                }
                catch (Exception ex2)
                {
                    _nlog.ErrorException(ex.GetType().ToString(), ex2);
                }
            }
        }

        /// <summary>
        /// Get or create connection
        /// </summary>
        /// <param name="context">The http context.</param>
        /// <param name="oCustomState">A custom state object to be created. Is passed on as parameter to CreateHttpConnection(). Is not used for pooled connections</param>
        /// <returns>Null if connection should be created by updated code.</returns>
        protected virtual HttpNmeaConnection CreateHttpConnection(HttpListenerContext context, ref object oCustomState)
        {
            // The default leaves the caller on its usual path of finding a pooled connection or
            // creating a new one.
            oCustomState = null;
            return null;
        }

        public override NmeaConnection GetOutgoingConnection(Online.Directory.Device devTarget, User userSender)
        {
            // No outgoing connection is offered over this transport.
            return null;
        }

        /// <summary>
        /// [Get Only] The path of the request
        /// </summary>
        /// <remarks>The method returns a one element string array
        /// containing HttpPath. Override this method to support multiple 
        /// path requests.</remarks>
        virtual protected string[] HttpPathes
        {
            // Subclasses override this to serve several paths from one listener; each path gets
            // its own prefix in OnStart.
            get { return new string[] { HttpPath }; }
        }

        /// <summary>
        /// [Get only] Transport object
        /// </summary>
        public override string Transport
        {
            get { return "http"; }
        }

        /// <summary>
        /// [Get Only] set to true if ServerHostname is to be used as http request.
        /// </summary>
        virtual public bool UseServerHostname
        {
            get { return false; }
        }
    }
}
