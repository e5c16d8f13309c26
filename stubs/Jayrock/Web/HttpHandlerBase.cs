// Stand-in for the Jayrock JSON-RPC library, written for this project from its callers; not the original library.
using System;
using System.Web;

namespace Jayrock.Web
{
	/// <summary>
	/// An IHttpHandler that keeps the HttpContext of the request it serves in Context and hands the
	/// work to the parameterless ProcessRequest. A new instance serves each request.
	/// </summary>
	public abstract class HttpHandlerBase : IHttpHandler
	{
		private HttpContext m_context;

		public HttpContext Context
		{
			get { return m_context; }
		}

		/// <summary>
		/// The server utilities (MapPath ...) of the request being served.
		/// </summary>
		public HttpServerUtility Server
		{
			get { return m_context.Server; }
		}

		public void ProcessRequest(HttpContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			m_context = context;
			ProcessRequest();
		}

		public abstract void ProcessRequest();

		public virtual bool IsReusable
		{
			get { return false; }
		}
	}
}
