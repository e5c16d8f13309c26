/*
 * Exposes network operations (listeners, firewall ports, port tests, IP lookups and failed-login
 * device assignment) as JSON-RPC methods. Every method passes its arguments unchanged to a
 * NetFacade and returns whatever the facade returns, so the service holds no logic of its own. The
 * facade is created on first use and kept for the life of the service instance. Because that
 * facade is a JsonNetFacade, each call it makes is tied to the session of the current HTTP
 * request.
 */
namespace WelmeRel.Net.Service.json
{
using Privitix.Json.Rpc;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online;
    using WelmeRel.Online.Net;
    using Jayrock.JsonRpc;

    [Loadable(Description="Net JSON WebService", Installable=false)]
    public class Net : PluginableJsonServiceBase
    {
        /// <summary>
        /// Stays null until the NetFacade getter first runs, so read it through that property
        /// rather than directly.
        /// </summary>
        private JsonNetFacade m_NetFacade = null;

        /// <summary>
        /// Read-only methods are marked Idempotent, so Jayrock also accepts those calls over HTTP GET;
        /// the ones that change state are not marked.
        /// </summary>
        [JsonRpcMethod]
        public void AssignDeviceToNewDeviceUserInApplication(int appId, int iTargetApplicationId, int iDeviceDefinitionId, int iFailedLoginID, string strUsername, string strName)
        {
            this.NetFacade.AssignDeviceToNewDeviceUserInApplication(appId, iTargetApplicationId, iDeviceDefinitionId, iFailedLoginID, strUsername, strName);
        }

        /// <summary>
        /// Protocol type and action arrive as plain strings and go to the facade as received;
        /// nothing is checked here.
        /// </summary>
        [JsonRpcMethod]
        public SerializationWrapper ControlFirewallPort(int appId, int iPort, string strProtocolType, string strProtocolAction)
        {
            return this.NetFacade.ControlFirewallPort(appId, iPort, strProtocolType, strProtocolAction);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetApplicationsWithDeviceUserTemplate(int appId)
        {
            return this.NetFacade.GetApplicationsWithDeviceUserTemplate(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetFailedLogins(int appId)
        {
            return this.NetFacade.GetFailedLogins(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetIP(int appId, string strServiceUrl)
        {
            return this.NetFacade.GetIP(appId, strServiceUrl);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetListeners(int appId)
        {
            return this.NetFacade.GetListeners(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetLocalIPs(int appId)
        {
            return this.NetFacade.GetLocalIPs(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper ProtocolAllowedOnPort(int appId, int iPort, string strProtocolType)
        {
            return this.NetFacade.ProtocolAllowedOnPort(appId, iPort, strProtocolType);
        }

        /// <summary>
        /// StartListener, StopListener, UpdateListener and UpdateConnectionTest take the listener
        /// as an NmeaListenerView built from the JSON request parameters, and return nothing to the
        /// caller.
        /// </summary>
        [JsonRpcMethod]
        public void StartListener(int appId, NmeaListenerView listener)
        {
            this.NetFacade.StartListener(appId, listener);
        }

        [JsonRpcMethod]
        public void StopListener(int appId, NmeaListenerView listener)
        {
            this.NetFacade.StopListener(appId, listener);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper SupportsFirewallControl(int appId)
        {
            return this.NetFacade.SupportsFirewallControl(appId);
        }

        /// <summary>
        /// The test array and service URL go to the facade as received; an empty or null array is
        /// not rejected at this level.
        /// </summary>
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper TestPort(int appId, int iPort, string[] arrTests, string strServiceUrl)
        {
            return this.NetFacade.TestPort(appId, iPort, arrTests, strServiceUrl);
        }

        [JsonRpcMethod]
        public void UpdateConnectionTest(int appId, NmeaListenerView listener)
        {
            this.NetFacade.UpdateConnectionTest(appId, listener);
        }

        [JsonRpcMethod]
        public void UpdateListener(int appId, NmeaListenerView listener)
        {
            this.NetFacade.UpdateListener(appId, listener);
        }

        /// <summary>
        /// Virtual so a derived service can return a different facade; the default creates one
        /// JsonNetFacade on first access and returns that same object on every later call.
        /// </summary>
        protected virtual NetFacade NetFacade
        {
            get
            {
                if (this.m_NetFacade == null)
                {
                    this.m_NetFacade = new JsonNetFacade();
                }
                return this.m_NetFacade;
            }
        }

        /// <summary>
        /// Namespace and Url override members of PluginableJsonServiceBase: methods are published
        /// under "Net" and reached at Services/Net.ashx.
        /// </summary>
        public override string Namespace
        {
            get
            {
                return "Net";
            }
        }

        public override string Url
        {
            get
            {
                return "Services/Net.ashx";
            }
        }
    }
}
