/*
 * Exposes the area search over JSON-RPC: each of the five methods hands its arguments unchanged to
 * an AreaSearchFacade and returns its result. The read methods are marked Idempotent, while
 * StartSearch, which inserts a query and sends a server command, and CancelSearches are not.
 */
using System.Collections.Generic;

using System.Web;
using Jayrock.JsonRpc.Web;
using Jayrock.JsonRpc;
using WelmeRel.AreaSearch.Web.Service;


namespace WelmeRel.AreaSearch.Web.Service.json
{
    public class AreaSearch : JsonRpcHandler
    {
        #region Constructors
        #endregion

        #region Public properties
        #endregion

        #region Public methods

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<EventRule> GetEventRules(int appId)
        {
            return AreaSearchFacade.GetEventRules(appId);
        }


        /// <summary>
        /// Not idempotent: each call writes a new query row and sends a start command to the
        /// server.
        /// </summary>
        [JsonRpcMethod]
        public int StartSearch(int appId, AreaSearchQuery query)
        {
            return AreaSearchFacade.StartSearch(appId, query);
        }

        /// <summary>
        /// StartSearch is not marked idempotent: each call inserts a new query, so repeated
        /// calls are not free of side effects.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<AreaSearchQuery> GetOldQueries(int appId, int iViewId)
        {
            return AreaSearchFacade.GetOldQueries(appId, iViewId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SearchResults PollSearchResults(int appId, int iQueryId, int iLatestResultId)
        {
            return AreaSearchFacade.PollSearchResults(appId, iQueryId, iLatestResultId);
        }
        /// <summary>
        /// Not idempotent, because it changes the state of running searches.
        /// </summary>
        [JsonRpcMethod]
        public void CancelSearches(int appId)
        {
            AreaSearchFacade.CancelSearches(appId);
        }

        #endregion

        #region Protected properties
        #endregion

        #region Protected methods
        #endregion

        #region Private fields
        #endregion

        #region Private properties
        private AreaSearchFacade m_facade = null;

        /// <summary>
        /// The facade is created on first use and then reused for the life of this handler
        /// instance; being virtual, a subclass can return a different facade.
        /// </summary>
        protected virtual AreaSearchFacade AreaSearchFacade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade =new AreaSearchFacade();
                }
                return m_facade;
            }
        }
       
        #endregion

        #region Private methods
        #endregion
    }
}
