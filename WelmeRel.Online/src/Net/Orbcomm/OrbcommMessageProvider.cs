/*
 * Polls ORBCOMM web services on one-shot timers, one for each service configured under the ORBCOMM
 * namespace. Each run logs in with an Authenticate GET and fetches pending messages with
 * RetrieveMessages. It passes each message that has a sender to OnMessageReceived, flags it with
 * SetMessageFlag, then logs out, reading every reply through OrbcommParser. The timer dictionary
 * is the state shared by DoStart, DoStop and the callbacks: a callback reschedules itself only
 * while its service is still in the dictionary, so clearing it in DoStop ends polling.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Threading;
using Privitix.Reflection;

using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory.WebService;

namespace WelmeRel.Online.Net.Orbcomm
{
    /// <summary>
    /// ORBCOMM provider. Receive device messages using the ORBCOMM protocol.
    /// </summary>
    [Loadable(Installable = true, Description = "ORBCOMM provider. Routes messages to and from ORBCOMM accounts.")]
    public class OrbcommMessageProvider : QueuedMessageProvider
    {       
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        private OutgoingWebServiceList m_listWebServices = new OutgoingWebServiceList();
        /// <summary>
        /// One timer per service; the dictionary is also the lock object for DoStop and for
        /// rescheduling.
        /// </summary>
        private Dictionary<OutgoingWebService, Timer> m_dicTimers = new Dictionary<OutgoingWebService,Timer>();

        protected override void DoStart()
        {
            base.DoStart();

            this.m_listWebServices.LoadByNamespace("ORBCOMM");
            //Start up polling threads for all orbcomm webservices.
            if (this.m_listWebServices.Count > 0)
            {
                // Queues and timers are set up only when at least one ORBCOMM service is
                // configured; with none, the provider starts without polling.
                MessageQueue mq = new MessageQueue(this, true, false, this);
                this.RegisterOutgoingQueue(mq);

                MessageQueue mqInc = new MessageQueue(this, false, true, this);
                this.SetIncomingQueue(mqInc);


                foreach (OutgoingWebService webService in this.m_listWebServices)
                {                    
                    // CallInterval is in seconds and is multiplied by 1000 to get milliseconds, so
                    // 2.5 becomes 2500; the cast drops any fraction of a millisecond.
                    int iPollInterval = (int)(webService.CallInterval * (float)1000);
                    // Timeout.Infinite as the period makes the timer fire once. Each run creates
                    // the next timer itself, so runs for one service do not overlap.
                    Timer timer = new Timer(new TimerCallback(this.m_executeWebService), webService, iPollInterval, Timeout.Infinite);
                    this.m_dicTimers[webService] = timer;
                }
            }
        }

        protected override void DoStop()
        {            
            
            // Taken under the same lock the callback uses to reschedule. A callback that finishes
            // after this finds its service gone and returns without creating a new timer.
            using (TimedLock.Lock(this.m_dicTimers))
            {
                foreach (Timer timer in this.m_dicTimers.Values)
                {
                    timer.Dispose();
                }
                this.m_dicTimers.Clear();
            }

            base.DoStop();
        }


        private void m_executeWebService(object oWebService)
        {
            try
            {
                OutgoingWebService webService = (OutgoingWebService)oWebService;
                //Logon to webservice and get all pending messages.
                OrbcommParser orbParser = null;

                //Authentication
                try
                {
                    int iTimeout = webService.Timeout;
                    // A configured timeout of 0 falls back to 180 seconds; each request below
                    // turns the value into milliseconds.
                    if (iTimeout == 0) iTimeout = 180;

                    // Credentials are escaped so characters such as & or = in them stay inside
                    // their query parameter.
                    string strGetAuthURL = webService.Url + "/Authenticate?LOGIN=" + Uri.EscapeDataString(webService.Username)
                                                          + "&PSSWD=" + Uri.EscapeDataString(webService.Password);

                    // The logged URL has the password masked, which keeps the password out of the
                    // log.
                    m_nlog.Info("GET: {0}", webService.Url + "/Authenticate?LOGIN=" + webService.Username + "&PSSWD=***");

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strGetAuthURL);
                    webRequest.Timeout = iTimeout * 1000; // timeout in milliseconds
                    webRequest.Method = "GET";
                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    Stream input = webResponse.GetResponseStream();
                    XmlReader authXmlReader = new XmlTextReader(input) { XmlResolver = null };
                    orbParser = new OrbcommParser(authXmlReader);

                    // The parser returns the first message element it meets. If that element is
                    // not AUTHENTICATE, the cast yields null and the login counts as failed.
                    OrbcommAuthenticate authReply = orbParser.NextMessage() as OrbcommAuthenticate;
                    
                    m_nlog.Info("Authenticate: {0}", authReply);

                    // Both cases throw AuthorizationException, which the outer catch logs with the
                    // URL; the run still goes on to rescheduling.
                    if (authReply == null || authReply.SESSION_ID == "-1")
                    {                        
                        throw new AuthorizationException("Failed to login to Orbcomm server");
                    }
                    else
                    {
                        string strSessionID = authReply.SESSION_ID;
                        
                        authXmlReader.Close();
                        webResponse.Close();

                        //Getting messages 
                        string strGetMessages = webService.Url + "/RetrieveMessages?SESSION_ID=" + strSessionID
                                                               + "&NETWORK_ID=0&MSG_FLAG=2&SET_FLAG=0&MSG_STATUS=6&MESSAGE_ID=0&MESSAGE=1&MTAG=1";

                        // The session ID from the login goes into this URL and into the later
                        // SetMessageFlag and Logout URLs; the fixed query values are sent
                        // unchanged.
                        m_nlog.Info("GET: {0}", strGetMessages);
                        
                        webRequest = (HttpWebRequest)HttpWebRequest.Create(strGetMessages);
                        webRequest.Timeout = iTimeout * 1000; // timeout in milliseconds
                        webRequest.Method = "GET";
                        webResponse = (HttpWebResponse)webRequest.GetResponse();
                        input = webResponse.GetResponseStream();
                        XmlReader retXmlReader = new XmlTextReader(input) { XmlResolver = null };

                        orbParser = new OrbcommParser(retXmlReader);

                        try
                        {
                            OrbcommMessage message;
                            // NextMessage returns null once the stream is used up. A parse error
                            // in any message throws out of this loop to the catch below, and the
                            // messages after it are skipped.
                            while ((message = (OrbcommMessage)orbParser.NextMessage()) != null)
                            {
                                OrbcommRetrieveMessage retrieveMessage = message as OrbcommRetrieveMessage;
                                if (retrieveMessage == null)
                                {
                                    m_nlog.Error("Unexpected message from ORBCOMM: {0}", message);
                                    //Can't do much here. Go on with the rest of the messages.
                                }
                                else
                                {
                                    // A reply with no MESSAGE element yields one object that
                                    // carries only RESULT and EXTEND_DESC and has no sender. Such
                                    // entries are logged and skipped.
                                    if (String.IsNullOrEmpty(retrieveMessage.MESSAGE_FROM))
                                    {
                                        //Empty message, ignore..
                                        m_nlog.Info("RetrieveMessages: {0}", retrieveMessage);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The message is marked as read only after
                                            // OnMessageReceived, so a message whose handling
                                            // throws is left unflagged. Either failure is logged
                                            // and the loop moves on to the next message.
                                            this.OnMessageReceived(retrieveMessage);

                                            // We must be able to mark it as READ
                                            this.m_MarkRead(webService.Url, iTimeout, strSessionID, retrieveMessage.MESSAGE_ID);
                                        }
                                        catch (Exception e)
                                        {
                                            m_nlog.ErrorException(string.Format("Error processing Orbcomm message {0}", retrieveMessage), e);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Parse errors end message processing but not the run: control falls
                            // through to Logout, so the session is still closed.
                            m_nlog.ErrorException("Error parsing Orbcomm messages", e);

                            //Can't do much here, go on with logout..
                        }

                        retXmlReader.Close();

                        webResponse.Close();


                        //Logout
                        strGetMessages = webService.Url + "/Logout?SESSION_ID=" + strSessionID;
                        m_nlog.Info("GET: {0}", strGetMessages);
                        webRequest = (HttpWebRequest)HttpWebRequest.Create(strGetMessages);
                        webRequest.Timeout = iTimeout * 1000; // timeout in milliseconds
                        webRequest.Method = "GET";
                        webResponse = (HttpWebResponse)webRequest.GetResponse();
                        input = webResponse.GetResponseStream();
                        retXmlReader = new XmlTextReader(input) { XmlResolver = null };
                        orbParser = new OrbcommParser(retXmlReader);
                        m_nlog.Info("Logout: {0}", orbParser.NextMessage());
                        retXmlReader.Close();
                        webResponse.Close();
                    }
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(string.Format("Orbcomm web service request error {0}", webService.Url), e);
                }

                //Schedule next 
                using (TimedLock.Lock(this.m_dicTimers))
                {
                    Timer timer;
                    // If DoStop has cleared the dictionary, the service is gone and polling for it
                    // stops here.
                    if (!this.m_dicTimers.TryGetValue(webService, out timer)) return;
                    // The one-shot timer that just fired is disposed and replaced by a new one,
                    // due after CallInterval seconds.
                    timer.Dispose();

                    int iPollInterval = (int)(webService.CallInterval * (float)1000);
                    timer = new Timer(new TimerCallback(this.m_executeWebService), webService, iPollInterval, Timeout.Infinite);
                    this.m_dicTimers[webService] = timer;                    
                }
            }
            catch (Exception e)
            {
                // Catches anything outside the request block, such as a failed cast of the state
                // object, so no exception escapes the timer callback.
                m_nlog.ErrorException("Orbcomm unexpected error", e);
            }
        }

        /// <summary>
        /// Sets a flag on one message, by ID, within the given session, using the same timeout as
        /// the other requests. Errors propagate to the caller, which logs them per message.
        /// </summary>
        private void m_MarkRead(string strHost, int iTimeout, string strSession, long lngMessageID)
        {
            string strSetFlagUrl = strHost + "/SetMessageFlag?SESSION_ID=" + strSession + "&SELECT=3&CRITERIA=" + lngMessageID + "&FLAG=1";
            m_nlog.Info("GET: {0}", strSetFlagUrl);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strSetFlagUrl);
            webRequest.Timeout = iTimeout * 1000; // timeout in milliseconds
            webRequest.Method = "GET";
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Stream input = webResponse.GetResponseStream();
            XmlReader xmlReader = new XmlTextReader(input) { XmlResolver = null };

            OrbcommParser orbParser = new OrbcommParser(xmlReader);
            m_nlog.Info("SetMessageFlag: {0}", orbParser.NextMessage());
            
            xmlReader.Close();
            webResponse.Close();
        }


        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // Installed providers are named ORBCOMM and start enabled before the base install
            // runs.
            base.Name = "ORBCOMM";
            base.Enabled = true;

            base.Install(typeInfo);
        }
    }
}
