/*
 * Exception for load failures, optionally wrapping the exception that caused it.
 */
using System;

namespace Privitix.Reflection
{
	public class LoadException : Exception
	{
		public LoadException( string strMessage, Exception exInner ) : base( strMessage, exInner ) {}
		public LoadException( string strMessage) : base( strMessage ) { }
	}
}
