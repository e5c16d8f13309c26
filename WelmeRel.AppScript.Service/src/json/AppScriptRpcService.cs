/*
 * Exposes click-script management and execution over JSON-RPC under the "AppScript" namespace.
 * Each method forwards its arguments to one AppScriptFacade, which the handler creates on first
 * use from its SessionID and then reuses. Most results are wrapped in a SerializationWrapper that
 * pairs the facade's result with a name such as "kinds" or "clickScripts". Several methods accept
 * a groupName that they never pass to the facade.
 */
using Privitix.Reflection;


using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;

using Jint.Native;
using Jint.Native.Object;

using Privitix.Serialization;

using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.AppScript.Service.json
{
	/// <summary>
	/// JSON-RPC service for click script.
	/// </summary>
	[Loadable(Description="Click JSON-RPC Service")]
	public class AppScriptRpcService : RpcHandler
	{
		/// <summary>
		/// Holds the facade for this handler instance. It stays null until the Facade getter first
		/// runs.
		/// </summary>
		AppScriptFacade _facade = null;

		/// <summary>
		/// Gets the AppScript Facade.
		/// </summary>
		/// <value>The AppScript Facade.</value>
		protected AppScriptFacade Facade
		{
			get
			{
				// The facade is built lazily from SessionID cast to int. The first access fixes
				// which session the cached facade uses.
				if (_facade == null)
					_facade = new AppScriptFacade((int)SessionID);

				return _facade;
			}
		}

		/// <summary>
		/// Overridden. Namespace ("AppScript")
		/// </summary>
		public override string Namespace
		{
			get
			{
				return "AppScript";
			}
		}

		#region FACADE METHODS

		#region CREATE-UPDATE

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetClickScriptKinds(int appId)
		{
			// The second argument names the wrapped result. Here the facade's kinds are paired
			// with "kinds".
			return new SerializationWrapper(Facade.GetClickScriptKinds(appId), "kinds");
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetScriptApps(int appId, string groupName)
		{
			// Only appId reaches the facade. groupName is accepted but unused.
			return new SerializationWrapper(Facade.GetScriptApps(appId), "scriptApps");
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetClickScripts(int appId, string groupName, int scriptAppId)
		{
			// The facade is called with appId and scriptAppId only; groupName is dropped.
			return new SerializationWrapper(Facade.GetClickScripts(appId, scriptAppId), "clickScripts");
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetUsableClickScriptsByKind(int appId, string groupName, string strKind)
		{
			return new SerializationWrapper(Facade.GetUsableClickScriptsByKind(appId, strKind), "clickScripts");
		}
		
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetClickScriptByID(int appId, string groupName, int subId, string strKind)
		{
			// subId and strKind are both passed along to identify the script.
			return new SerializationWrapper(Facade.GetClickScriptByID(appId, subId, strKind), "result");
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper SaveScriptApp(int appId, int scriptAppId, string strName, string strDescription, int[] arrRoles)
		{
			// arrRoles is passed through unchanged, and the saved script app comes back under
			// "scriptApp".
			return new SerializationWrapper(Facade.SaveScriptApp(appId, scriptAppId, strName, strDescription, arrRoles), "scriptApp");
		}

		[JsonRpcMethod(Idempotent=true)]
		public void RemoveScriptApp(int appId, int scriptAppId)
		{
			Facade.RemoveScriptApp(appId, scriptAppId);
		}
		
		#endregion CREATE-UPDATE
		
		[JsonRpcMethod(Idempotent=true)]
		public bool AddReference(int appId, int scriptAppId, int objId, string strType)
		{
			// Returns the facade's bool directly, without a SerializationWrapper.
			return Facade.AddReference(appId, scriptAppId, objId, strType);
		}

		[JsonRpcMethod(Idempotent=true)]
		public void RemoveReference(int appId, int scriptAppId, int objId, string strType)
		{
			Facade.RemoveReference(appId, scriptAppId, objId, strType);
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetReferences(int appId, int scriptAppId)
		{
			return new SerializationWrapper(Facade.GetReferences(appId, scriptAppId), "refs");
		}
		
		[JsonRpcMethod(Idempotent=true)]
		public int SaveClickScript(int appId, string groupName, int iSubId, string strPublisherKind, string strName, string strScript, string strEditorContext, bool bDisabled, int[] arrPublisherIDs, int scriptAppId, string strDate, string strTimeOfDay, int iIntervalMin, int iNotifierEventRuleID, bool bNotifierStart, bool bNotifierEnd, string strPipeLabel)
		{
			// Every argument except groupName is forwarded in the same order. The facade's int
			// result is returned as is.
			return Facade.SaveClickScript(appId, iSubId, strPublisherKind, strName, strScript, strEditorContext, bDisabled, arrPublisherIDs, scriptAppId, strDate, strTimeOfDay, iIntervalMin, iNotifierEventRuleID, bNotifierStart, bNotifierEnd, strPipeLabel);
		}

		[JsonRpcMethod(Idempotent=true)]
		public void RemoveClickScript(int appId, string groupName, int iSubId)
		{
			Facade.RemoveClickScript(appId, iSubId);
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper RunClickScriptFromEditor(int appId, string groupName, string strScript, string strPublisherKind, string strPublisherName, string strOperation, string[] arrArgs, int scriptAppId, string strState)
		{
			// The facade already returns a SerializationWrapper, so it is passed back without
			// being wrapped again.
			return Facade.RunClickScriptFromEditor(appId, strScript, strPublisherKind, strPublisherName, strOperation, arrArgs, scriptAppId, strState);
		}

		[JsonRpcMethod(Idempotent=true)]
		public void RunClickScript(int appId, int iScriptID, int iUserID)
		{
			// Nothing is returned, so the caller gets no result from the run.
			Facade.RunClickScript(appId, iScriptID, iUserID);
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetEditorInfo(int appId, string strSubType, int scriptAppId, string[] arrOperations)
		{
			// arrOperations goes to the facade with the subtype, and the result is named "data".
			return new SerializationWrapper(Facade.GetEditorInfo(appId, strSubType, scriptAppId, arrOperations), "data");
		}

		[JsonRpcMethod(Idempotent=true)]
		public string GetGuid(int appId)
		{
			// appId is not used; the facade's GetGuid takes no arguments.
			return Facade.GetGuid();
		}

		#endregion FACADE METHODS
	}
}
