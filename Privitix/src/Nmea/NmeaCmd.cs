/*
 * Exceptions here carry error codes for FRCMD handling: each concrete subclass overrides ErrorCode
 * to return one FRERR constant. The FRRET constructor that takes a command and an exception reads
 * ErrorCode when the exception is a CmdException and wraps it, with the message, in an FRERR
 * sentence. Any other exception gets "CannotExecute" instead.
 */
using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// Exceptions thrown by FRCMD handler and controller system.
	/// </summary>
	public abstract class CmdException : Exception
	{
		public CmdException(string strMessage) : base(strMessage)
		{
		}

		public CmdException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}

		/// <summary>
		/// The Error code corresponding to the exception
		/// </summary>
		public abstract string ErrorCode
		{
			// Each subclass returns one fixed value, so choosing which subclass to throw is how a
			// handler picks the FRERR code.
			get;
		}
	}

	#region Subclasses

	public class NoRightsCmdException : CmdException
	{
		public NoRightsCmdException(string strMessage) : base(strMessage)
		{
		}

		/// <summary>
		/// The inner exception keeps the cause, but FRRET copies only Message into the FRERR
		/// sentence.
		/// </summary>
		public NoRightsCmdException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}

		public override string ErrorCode
		{
			get { return FRERR.NoRights; }
		}
	}

	public class LoginCmdException : CmdException
	{
		public LoginCmdException(string strMessage) : base(strMessage)
		{
		}

		public LoginCmdException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}

		public override string ErrorCode
		{
			get { return FRERR.LoginError; }
		}
	}

	public class NotSupportedCmdException : CmdException
	{
		public NotSupportedCmdException(string strMessage) : base(strMessage)
		{
		}

		public NotSupportedCmdException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}

		public override string ErrorCode
		{
			get { return FRERR.NotSupported; }
		}
	}

	public class PendingCmdException : CmdException
	{
		public PendingCmdException(string strMessage) : base(strMessage)
		{
		}

		public PendingCmdException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}

		public override string ErrorCode
		{
			get { return FRERR.Pending; }
		}
	}

	public class CannotExecuteCmdException : CmdException
	{
		public CannotExecuteCmdException(string strMessage) : base(strMessage)
		{
		}

		public CannotExecuteCmdException(string strMessage, Exception exInner) : base(strMessage, exInner)
		{
		}

		/// <summary>
		/// Throwing this one gives the same FRERR code path as any CmdException, unlike a plain
		/// exception.
		/// </summary>
		public override string ErrorCode
		{
			get { return FRERR.CannotExecute; }
		}
	}

	#endregion
}
