/*
 * Declares the attribute the C# compiler looks for when marking extension methods.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class ExtensionAttribute : Attribute
	{
		public ExtensionAttribute()
		{
		}
	}
}
