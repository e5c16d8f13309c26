/*
 * Exposes directory queries over JSON-RPC under the "Directory" namespace. Each method passes its
 * arguments to one DirectoryFacade, which is created on first use from the handler's session ID.
 * Most results are wrapped in a SerializationWrapper under the key "result". GetLinkRecords uses
 * "data", and GetColumnsByApplication passes no key. RunFieldScript returns the facade's own
 * wrapper unchanged, and ImportTemplate returns nothing.
 */
using System;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Web.Services.Validation;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using WelmeRel.Online.Services.Directory;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	[Loadable(Description = "Directory RPC Service")]
	public class RpcDirectoryService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "Directory";
			}
		}

		private DirectoryFacade m_facade;

		/// <summary>
		/// Builds the facade from SessionID on first read and caches it in m_facade, so all calls
		/// on one handler instance share it.
		/// </summary>
		private DirectoryFacade Facade
		{
			get
			{
				if (m_facade == null)
					m_facade = new DirectoryFacade(SessionID);

				return m_facade;
			}
		}

		[JsonRpcMethod(Idempotent = true)]
		[MigratedService]
		public SerializationWrapper GetUsersById(int appId, int[] userIDs)
		{
			return new SerializationWrapper(Facade.GetUsersByID(appId, userIDs), "result");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetLatestUserDataByView(int appId, int iViewID)
		{
			return new SerializationWrapper(Facade.GetLatestUserDataByView(appId, iViewID), "result");
		}

		/// <summary>
		/// Wraps the result under "data" rather than "result", so clients must read a different key
		/// for this call.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetLinkRecords(int appId, int[] lstUserIDs)
		{
			return new SerializationWrapper(Facade.GetLinkRecords(appId, lstUserIDs), "data");
		}

		[JsonRpcMethod(Idempotent = true)]
		[MigratedService]
		public SerializationWrapper GetMappedFields(int appId)
		{
			return new SerializationWrapper(Facade.GetMappedFields(appId), "result");
		}

		[JsonRpcMethod(Idempotent = true)]
		[MigratedService]
		public SerializationWrapper GetViewChanges(int appId, int[] userIds, int viewId)
		{
			return new SerializationWrapper(Facade.GetViewChanges(appId, userIds, viewId), "result");
		}

		/// <summary>
		/// No key is given to the wrapper here, unlike the neighbouring methods.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetColumnsByApplication(int appId)
		{
			return new SerializationWrapper(Facade.GetColumnsByApplication(appId));
		}

		[JsonRpcMethod(Idempotent = true)]
		public void ImportTemplate(int appId, String strTemplate)
		{
			Facade.ImportTemplate(appId, strTemplate);
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetUserSearchBag(int appId)
		{
			return new SerializationWrapper(Facade.GetUserSearchBag(appId), "result");
		}
		
		
		/// <summary>
		/// The facade already returns a SerializationWrapper, so this method returns it without
		/// wrapping it again.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		[MigratedService]
		public SerializationWrapper RunFieldScript(int appId,string groupName, string strScript, int iOutFieldId, int[] arrParameterFieldIds, string[] arrParameterValues, string strTrackPoint, string strUsername)
		{
			return Facade.RunFieldScript(appId,strScript,iOutFieldId,arrParameterFieldIds,arrParameterValues,strTrackPoint,strUsername);
		}
	}//Class
}//Namespace
