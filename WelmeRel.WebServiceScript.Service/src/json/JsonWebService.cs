using Privitix.Json.Rpc;
using System.Web;
using Privitix.Web;
using NLog;
using Jayrock.JsonRpc;
using Privitix.Serialization;
using WelmeRel.WebServiceScript.Service;

namespace WelmeRel.WebServiceScript.Service.json
{
    public class JsonWebServiceScriptFacade : WebServiceScriptFacade
    {
        public JsonWebServiceScriptFacade()
            : base(0)
        {
        }

        /// <summary>
        /// The session comes from the cookie of the current HTTP request, so this facade only works
        /// inside a web request.
        /// </summary>
        protected override int GetSessionID
        {
            get
            {
                return SessionCookie.Get(HttpContext.Current).SessionID;
            }
        }
    }

    public class WebServiceScript : JsonServiceBase
    {
        static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        WebServiceScriptFacade m_facade;
        /// <summary>
        /// The facade is created on first use and then reused for the life of this service object.
        /// </summary>
        protected WebServiceScriptFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonWebServiceScriptFacade();
                }
                return m_facade;
            }
        }

        /// <summary>
        /// Get all service scripts for the given application
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="iScriptAppID">The script app the scripts belong to</param>
        /// <returns></returns>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetServiceScripts(int appId, int iScriptAppID)
        {
            // Results are wrapped under the key "scripts"; the single script uses "script" and
            // templates use "data".
            return new SerializationWrapper(Facade.GetServiceScripts(appId, iScriptAppID), "scripts");
        }

        /// <summary>
        /// Get the service script for the given id
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="iServiceScriptID">The service script id</param>
        /// <returns></returns>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetServiceScript(int appId, int iServiceScriptID)
        {
            return new SerializationWrapper(Facade.GetServiceScript(appId, iServiceScriptID), "script");
        }

        /// <summary>
        /// Delete a service script with the given id
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="iServiceScriptID">The service script id</param>
        [JsonRpcMethod]
        public void DeleteServiceScript(int appId, int iServiceScriptID)
        {
            Facade.DeleteServiceScript(appId, iServiceScriptID);
        }

        /// <summary>
        /// Save a service script with the given id.
        /// If the id=0, a new service script is created.
        /// Otherwise, the service script with the given id is changed.
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="bag">The service script data</param>
        [JsonRpcMethod]
        public void SaveServiceScript(int appId, WebServiceScriptFacade.WebServiceScriptSaveBag bag)
        {
            Facade.SaveServiceScript(appId, bag);
        }

        /// <summary>
        /// Run a script without saving it first.
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="strScript">The script</param>
        /// <returns>Script run result, containing log data, and if any exceptions were caught</returns>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper RunServiceScript(int appId, string strScript, bool bUseCurrentSession, string strRequestUrl, string strRequestBody, int iScriptAppID)
        {
            // The browser's request URL is passed to the facade as the query for the sample
            // request.
            return Facade.RunServiceScript(appId, strScript, bUseCurrentSession, strRequestUrl, strRequestBody, iScriptAppID).Serialize();
        }

        /// <summary>
        /// Get exposable templates for the script editor.
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <returns></returns>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetExposableTemplates(int appId)
        {
            return new SerializationWrapper(Facade.GetExposableTemplates(appId), "data");
        }
    }
}
