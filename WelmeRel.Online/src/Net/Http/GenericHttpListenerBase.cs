/*
 * Abstract base for loadable HTTP listeners that serve one path under /comWelmeRel/ on both an
 * HTTP and an HTTPS port. Start reads the ports from site settings, builds an http and an https
 * prefix for every configured hostname, probes each prefix in a throwaway HttpListener, and starts
 * one listener on the prefixes that worked. Requests are accepted one at a time through
 * BeginGetContext and handed to a process-wide dispatcher. That dispatcher is shared by all
 * instances, created on the first request and disposed when the last running instance stops.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Dispatcher;
using Privitix.Functional;
using Privitix.Reflection;
using Privitix.Threading;
using NLog;

namespace WelmeRel.Online.Net.Http
{
    public abstract class GenericHttpListenerBase : ILoadable
    {
        /// <summary>
        /// Lazily created dispatcher shared by every listener instance; its capacity comes from
        /// DAOFactory.MaxRpcConnections.
        /// </summary>
        public static class HttpRequestDispatcher
        {
            private static readonly object _singletonLock = new object();
            private static IDispatcher _instance;

            internal static IDispatcher GetInstance()
            {
                // The unlocked read is a fast path. createInstance checks again under the lock, so
                // concurrent first calls still build only one dispatcher.
                return _instance ?? createInstance();
            }

            private static IDispatcher createInstance()
            {
                var m = DAOFactory.MaxRpcConnections;
                using (TimedLock.Lock(_singletonLock))
                {
                    if (_instance == null)
                    {
                        _instance = new Dispatcher(TaskType.LongTask, m, "HttpRequestDispatcher");
                    }
                }

                return _instance;
            }

            /// <summary>
            /// Called from Stop when the running count reaches zero; the next GetInstance after
            /// that builds a new dispatcher.
            /// </summary>
            internal static void Dispose()
            {
                if (_instance != null)
                {
                    using (TimedLock.Lock(_singletonLock))
                    {
                        if (_instance != null)
                        {
                            _instance.Dispose();
                            _instance = null;
                        }
                    }
                }
            }

            public static DispatcherStats GetStats()
            {
                // Copying the field first keeps a concurrent Dispose from nulling it between the
                // check and the call. With no dispatcher, empty stats are returned.
                var dispatcher = _instance;
                return dispatcher != null ? dispatcher.GetStats() : new DispatcherStats();
            }
        }
        
        public delegate void HttpRequestErrorHandler(object sender, Exception ex);
        public event HttpRequestErrorHandler OnError;
        protected abstract void ProcessRequest(HttpListenerContext context);
        public static readonly string BASE_LISTENING_PREFIX = "/comWelmeRel/";

        private static readonly int Default_HTTP_Port = 80;
        private static readonly int Default_HTTPS_Port = 443;

        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
                
        private int m_iHttpPort = Default_HTTP_Port;
        private int m_iHttpsPort = Default_HTTPS_Port;

        private object m_oRunStateLock = new object();
        private static readonly object s_oRunningCountLock = new object();
        /// <summary>
        /// Counts running instances across all subclasses, guarded by s_oRunningCountLock, so the
        /// shared dispatcher lives as long as any listener runs.
        /// </summary>
        private static int s_iRunningCount = 0;
        private HttpListener m_httpListener;
        private bool m_bIsRunning = false;

        protected abstract string HttpPath { get; }

        /// <summary>
        /// Does nothing if already running. If no prefix can be opened, the method returns without
        /// an error and the instance stays stopped.
        /// </summary>
        public void Start()
        {
            using (TimedLock.Lock(m_oRunStateLock, "HttpPushListener.Start"))
            {
                if (!m_bIsRunning)
                {
                    // Ports are read from a freshly loaded SiteSettings rather than a cache, so
                    // Restart picks up port changes.
                    loadSettings();
                    var allPrefixes = new List<string>();

                    var consolidateValidPrefixes = new List<string>();
                    var invalidPrefixes = new List<string>();

                    foreach (var hostname in GetHostnames())
                    {
                        allPrefixes.Add("http://" + hostname + ":" + HttpPort + BASE_LISTENING_PREFIX + HttpPath + "/");
                        allPrefixes.Add("https://" + hostname + ":" + HttpsPort + BASE_LISTENING_PREFIX + HttpPath + "/");
                    }

                    foreach (var prefix in allPrefixes)
                    {
                        //Try and add each one so we can validate everything since
                        //we get an exception on first entry with errors
                        try
                        {
                            // Each prefix gets its own listener, started and stopped at once, so a
                            // prefix that HttpListener rejects drops only itself instead of
                            // failing the whole set.
                            m_httpListener = new HttpListener();
                            m_httpListener.Prefixes.Add(prefix);
                            m_httpListener.Start();
                            consolidateValidPrefixes.Add(prefix);
                            m_httpListener.Stop();
                        }
                        catch (HttpListenerException ex)
                        {
                            invalidPrefixes.Add(prefix);
                            m_nlog.Error("{0} fail to start listening to {1}", this, prefix);
                            m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        }
                    }

                    if (consolidateValidPrefixes.Count > 0)
                    {
                        // A fresh listener replaces the last probe listener and holds only the
                        // prefixes that passed.
                        m_httpListener = new HttpListener();
                        consolidateValidPrefixes.ForEach(prefix => m_httpListener.Prefixes.Add(prefix));

                        m_httpListener.Start();
                        // DoStart runs after the listener is live, but before the instance is
                        // marked running and the accept loop begins.
                        DoStart();
                        m_bIsRunning = true;
                        using (TimedLock.Lock(s_oRunningCountLock))
                        {
                            s_iRunningCount++;
                        }
                        // Starts the accept loop; processRequest re-arms it after every request.
                        m_httpListener.BeginGetContext(processRequest, m_httpListener);
                    }
                }
            }
        }

        protected virtual void DoStart()
        {}

        /// <summary>
        /// Stop clears m_bIsRunning before closing the listener, so a callback still in flight does
        /// not re-arm. DoStop runs last, after the shared dispatcher may already have been
        /// disposed.
        /// </summary>
        public void Stop()
        {
            using (TimedLock.Lock(m_oRunStateLock, "HttpPushListener.Stop"))
            {
                if (m_bIsRunning)
                {
                    m_bIsRunning = false;
                    m_httpListener.Stop();
                    m_httpListener.Close();
                    m_httpListener = null;

                    using (TimedLock.Lock(s_oRunningCountLock))
                    {
                        if (--s_iRunningCount == 0)
                        {
                            HttpRequestDispatcher.Dispose();
                        }
                    }
                    
                    DoStop();
                }
            }
        }

        protected virtual void DoStop()
        {}

        public void Restart()
        {
            // Restart is two separately locked calls, not one atomic step.
            Stop();
            Start();
        }


        /// <summary>
        /// Callback for every accepted request. EndGetContext, dispatching and the 503 replies sit
        /// inside try/finally, so the next BeginGetContext is issued even if this request fails.
        /// Anything thrown, including by the re-arm itself, is logged by the outer catch.
        /// </summary>
        void processRequest(IAsyncResult result)
        {
            try
            {
                if (m_bIsRunning)
                {
                    HttpListenerContext context = null;
                    try
                    {
                        var httpListener = (HttpListener)result.AsyncState;
                        context = httpListener.EndGetContext(result);
                        var dispatcher = HttpRequestDispatcher.GetInstance();
                
                        // While DAOFactory.BlockEnabled is true, every request is answered with
                        // 503 and never reaches ProcessRequest.
                        if (DAOFactory.BlockEnabled == false)
                        {
                            // ProcessRequest runs later on a dispatcher thread. When Enqueue
                            // returns false the request was not taken, and the client gets 503.
                            var started = dispatcher.Enqueue(new Privitix.Functional.Action(() => ProcessRequest(context)));
                            //return status 503 if dispatcher queue max limit exceeded
                            if (!started)
                            {
                                context.Response.StatusCode = 503;
                                context.Response.Close();
                            }
                            
                        }
                        else
                        {
                            //503 -- The 503 (Service Unavailable) status code indicates that the 
                            //server is currently unable to handle the request due to a temporary 
                            //overloading or maintenance of the server.
                            context.Response.StatusCode = 503;
                            context.Response.Close();        
                        }                        
                    }
                    finally
                    {
                        m_httpListener.BeginGetContext(processRequest, m_httpListener);
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        internal void TriggerProcessRequestError(object sender, Exception ex)
        {
            // The local copy keeps the invocation list fixed even if handlers are added or removed
            // in the meantime.
            var localCopy = OnError;
            if (localCopy != null)
            {
                foreach (HttpRequestErrorHandler handler in localCopy.GetInvocationList())
                {
                    // Each handler runs in its own try, so one throwing handler does not stop the
                    // rest. The failure is logged with the handler, its target and the sending
                    // handler, but the thrown exception itself is not logged.
                    try
                    {
                        handler(sender, ex);
                    }
                    catch
                    {
                        m_nlog.Error(string.Format("Delegate: {0}, target {1}, httpHandler {2}", handler, handler.Target,
                                                   sender));
                    }
                }
            }
        }

        protected virtual int RequestTimeout
        {
            get { return 120000; }
        }

        protected HttpListener Listener
        {
            get { return m_httpListener; }
        }

        public int HttpPort
        {
            get { return m_iHttpPort; }
        }

        public int HttpsPort
        {
            get { return m_iHttpsPort; }
        }

        /// <summary>
        /// If the ServerAddress app setting is present, the list holds the washed ServerHostname
        /// site setting when it is non-empty, plus ServerAddress itself unless it equals that
        /// hostname. Without ServerAddress, the list holds "+", HttpListener's wildcard for every
        /// host name. A non-empty HttpListenerHostname is then washed and added unless already
        /// present. The comparisons are exact and case-sensitive.
        /// </summary>
        protected List<string> GetHostnames()
        {            
            var hostnames = new List<string>();
            string pubhost = ConfigurationManager.AppSettings["ServerAddress"];

            var settings = new SiteSettings();
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
            if (pubhost != null)
            {
                //[Undocumented AppSetting ServerAddress]
                var tmpServerHostname = settings.GetValue("ServerHostname", typeof (string)) as string;
                if (!string.IsNullOrEmpty(tmpServerHostname))
                {
                    tmpServerHostname = WashHostname(tmpServerHostname);                    
                    hostnames.Add(tmpServerHostname);
                }
                if (pubhost != tmpServerHostname)
                {
                    hostnames.Add(pubhost);
                }
            }
            else 
            {
                hostnames.Add("+");
            }
            
            var hostname = settings.GetValue("HttpListenerHostname", typeof (string)) as string;
            if (!string.IsNullOrEmpty(hostname))
            {
                hostname = WashHostname(hostname);
                if (!hostnames.Contains(hostname))
                {
                    hostnames.Add(hostname);                    
                }
            }
            return hostnames;
        }

        void loadSettings()
        {
            var ss = new SiteSettings();
            ss.LoadByNamespace(Settings.WelmeRelServerNamespace);
            var iValue = ss.GetValue("HTTP_PUSH_PORT");
            m_iHttpPort = iValue != null ? (int)iValue : Default_HTTP_Port;
            iValue = ss.GetValue("HTTPS_PUSH_PORT");
            m_iHttpsPort = iValue != null ? (int)iValue : Default_HTTPS_Port;
        }

        static string WashHostname(string hostname)
        {
            return hostname.Replace("http://", string.Empty)
                .Replace("https://", string.Empty)
                .TrimEnd(new[] { '/' });
        }

        public void Load(LoadableType loadableType)
        {}

        public void Install(LoadableType loadableType)
        {
            InstallSettings();
        }

        public void Upgrade(LoadableType loadableType)
        {
            InstallSettings();
        }

        /// <summary>
        /// Adds each missing key with its default: ports 80 and 443, an empty HttpListenerHostname
        /// and URI_HOSTNAME, and http as URI_SCHEME. Existing values are left alone and Update runs
        /// only if something was added, so Install and Upgrade can both run repeatedly.
        /// </summary>
        protected void InstallSettings()
        {
            bool changedSettings = false;
            var settings = new SiteSettings();
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
            if (!settings.ContainsValueName("HTTP_PUSH_PORT"))
            {
                settings.SetValue("HTTP_PUSH_PORT", Default_HTTP_Port); // Default to known port number.
                changedSettings = true;
            }

            if (!settings.ContainsValueName("HTTPS_PUSH_PORT"))
            {
                settings.SetValue("HTTPS_PUSH_PORT", Default_HTTPS_Port); // Default to known port number.
                changedSettings = true;
            }

            if (!settings.ContainsValueName("HttpListenerHostname"))
            {
                settings.SetValue("HttpListenerHostname", string.Empty);
                changedSettings = true;
            }

            if (!settings.ContainsValueName("URI_SCHEME"))
            {
                settings.SetValue("URI_SCHEME", System.Uri.UriSchemeHttp);
                changedSettings = true;
            }

            if (!settings.ContainsValueName("URI_HOSTNAME"))
            {
                settings.SetValue("URI_HOSTNAME", string.Empty);
                changedSettings = true;
            }

            if (changedSettings)
            {
                settings.Update();
            }
        }


        public List<Type> Dependencies
        {
            get
            {
                  // Returns null rather than an empty list.
                  return null;
            }
        }
    }
}
