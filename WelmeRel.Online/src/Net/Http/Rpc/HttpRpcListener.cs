using Privitix.Json.Rpc;
using System;
using System.Net;
using System.IO;

using Privitix;
using Privitix.Reflection;
using Privitix.Web;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// This class handles all requests that is starts with http://localhost:9004/rpc/
	/// This listener will then check so that the correct RpcHandler exists and calls RpcHandler.ProcessRequest()
	/// The HttpRpcListener takes no responsibility for Setuping the HttpListenerContext class.
	/// </summary>
	[Loadable(Installable=true, Description="Http Rpc Listener")]
	public class HttpRpcListener : GenericHttpListenerBase
	{
		static readonly private string POST = "POST";
		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private readonly IRpcHandlerFactory m_rpcHandlerFactory;

		[Obsolete("Use the other constructor instead.")]
		public HttpRpcListener() {}

		public HttpRpcListener(IRpcHandlerFactory rpcHandlerFactory)
		{
			m_rpcHandlerFactory = rpcHandlerFactory;
		}

		protected override void ProcessRequest(HttpListenerContext context)
		{
			GenericHttpHandler httpHandler = null;
			try
			{
				// Get the rpc namespace
				string strRpcNamespace;
				// A POST takes the namespace from the last URL segment. Any other method takes it
				// from the second-to-last segment, which keeps a trailing slash, so the slash is
				// trimmed. For example, ".../rpc/Foo/x" gives "Foo".
				if (context.Request.HttpMethod == POST)
					strRpcNamespace = context.Request.Url.Segments[context.Request.Url.Segments.Length-1];
				else
					strRpcNamespace = context.Request.Url.Segments[context.Request.Url.Segments.Length - 2].Trim(new char[] { '/' });

				// Get the right rpc handler
				httpHandler = m_rpcHandlerFactory.Create(strRpcNamespace);
				using (RpcHttpContext.Create(context))
					httpHandler.ProcessRequest(context, this);
			}
			catch (System.ObjectDisposedException)
			{
			}
			catch
			{
				// The status code has to be set before the finally block closes the response.
				// After that it can no longer change.
				context.Response.StatusCode = 500; // Internal Server Error
				throw;
			}
			finally
			{
				// Close may throw if the response has already been closed, for example by the
				// handler. That must not hide the original exception.
				try
				{
					context.Response.Close();
				}
				catch { }

				// A handler is released only if the factory created one.
				if (httpHandler != null) m_rpcHandlerFactory.Release(httpHandler);
			}

		}
		
		protected override string HttpPath
		{
			get
			{
				return "rpc";
			}
		}
	}
}
