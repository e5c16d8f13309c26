namespace Privitix.Json.Rpc
{
	/// <summary>
	/// A service whose client proxy is listed by the dependency handler (deps.ashx):
	/// Namespace is the client namespace (WelmeRel.Server.&lt;Namespace&gt;), Url the handler path.
	/// </summary>
	public interface IPluginableService
	{
		string Namespace { get; }

		string Url { get; }
	}
}
