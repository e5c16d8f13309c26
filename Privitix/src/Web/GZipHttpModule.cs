/*
 * An ASP.NET module that runs after request state is released. It gzip-compresses the response
 * when the request's Accept-Encoding mentions gzip and the request's own Content-Type mentions
 * application/json.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.IO.Compression;

namespace Privitix.Web
{
	public class GZipHttpModule : IHttpModule
	{
		public void Dispose()
		{ }

		public void Init(HttpApplication context)
		{
			context.PostReleaseRequestState += new EventHandler(context_PostReleaseRequestState);
		}

		void context_PostReleaseRequestState(object sender, EventArgs e)
		{
			string strEncoding = HttpContext.Current.Request.Headers["Accept-Encoding"];
			string strContentType = HttpContext.Current.Request.Headers["Content-Type"];

			if (!string.IsNullOrEmpty(strEncoding) && strEncoding.ToLowerInvariant().Contains("gzip") && !string.IsNullOrEmpty(strContentType) && strContentType.ToLowerInvariant().Contains("application/json"))
			{
				System.IO.Stream stream = HttpContext.Current.Response.Filter;
				// Wrapping the existing Filter passes compressed output on to whatever filter was
				// already installed. The header tells the client to decompress.
				HttpContext.Current.Response.Filter = new GZipStream(stream, CompressionMode.Compress);
				HttpContext.Current.Response.AppendHeader("Content-Encoding", "gzip");
			}
		}
	}
}
