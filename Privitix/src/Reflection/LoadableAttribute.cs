/*
 * Marks a class as loadable, with an installable flag and description; not inherited.
 */
using System;

namespace Privitix.Reflection
{
	[AttributeUsageAttribute( AttributeTargets.Class, Inherited = false )]
	public class LoadableAttribute : Attribute
	{
		public bool Installable;
		public string Description;
	}
}
