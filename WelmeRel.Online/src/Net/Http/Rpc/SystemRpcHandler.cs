/*
 * RPC handler base whose pre-request hook does nothing.
 */
using System.Net;

namespace WelmeRel.Online.Net.Http.Rpc
{
	public abstract class SystemRpcHandler : RpcHandler
	{
		protected override void BeforeProcessRequest(HttpListenerContext context) 
		{ 
		}
	}
}
