// Stand-in for the Jayrock JSON-RPC library, written for this project from its callers; not the original library.
using System;
using Jayrock.Json;

namespace Jayrock.JsonRpc
{
	/// <summary>
	/// Builds the "error" value of a JSON-RPC response.
	/// </summary>
	public static class JsonRpcError
	{
		/// <summary>
		/// { "name": "JSONRPCError", "message": the exception's message, "errors": [ { "name": full
		/// type name, "message": message } for the exception and each inner exception ] }.
		/// No stack trace is sent.
		/// </summary>
		public static JsonObject FromException(Exception e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			JsonArray errors = new JsonArray();
			for (Exception current = e; current != null; current = current.InnerException)
			{
				JsonObject error = new JsonObject();
				error.Put("name", current.GetType().FullName);
				error.Put("message", current.Message);
				errors.Put(error);
			}

			JsonObject result = new JsonObject();
			result.Put("name", "JSONRPCError");
			result.Put("message", e.Message);
			result.Put("errors", errors);
			return result;
		}
	}
}
