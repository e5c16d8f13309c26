/*
 * Thrown by DependencyResolver when it detects a circular dependency.
 */
using System;

namespace Privitix.Reflection
{
	public class DependencyException : Exception
	{
		public DependencyException( string message ) : base( message ) { }
	}
}
