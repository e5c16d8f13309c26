/*
 * Marks a class as a base type with a description; subclasses don't inherit it.
 */
using System;

namespace Privitix.Reflection
{
	[AttributeUsageAttribute( AttributeTargets.Class, Inherited = false )]
	public class BaseTypeAttribute : Attribute
	{
		public string Description;
	}
}
