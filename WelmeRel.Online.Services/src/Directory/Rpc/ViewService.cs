/*
 * Lists, reads, saves and removes views under the "View" namespace by forwarding each call to one
 * ViewFacade, which the Facade getter builds from the session ID. The two lookups wrap their
 * results for serialisation under different keys. The save and remove calls return nothing.
 */
using Privitix.Json.Rpc;
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using Privitix;
using Privitix.Exceptions;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Import;
using WelmeRel.Online.Directory.ViewBags;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	/// <summary>
	/// Serves view calls under the "View" namespace; ViewDetailsBag type information is published
	/// to clients.
	/// </summary>
	[Loadable(Description = "View RPC Service")]
	[MigratedService]
	[TypeInformation(typeof(ViewDetailsBag))]
	public class ViewService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "View";
			}
		}

		/// <summary>
		/// Null until the Facade getter first runs; after that, every call on this handler instance
		/// reuses the same object.
		/// </summary>
		private ViewFacade _facade;

		public ViewFacade Facade
		{
			get
			{
				if (_facade == null)
					_facade = new ViewFacade((int)this.SessionID);

				return _facade;
			}
		}

		[MigratedService(DeprecatedNamespace = "Directory")]
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetViews(int appId)
		{
			// Wrapped under "views" rather than "result", so clients of GetViews read a different
			// key.
			return new SerializationWrapper(Facade.GetViews(appId), "views");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetViewById(int appId, int iViewID)
		{
			return new SerializationWrapper(Facade.GetViewByID(appId, iViewID), "result");
		}

		/// <summary>
		/// Void, so a client learns that the save worked only because no error came back.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public void SaveView(int appId, ViewDetailsBag viewBag)
		{
			Facade.SaveView(appId, viewBag);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void RemoveView(int appId, int iViewID)
		{
			Facade.RemoveView(appId, iViewID);
		}
	}
}
