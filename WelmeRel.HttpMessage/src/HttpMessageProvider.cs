/*
 * Bridges messages between the route provider framework and a remote HTTP endpoint, in both
 * directions. On start it registers an outgoing and an incoming queue and then starts an HTTP
 * listener; stopping stops the listener before the base class stops. Outgoing messages go out as a
 * GET request whose query string carries the configured credentials, the message fields and the
 * route label. Incoming requests reach OnNewRequest, which re-arms the listener, checks the
 * credentials against the configured ones, builds a ProviderMessage and hands it to
 * OnMessageReceived, answering 403 or 500 on failure. HidePassword masks the pw parameter wherever
 * a query is logged.
 */
using System;
using System.Text;
using Privitix.Message;
using WelmeRel.Online.Net;
using NLog;
using System.Net;
using System.Web;
using Privitix.Nmea;

namespace WelmeRel.HttpMessage
{
    [Privitix.Reflection.Loadable(Description = "WelmeRel HTTP URL Message Provider.", Installable = false)]
    public class HttpMessageProvider : WelmeRel.Online.Net.Providers.SmsRouteProvider
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected override void DoStart()
        {
            base.DoStart();
            // Both queues are set up before StartHttpListener, so they already exist when the
            // first request is accepted.
            MessageQueue outQueue = new MessageQueue(this, true, false, this);
            RegisterOutgoingQueue(outQueue);
            MessageQueue inQueue = new MessageQueue(this, false, true, this);
            SetIncomingQueue(inQueue);
            try
            {
                StartHttpListener();
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so a failed listener start still
                // makes DoStart fail for its caller.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }
        }
        protected override void DoStop()
        {
            // The listener is stopped before base.DoStop runs, so no new request is accepted while
            // the rest of the provider shuts down.
            StopHttpListener();
            base.DoStop();
        }

        /// <summary>
        /// Throws ArgumentException when no Url is configured. Returns true only for a 200 status;
        /// HttpWebRequest.GetResponse throws WebException on error statuses, so false covers only
        /// other non-error codes such as 204.
        /// </summary>
        protected override bool SendOutgoing(ProviderMessage provMsg)
        {
            bool bRet = false;

            // Get the URL and verify it
            string url = this.Url;
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException("No URL specified for HTTP message provider");
            }
            if(url.IndexOf("://") == -1)
            {   // No protocol specified, add a default HTTP
                url = "http://" + url;
            }

            // Build up the query string
            StringBuilder querystring = new StringBuilder();
            // These parameter names match the ones OnNewRequest reads, so a message sent by one
            // provider of this type can be accepted by another. Id and routelabel are sent but not
            // read there.
            querystring.Append("username=");
            querystring.Append(HttpUtility.UrlEncode(this.Username));
            querystring.Append("&pw=");
            querystring.Append(HttpUtility.UrlEncode(this.Password));

            querystring.Append("&clientaddress=");
            querystring.Append(HttpUtility.UrlEncode(provMsg.ClientAddress));

            querystring.Append("&message=");
            querystring.Append(HttpUtility.UrlEncode(provMsg.Message));
            
            // DateTime.MinValue counts as no client time, and in that case both clientdate and
            // clienttime are left out.
            if (provMsg.TimestampClient != DateTime.MinValue)
            {
                querystring.Append("&clientdate=");
                querystring.Append(SentenceBuilder.BuildNmeaDate(provMsg.TimestampClient));

                querystring.Append("&clienttime=");
                querystring.Append(SentenceBuilder.BuildNmeaTime(provMsg.TimestampClient));
            }

            querystring.Append("&transport=");
            // Transport and ID are appended as they are, without URL encoding.
            querystring.Append(provMsg.Transport);

            querystring.Append("&id=");
            querystring.Append(provMsg.ID);

            querystring.Append("&routelabel=");
            querystring.Append(HttpUtility.UrlEncode(this.RouteLabel));

            // Do the HTTP request
            HttpWebRequest webreq = (HttpWebRequest)HttpWebRequest.Create(url + "?" + querystring.ToString());
            webreq.Method = "GET";

            HttpWebResponse response = (HttpWebResponse)webreq.GetResponse();

            bRet = HttpStatusCode.OK == response.StatusCode;

            // Only the status code is used, and the response is closed right away so its
            // connection is released.
            response.Close();

            return bRet;
        }

        protected override QueueSendMode QueueSendMode
        {
            get
            {
                return QueueSendMode.ForceAsync;                
            }
        }

