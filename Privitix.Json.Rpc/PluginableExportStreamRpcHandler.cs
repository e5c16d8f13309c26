namespace Privitix.Json.Rpc
{
	/// <summary>
	/// Plug-in stream service that exports files (an attachment written to the response).
	/// </summary>
	public abstract class PluginableExportStreamRpcHandler : PluginableStreamRpcHandler
	{
	}
}
