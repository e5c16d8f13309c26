/*
 * An exception that carries only a message and adds no other data.
 */
using System;

namespace Privitix.Web.Services
{
	public class ObsoleteCallException : Exception
	{
		public ObsoleteCallException(string message)
			: base(message) { }
	}
}
