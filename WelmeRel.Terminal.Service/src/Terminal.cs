/*
 * Serves application profiling data over JSON-RPC under the namespace "Terminal" at
 * "Services/Terminal.ashx": hourly or daily groupings for an application id, plus a data reset.
 * Each call builds a new TerminalRpcFacade from the current request's session id and delegates to
 * it. Results are wrapped for serialization under the name "groupedChannels".
 */
using Privitix.Json.Rpc;
using System.Web;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Web;
using Jayrock.JsonRpc;

namespace WelmeRel.Terminal.Service
{
    [Loadable(Installable = false, Description = "Terminal Porfiler JSON WebService")]
    public class Terminal : PluginableJsonServiceBase
    {
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetProfilingItemsGroupedByHour(int appId)
        {
            return new SerializationWrapper(TerminalFacade.GetProfilingItemsGroupedByHour(appId), 
                "groupedChannels");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetProfilingItemsGroupedByDay(int appId, bool latest)
        {
            return new SerializationWrapper(TerminalFacade.GetProfilingItemsGroupedByDay(appId), 
                "groupedChannels");
        }

        /// <summary>
        /// Unlike the two read calls, this one changes stored data, so it is not marked idempotent.
        /// </summary>
        [JsonRpcMethod(Idempotent = false)]
        public void ResetData(int appId)
        {
            TerminalFacade.ResetData(appId);
        }

        public override string Namespace
        {
            get { return "Terminal"; }
        }

        /// <summary>
        /// A new facade is built on every access, so each call uses the session id read from the
        /// current request's session cookie.
        /// </summary>
        protected virtual TerminalRpcFacade TerminalFacade
        {
            get { return new TerminalRpcFacade(SessionCookie.Get(HttpContext.Current).SessionID); }
        }

        public override string Url
        {
            get { return "Services/Terminal.ashx"; }
        }
    }
}
