/*
 * Lists and closes sessions over JSON-RPC under the "Session" namespace. Each call goes to a
 * SessionFacade, which is built on first use from the handler's SessionID cast to int. GetSessions
 * wraps its result under "result", and CloseSessions passes the ID array straight through.
 */
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using Privitix.Serialization;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	[Loadable(Description = "Sessions RPC Service")]
	[MigratedService]
	public class SessionService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "Session";
			}
		}

		private SessionFacade m_facade;

		/// <summary>
		/// Created on first read and then reused for every later call on this handler instance.
		/// </summary>
		protected SessionFacade Facade
		{
			get
			{
				if (m_facade == null)
					m_facade = new SessionFacade((int)this.SessionID);

				return m_facade;
			}
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetSessions(int appId)
		{
			return new SerializationWrapper(Facade.GetSessions(appId), "result");
		}

		[JsonRpcMethod(Idempotent=true)]
		public void CloseSessions(int appId, int[] IDsToClose)
		{
			Facade.CloseSessions(appId, IDsToClose);
		}

	}
}
