// Stand-in for the Jayrock JSON-RPC library, written for this project from its callers; not the original library.
using System;

namespace Jayrock.JsonRpc
{
	/// <summary>
	/// Marks a public method of a service as callable over JSON-RPC, under Name when given or else
	/// under the method's own name. An Idempotent method may also be called with HTTP GET.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class JsonRpcMethodAttribute : Attribute
	{
		public JsonRpcMethodAttribute()
		{
		}

		public JsonRpcMethodAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public bool Idempotent { get; set; }
	}
}
