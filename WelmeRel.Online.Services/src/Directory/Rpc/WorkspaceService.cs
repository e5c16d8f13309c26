/*
 * Saves, lists and deletes workspaces over JSON-RPC under the "Workspace" namespace. Each call
 * goes to a WorkspaceFacade created on first access from the session ID. SaveWorkspace returns the
 * facade's int and DeleteWorkspace its bool unchanged. Only GetWorkspaces is wrapped, with no key.
 */
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using Privitix.Directory;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	[Loadable(Description = "Workspace RPC Service")]
	public class WorkspaceService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "Workspace";
			}
		}

		private WorkspaceFacade _facade;

		[MigratedService(DeprecatedNamespace = "Directory")]
		[JsonRpcMethod(Idempotent = true)]
		public int SaveWorkspace(int appId, int iUserID, int iWorkspaceid, string strName, string strState, bool bShared)
		{
			return Facade.SaveWorkspace(appId, iUserID, iWorkspaceid, strName, strState, bShared);
		}

		[MigratedService(DeprecatedNamespace = "Directory")]
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetWorkspaces(int appId, int iUserID)
		{
			return new SerializationWrapper(Facade.GetWorkspaces(appId, iUserID));
		}

		[MigratedService(DeprecatedNamespace = "Directory")]
		[JsonRpcMethod(Idempotent = true)]
		public bool DeleteWorkspace(int appId, int iUserID, int iWorkspaceid)
		{
			return Facade.DeleteWorkspace(appId, iUserID, iWorkspaceid);
		}


		/// <summary>
		/// Public, unlike the facade properties of the other services. It creates _facade on first
		/// read and reuses it afterwards.
		/// </summary>
		public WorkspaceFacade Facade
		{
			get
			{
				if (_facade == null)
					_facade = new WorkspaceFacade((int)this.SessionID);

				return _facade;
			}
		}

	}
}
