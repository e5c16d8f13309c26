using System;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Attributes used by the RPC system.
	/// This attribute will make the Web Services Proxy generation create deprecated Rpc proxies for deprecated namespaces that correspond the current class.
	/// The generated deprecated proxy can be accessed with the old WelmeRel.Server.'DeprecatedNamespace'.... syntax and will route all calls to the WelmeRel.Server.Rpc.'CurrentNamespace'.... syntax.
	/// This attribute is to be put on classes as well as on methods and is also to be used in cases when moving a service between sites. Please ensure that this is marked with the correct namespaces as expected by client sites so that they may access the migrating service with the same interface as before. 
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
	public class MigratedServiceAttribute : System.Attribute
	{
		/// <summary>
		/// The namespace that back-compatibility proxy should be written for.
		/// The generated deprecated proxy can be accessed with the old WelmeRel.Server.'DeprecatedNamespace'.... syntax and will route all calls to the WelmeRel.Server.Rpc.'CurrentNamespace'.... syntax.
		/// If used on a class (not on method) this attribute will result in backward compatible services generated for all methods in the class.
		/// </summary>
		public string DeprecatedNamespace
		{
			get;
			set;
		}
	}
}
