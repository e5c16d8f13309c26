/*
 * RPC handler base for streamed responses: error responses are written as usual, successful ones
 * only flush what is already in the stream, and chunked transfer encoding is used.
 */
using System;
using System.IO;

using Jayrock.Json;

namespace WelmeRel.Online.Net.Http.Rpc
{
	public abstract class StreamRpcHandler : RpcHandler
	{
		protected override void writeResponse(JsonObject response, TextWriter output, string jsonpCallback)
		{
			if (response == null)
				throw new ArgumentNullException("response");
			
			if (output == null)
				throw new ArgumentNullException("output");
			
			if (response.Contains("error"))
			{
				base.writeResponse(response, output, jsonpCallback);
			}
			else
			{
				OutputStream.Flush();
			}
		}
		
		protected override bool UseChunkedTransferEncoding
		{
			get{ return true; }
		}
	}
}
