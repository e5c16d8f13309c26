/*
 * Exception that carries a message and, through its second constructor, an inner exception as the
 * cause.
 */
using System;

namespace WelmeRel.Online.Services.Directory
{
	public class UserImportException : Exception
	{
		public UserImportException(string message)
			: base(message) { }

		public UserImportException(string message, Exception ex)
			: base(message, ex) { }
	}
}
