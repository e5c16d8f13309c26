using System;

namespace WelmeRel.Client
{
  /// <summary>
  /// Base class for exceptions associated with WelmeRel communication protocol
  /// </summary>
  public class GateException : Exception
  {
    /// <summary>
    /// Initializes an instance of <see cref="GateException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    public GateException(string strMessage)
        : base(strMessage)
    {
    }

    /// <summary>
    /// Initializes an instance of <see cref="GateException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    /// <param name="exInner">inner exception</param>
    public GateException(string strMessage, Exception exInner)
        : base(strMessage, exInner)
    {
    }
  }

  /// <summary>
  /// Exception class for parsing errors
  /// </summary>
  public class GateParseException : GateException
  {
    /// <summary>
    /// Initializes an instance of <see cref="GateParseException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    public GateParseException(string strMessage)
        : base(strMessage)
    {
    }

    /// <summary>
    /// Initializes an instance of <see cref="GateParseException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    /// <param name="exInner">inner exception</param>
    public GateParseException(string strMessage, Exception exInner)
        : base(strMessage, exInner)
    {
    }
  }

  /// <summary>
  /// Exception class for connection errors
  /// </summary>
  public class GateConnectException : GateException
  {
    /// <summary>
    /// Initializes an instance of <see cref="GateConnectException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    /// <param name="exInner">inner exception</param>
    public GateConnectException(string strMessage, Exception exInner)
        : base(strMessage, exInner)
    {
    }

    /// <summary>
    /// Initializes an instance of <see cref="GateConnectException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    public GateConnectException(string strMessage)
        : base(strMessage)
    {
    }
  }

  /// <summary>
  /// Exception class for authentication errors (login)
  /// </summary>
  public class GateAuthenticationException : GateException
  {
    /// <summary>
    /// Initializes an instance of <see cref="GateAuthenticationException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    public GateAuthenticationException(string strMessage)
        : base(strMessage)
    {
    }
  }

  /// <summary>
  /// Exception class for unintended disconnect errors
  /// </summary>
  public class GateDisconnectedException : GateException
  {
    /// <summary>
    /// Initializes an instance of <see cref="GateDisconnectedException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    public GateDisconnectedException(string strMessage)
        : base(strMessage)
    {
    }

    /// <summary>
    /// Initializes an instance of <see cref="GateDisconnectedException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    /// <param name="exInner">inner exception</param>
    public GateDisconnectedException(string strMessage, Exception exInner)
        : base(strMessage, exInner)
    {
    }
  }

  /// <summary>
  /// Exception class for missing responses from server
  /// </summary>
  public class GateNoResponseException : GateException
  {

    /// <summary>
    /// Initializes an instance of <see cref="GateNoResponseException"/>
    /// </summary>
    /// <param name="strMessage">message of this exception</param>
    public GateNoResponseException(string strMessage)
        : base(strMessage)
    {
    }
  }

  /// <summary>
  /// Exception class for custom errors (server errors)
  /// </summary>
  public class GateCommandException : GateException
  {
    /// <summary>
    /// Assigned only in the constructor and never changed afterwards, so the code stays fixed for
    /// the life of the exception; the null initializer is always overwritten.
    /// </summary>
    private string m_strCode = null;

    /// <summary>
    /// Initializes an instance of <see cref="GateCommandException"/>
    /// </summary>
    /// <param name="strCode">error code of server error</param>
    /// <param name="strMessage">message of this exception/error</param>
    public GateCommandException(string strCode, string strMessage)
        : base(strMessage)
    {
      // Stored as passed with no check, so a null or empty code is kept unchanged; only the
      // message goes to the base class and becomes the exception's Message.
      m_strCode = strCode;
    }

    /// <summary>
    /// Gets the error code of this server error
    /// </summary>
    public string Code
    {
      // Returns the code exactly as given to the constructor, null included, so callers that match
      // on it must allow for null.
      get { return m_strCode; }
    }
  }
}
