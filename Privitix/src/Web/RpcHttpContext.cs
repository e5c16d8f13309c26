using System;
using System.Net;

namespace Privitix.Web
{
	/// <summary>
	/// Provides encapsulation of a RPC request
	/// </summary>
	public class RpcHttpContext : IDisposable
	{
		/// <summary>
		/// One instance per thread; Create replaces it and Dispose clears it, so code on other
		/// threads sees null.
		/// </summary>
		[ThreadStatic]
		private static RpcHttpContext _current;

		private HttpListenerContext _httpContext;

		/// <summary>
		/// Create a thread static RpcHttpContext instance, will be discarded when dispose is called
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static RpcHttpContext Create(HttpListenerContext context)
		{
			// Overwrites any context already set on this thread without disposing it.
			return _current = new RpcHttpContext(context);
		}

		/// <summary>
		/// Ctor, only called by Create
		/// </summary>
		/// <param name="context"></param>
		private RpcHttpContext(HttpListenerContext context)
		{
			_httpContext = context;
		}

		/// <summary>
		/// Static method that allows acccess to the per thread http context (if any created)
		/// </summary>
		public static RpcHttpContext Current
		{
			get { return _current; }
		}

		public HttpListenerRequest Request
		{
			get { return _httpContext.Request; }
		}

		public HttpListenerResponse Response
		{
			get { return _httpContext.Response; }
		}

		/// <summary>
		/// Returns the source i.p. address or null
		/// </summary>
		public string SourceAddress
		{
			get
			{
				if (_httpContext != null &&
					_httpContext.Request != null &&
					_httpContext.Request.RemoteEndPoint != null)
					return _httpContext.Request.RemoteEndPoint.Address.ToString();

				return null;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Clears the thread's current context even if it belongs to a different instance.
		/// </summary>
		public void Dispose()
		{
			_current = null;
		}

		#endregion
	}
}
