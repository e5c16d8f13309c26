using Jayrock.Json;

namespace Privitix.Json.Rpc
{
	/// <summary>
	/// JSON-RPC service whose methods write the HTTP response themselves (file downloads): the JSON
	/// reply is written only when the call failed.
	/// </summary>
	public abstract class StreamRpcHandler : JsonServiceBase
	{
		protected override void WriteResponse(JsonObject joResponse)
		{
			if (joResponse.Contains("error"))
			{
				base.WriteResponse(joResponse);
			}
			else
			{
				Context.Response.Flush();
			}
		}
	}
}
