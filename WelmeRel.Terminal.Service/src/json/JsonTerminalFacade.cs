/*
 * Publishes the terminal operations as the "Terminal" JSON-RPC service at Services/Terminal.ashx.
 * Each RPC method forwards unchanged to one lazily created JsonTerminalFacade, which performs
 * authorization and data access. That facade identifies the caller by the session ID in the
 * current HTTP request's session cookie. Read operations are marked Idempotent; SendMessage and
 * DisconnectTerminalSession are not.
 */
using Privitix.Json.Rpc;
using System;
using System.Web;
using Privitix;
using Privitix.Nmea.Command;
using Privitix.Serialization;
using Privitix.Directory.Security;
using Privitix.Web;
using WelmeRel.Terminal.Service;
using Privitix.Reflection;
using Jayrock.JsonRpc;

namespace WelmeRel.Terminal.Service.json
{
    public class JsonTerminalFacade : TerminalFacade
    {
        /// <summary>
        /// Requires a live HttpContext, because the session ID is read from the current request's
        /// session cookie.
        /// </summary>
        protected override int GetSessionID
        {
            get
            {
                return SessionCookie.Get(System.Web.HttpContext.Current).SessionID;
            }
        }
    }

    /// <copybrief>
    /// This JSON Web Service lets you administrate terminals, manage commands as well as other terminal data.</copybrief>
    /// <seealso cref="Services.Terminal" icon="icon-service"/>
    /// <seealso saved="false" ref="Devices"/>
    [Loadable(Installable=false, Description = "Terminal JSON WebService")]
    public class Terminal : Privitix.Json.Rpc.PluginableJsonServiceBase
    {

        /// <summary>
        /// Cached facade; the TerminalFacade property creates it on first use, and it is reused for
        /// later calls on this service instance.
        /// </summary>
        private JsonTerminalFacade m_TerminalFacade = null;
        
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetMessageList(int appId, long lngID, string strType, DateTime dtLastUpdate)
        {
            return TerminalFacade.GetMessageList(appId, lngID, strType, dtLastUpdate);
        }

        [JsonRpcMethod]
        public string SendMessage(int appId, long lngID, string strType, string strTransport, string strData)
        {
            // Not marked Idempotent, because it adds a message to the terminal server.
            return TerminalFacade.SendMessage(appId, lngID, strType, strTransport, strData);
        }

        [JsonRpcMethod]
        public string DisconnectTerminalSession(int appId, long lngID)
        {
            // Also not Idempotent, since it ends a terminal connection.
            return TerminalFacade.DisconnectTerminalSession(appId, lngID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCommandQueue(int appId, int iDeviceID)
        {
            return TerminalFacade.GetCommandQueue(appId, iDeviceID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSmsQueue(int appId, int iDeviceID)
        {
            return TerminalFacade.GetSmsQueue(appId, iDeviceID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSessionList(int appId,DateTime dtLastUsed, bool bIncludeAuthenticated)
        {
           return TerminalFacade.GetSessionList(appId, dtLastUsed, bIncludeAuthenticated);
        }
 
        /// <summary>
        /// Virtual, so a subclass can supply a different facade. The null check creates the
        /// instance only once per service object, and there is no locking around it.
        /// </summary>
        protected virtual TerminalFacade TerminalFacade
        {
            get
            {
                if (m_TerminalFacade == null)
                    m_TerminalFacade = new JsonTerminalFacade();
                return m_TerminalFacade;
            }
        }

        [JsonRpcMethod(Idempotent = true)]
        public void GetIISProfilingData()
        {
        }

        /// <summary>
        /// RPC namespace under which the service's methods are exposed.
        /// </summary>
        public override string Namespace
        {
            get { return "Terminal"; }
        }

        public override string Url
        {
            // Relative URL the service is served from.
            get { return "Services/Terminal.ashx"; }
        }
    }
}
