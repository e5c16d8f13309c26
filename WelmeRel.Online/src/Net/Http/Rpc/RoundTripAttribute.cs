using System;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Attributes used by the RPC system.
	/// Marks how an RPC method's round trip is labelled: without this attribute the round trip
	/// carries the method name; with it, only when Restricted is true.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public class RoundTripAttribute : System.Attribute
	{
		/// <summary>
		/// True to still label the round trip with the method name.
		/// </summary>
		public bool Restricted
		{
			get;
			set;
		}
	}
}