        /// <summary>
        /// Callback for BeginGetContext. Any exception that escapes is logged only while IsStarted
        /// is true, so the failures that come from stopping the listener stay quiet.
        /// </summary>
        protected override void OnNewRequest(IAsyncResult result)
        {
            try
            {
                HttpListener listener = (HttpListener)result.AsyncState;
                HttpListenerContext httpListenerContext;
                try
                {
                    httpListenerContext = HttpListener.EndGetContext(result);
                }
                catch
                {
                    // A failed accept still queues the next one, so the provider keeps listening.
                    listener.BeginGetContext(new AsyncCallback(this.OnNewRequest), listener);
                    throw;
                }
                m_nlog.Info("New HTTP Message from {0} type {1}", httpListenerContext.Request.RemoteEndPoint, GetType());
                try
                {
                    // The next accept is queued before this request is processed, so further
                    // requests can be taken while this one is handled.
                    HttpListener.BeginGetContext(new AsyncCallback(this.OnNewRequest), HttpListener);

                    Encoding encoding = httpListenerContext.Request.ContentEncoding;
                    string username = httpListenerContext.Request.QueryString["username"];
                    string password = httpListenerContext.Request.QueryString["pw"];

                    // Missing or empty credentials are rejected even when the configured ones are
                    // empty. The username is compared case-insensitively and the password
                    // case-sensitively.
                    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)
                        || 0 != string.Compare(username, this.Username, true, System.Globalization.CultureInfo.InvariantCulture)
                        || 0 != string.Compare(password, this.Password, false, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        m_nlog.Error("Authentication error {0}", HidePassword(httpListenerContext.Request.Url.Query));
                        httpListenerContext.Response.StatusCode = 403;
                    }
                    else
                    {
                        // If clientdate and clienttime can't be parsed, the error is logged and
                        // the receive time in UTC is used instead.
                        DateTime timestamp = DateTime.UtcNow;
                        try
                        {
                            timestamp = Parser.ParseNmeaDateTime(httpListenerContext.Request.QueryString["clientdate"], httpListenerContext.Request.QueryString["clienttime"]);
                        }
                        catch (Exception ex)
                        {
                            m_nlog.Error(ex.GetType().ToString(), ex);
                        }

                        string transport = httpListenerContext.Request.QueryString["transport"];
                        if (string.IsNullOrEmpty(transport))
                        {
                            // Default to SMS
                            transport = "sms";
                        }

                        string query = httpListenerContext.Request.Url.Query;
                        string messageText = "";
                        // The message is taken from the raw query and decoded here. With
                        // message=a%3Db the split gives a%3Db, which decodes to a=b. Text after a
                        // second unencoded = is dropped, and a later parameter starting with
                        // message overwrites an earlier one.
                        foreach (string parameter in query.TrimStart('?').Split('&'))
                        {
                            if (parameter.StartsWith("message"))
                            {
                                string[] keyValue = parameter.Split('=');
                                if (keyValue.Length > 1)
                                {
                                    messageText = System.Web.HttpUtility.UrlDecode(keyValue[1]);
                                }
                            }
                        }
                        ProviderMessage providerMessage = new ProviderMessage(httpListenerContext.Request.QueryString["clientaddress"], messageText, timestamp, transport);
                        OnMessageReceived(providerMessage);                        
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(string.Format("Could not process: {0}", HidePassword(httpListenerContext.Request.Url.Query)), ex);
                    httpListenerContext.Response.StatusCode = 500;
                }
                finally
                {
                    // The response is always closed: with the default 200 on success, 403 after a
                    // failed login or 500 after an error.
                    httpListenerContext.Response.Close();
                }
            }
            catch (Exception exception)
            {
                if(IsStarted)
                    m_nlog.ErrorException(exception.GetType().ToString(), exception);
            }
        }

        /// <summary>
        /// Replaces the value of every pw parameter and keeps everything else. For ?user=a&amp;pw=s
        /// the result is ?user=a&amp;pw=***, and for ?pw=s the leading ? is kept, giving ?pw=***. A
        /// null or empty query is returned unchanged.
        /// </summary>
        private static string HidePassword(string query)
        {
            if (string.IsNullOrEmpty(query))
                return query;

            string[] parameters = query.Split('&');
            for (int i = 0; i < parameters.Length; i++)
            {
                string parameter = parameters[i].TrimStart('?');
                if (parameter.StartsWith("pw="))
                {
                    parameters[i] = parameters[i].Substring(0, parameters[i].Length - parameter.Length) + "pw=***";
                }
            }
            return string.Join("&", parameters);
        }

        #region IProvider Members

        public override string VirtualASCXFilePath
        {
            // Path of the user control that edits this provider's settings.
            get { return "~/HttpMessage/HttpMessageProviderControl.ascx"; }
        }

        /// <summary>
        /// True because OnNewRequest turns HTTP requests into received messages.
        /// </summary>
        public override bool SupportsIncoming
        {
            get { return true; }
        }
        #endregion


        protected override string ProviderDir
        {
            get { return "HttpMessage"; }
        }
    }

}
