/*
 * Exposes hourly and daily profiling groupings and a data reset for an application id as JSON RPC
 * methods in the "Terminal" namespace, each passed to a facade bound to the caller's session.
 */
using Privitix.Json.Rpc;
using Privitix.Web;
using System.Web;
using Privitix.Serialization;

namespace WelmeRel.Terminal.Service
{
	public class Terminal : PluginableJsonServiceBase
	{
		#region Public Override methods

		public override string Namespace
		{
			get
			{
				return "Terminal";
			}
		}

        public SerializationWrapper GetProfilingItemsGroupedByHour(int appId)
        {
            // The result is serialized under the name "groupedChannels", which the daily grouping
            // also uses.
            return new SerializationWrapper(TerminalFacade.GetProfilingItemsGroupedByHour(appId), "groupedChannels");
        }

        public SerializationWrapper GetProfilingItemsGroupedByDay(int appId, bool latest)
        {
            return new SerializationWrapper(TerminalFacade.GetProfilingItemsGroupedByDay(appId), "groupedChannels");
        }

        public void ResetData(int appId)
        {
            TerminalFacade.ResetData(appId);
        }
        #endregion

		#region Protected methods

        /// <summary>
        /// Creates a new facade on every access from the session id in the current HTTP request's
        /// cookie, so it needs a live request.
        /// </summary>
        protected virtual TerminalRpcFacade TerminalFacade
        {
            get
            {
                string sessionId = SessionCookie.Get(HttpContext.Current).SessionID;
                return new TerminalRpcFacade(sessionId);
            }
        }
        #endregion

        public override string Url
        {
            get { return "Services/Terminal.ashx"; }
        }
    }
}
