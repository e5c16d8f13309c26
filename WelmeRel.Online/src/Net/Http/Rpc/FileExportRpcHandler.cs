using System;
using System.Net;
using Jayrock.JsonRpc;
using System.Collections.Specialized;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Base class for RPC handlers that returns data as files.
	/// </summary>
	public abstract class FileExportRpcHandler : StreamRpcHandler
	{
		/// <summary>
		/// Setup Header for HttpRpcRequest, set the content type to be a binary file.
		/// </summary>
		/// <param name="response"></param>
		protected override void SetupResponse(HttpListenerResponse response)
		{
			response.Headers.Add("Content-Type", "application/octet-stream");	// Binary files
		}

			/// <summary>
			/// The header carries the name twice: a quoted plain form for older clients, and an RFC
			/// 5987 filename* form, percent-escaped UTF-8, for non-ASCII names. A name with a
			/// double quote in it would break the quoted form.
			/// </summary>
			protected void m_setContentDisposition(string strFileName)
			{
				((NameValueCollection)Context.Response.Headers)["Content-Disposition"] = string.Format("attachment; filename=\"{0}\"; filename*=utf-8''{1}", strFileName, Uri.EscapeDataString(strFileName));
			}
	}
}
