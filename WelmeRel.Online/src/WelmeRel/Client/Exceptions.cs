using System;
using System.Runtime.Serialization;
namespace WelmeRel.Client
{
	/// <summary>
	/// Base type for all client errors; the serialization constructor lets it cross remoting or
	/// AppDomain boundaries.
	/// </summary>
	[Serializable()]
	public class GateException: Exception, ISerializable
	{
		public GateException(string strMessage)
			: base(strMessage)
		{
		}
		public GateException(string strMessage, Exception exInner)
			: base(strMessage, exInner)
		{
		}
		/// <summary>
		/// Needed by the runtime to rebuild the exception when it is deserialized.
		/// </summary>
		public GateException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		/// <summary>
		/// Only forwards to the base class, because this type adds no state of its own.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

	}
	/// <summary>
	/// Parse exception
	/// </summary>
	public class GateParseException: GateException
	{
		public GateParseException(string strMessage)
			: base(strMessage)
		{
		}
		public GateParseException(string strMessage, Exception exInner)
			: base(strMessage, exInner)
		{
		}

	}
	/// <summary>
	/// Exception for when it is not possible to connect to server
	/// </summary>
	[Serializable()]
	public class GateConnectException: GateException, ISerializable
	{
		public GateConnectException(string strMessage, Exception exInner)
			: base(strMessage, exInner)
		{
		}
		public GateConnectException(string strMessage)
			: base(strMessage)
		{
		}
		public GateConnectException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
	/// <summary>
	/// Exception for when login failed
	/// </summary>
	public class GateAuthenticationException: GateException
	{
		public GateAuthenticationException(string strMessage)
			: base(strMessage)
		{
		}
	}
	/// <summary>
	/// Exception for when the communication is closed down
	/// </summary>
	public class GateDisconnectedException: GateException
	{
		public GateDisconnectedException(string strMessage)
			: base(strMessage)
		{
		}
		public GateDisconnectedException(string strMessage, Exception exInner)
			: base(strMessage, exInner)
		{
		}
	}

	/// <summary>
	/// Exception for when login failed, but it was because of communication failures rather
	/// than specified username or password
	/// </summary>
	public class GateNoResponseException: GateException
	{
		public GateNoResponseException(string strMessage)
			: base(strMessage)
		{
		}
	}
	/// <summary>
	/// Exception thrown for command exceptions, for example when login fails
	/// </summary>
	public class GateCommandException: GateException
	{
		private string m_strCode = null;
		public GateCommandException(string strCode, string strMessage)
			: base(strMessage)
		{
			m_strCode = strCode;
		}
		/// <summary>
		/// The error code that was sent from the WelmeRel Server
		/// </summary>
		public string Code
		{
			get {return m_strCode;}
		}

	}

}
