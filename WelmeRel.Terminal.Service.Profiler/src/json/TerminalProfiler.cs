using Privitix.Json.Rpc;
using System;
using Privitix.Reflection;
using Privitix.Serialization;
using Jayrock.JsonRpc;

namespace WelmeRel.Terminal.Service.Profiler.json
{
    /// <summary>
    /// The service is loaded as a plugin but marked as not installable.
    /// </summary>
    [Loadable(Installable=false, Description="Terminal Porfiler JSON WebService")]
    public class TerminalProfiler : PluginableJsonServiceBase
    {
        /// <summary>
        /// Delivers a set of profiling items grouped by day
        /// </summary>
        /// <param name="appId">Application ID given by the directory service</param>
        /// <returns>The set of items</returns>
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetProfilingItemsGroupedByDay(Int32 appId)
        {
            return TerminalProfilerFacade.GetProfilingItemsGroupedByDay(appId);
        }

        /// <summary>
        /// Delivers a set of profiling items grouped by hour
        /// </summary>
        /// <param name="appId">Application ID given by the directory service</param>
        /// <returns>The set of items</returns>
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetProfilingItemsGroupedByHour(Int32 appId)
        {
            return TerminalProfilerFacade.GetProfilingItemsGroupedByHour(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetWebServerProfilingItemsGroupedByHour(Int32 appId)
        {
            return TerminalProfilerFacade.GetWebServerProfilingItemsGroupedByHour(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetWebServerProfilingItemsGroupedByDay(Int32 appId, Boolean latest)
        {
            return TerminalProfilerFacade.GetWebServerProfilingItemsGroupedByDay(appId);
        }
        
        /// <summary>
        /// Not marked idempotent, since it resets data; calling it twice leaves the data just as
        /// empty as calling it once.
        /// </summary>
        [JsonRpcMethod]
        public void ResetData(Int32 appId)
        {
            TerminalProfilerFacade.ResetData(appId);
        }

        #region Protected

        public override string Namespace
        {
            get
            {
                // This is the JSON-RPC namespace the client-side proxy is exposed under.
                return "TerminalProfiler";
            }
        }


        /// <summary>
        /// Created lazily on first use and then reused for the lifetime of this service instance.
        /// </summary>
        protected virtual TerminalProfilerFacade TerminalProfilerFacade
        {
            get
            {
                if (m_TerminalProfilerFacade == null)
                {
                    m_TerminalProfilerFacade = new JsonTerminalProfilerFacade();
                }
                return m_TerminalProfilerFacade;
            }
        }

        public override string Url
        {
            get
            {
                // Relative URL of the handler that serves these RPC calls; it must match the
                // registered .ashx endpoint.
                return "Services/TerminalProfiler.ashx";
            }
        }

        #endregion
        
        #region Variables

		private JsonTerminalProfilerFacade m_TerminalProfilerFacade = null;

        #endregion
    }
}
