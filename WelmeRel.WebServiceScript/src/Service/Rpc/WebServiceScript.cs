/*
 * Exposes web service script management as JSON-RPC methods under the "WebServiceScript"
 * namespace. Each method forwards its arguments to a WebServiceScriptFacade bound to the caller's
 * session. Results are wrapped for serialization under fixed keys: "scripts", "script" or "data".
 */
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Rpc;

using Jayrock.JsonRpc;

using WelmeRel.WebServiceScript.Service;

namespace WelmeRel.WebServiceScript.Service.Rpc
{
	[MigratedServiceAttribute]
	[Loadable(Description = "WebServiceScript RPC Service")]
	public class WebServiceScript : RpcHandler
	{
		private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Created on first use from the current SessionID, cast to int, and then reused for the
		/// rest of this handler's life.
		/// </summary>
		WebServiceScriptFacade _facade;
		public WebServiceScriptFacade Facade
		{
			get { return _facade ?? (_facade = new WebServiceScriptFacade((int)SessionID)); }
		}
		
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetServiceScripts(int appId, int iScriptAppID)
		{
			return new SerializationWrapper(Facade.GetServiceScripts(appId, iScriptAppID), "scripts");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetServiceScript(int appId, int iServiceScriptID)
		{
			return new SerializationWrapper(Facade.GetServiceScript(appId, iServiceScriptID), "script");
		}

		[JsonRpcMethod(Idempotent = true)]
		public void DeleteServiceScript(int appId, int iServiceScriptID)
		{
			Facade.DeleteServiceScript(appId, iServiceScriptID);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SaveServiceScript(int appId, WebServiceScriptFacade.WebServiceScriptSaveBag bag)
		{
			Facade.SaveServiceScript(appId, bag);
		}

		/// <summary>
		/// The facade's run result serializes itself, so no wrapper key is added here.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper RunServiceScript(int appId, string strScript, bool bUseCurrentSession, string strRequestUrl, string strRequestBody, int iScriptAppID)
		{
			return Facade.RunServiceScript(appId, strScript, bUseCurrentSession, strRequestUrl, strRequestBody, iScriptAppID).Serialize();
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetExposableTemplates(int appId)
		{
			return new SerializationWrapper(Facade.GetExposableTemplates(appId), "data");
		}

		public override string Namespace
		{
			get { return "WebServiceScript"; }
		}
	}
}
