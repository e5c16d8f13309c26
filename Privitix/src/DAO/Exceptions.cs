/*
 * Defines the exceptions raised by the data access layer. Every type here derives from
 * DAOException, which carries a language key for looking up display text and can ask DAOFactory
 * for the provider's native error. The subclasses only add constructors that pass a message and an
 * optional inner exception through. Their default language key is therefore built from their own
 * runtime type name.
 */
namespace Privitix.DAO
{
	#region NameSpaces

	using System;
	using System.Text;

    #endregion

    /// <summary>
	/// Base exception for all exceptions related to the Data Access Object 
	/// framework.
	/// </summary>
    public class DAOException : System.Exception
    {
        /// <summary>
        /// Set by every constructor, either explicitly or from the type name.
        /// </summary>
        private String m_strLanguageKey;

        #region Constructors

        public DAOException(String message, String strLanguageKey)
            : base(message)
        {
            m_strLanguageKey = strLanguageKey;
        }

        public DAOException(String message)
            : base(message)
        {
            // GetType returns the runtime type, so a NotFoundException gets the key
            // EX_NOTFOUNDEXCEPTION.
            m_strLanguageKey = "EX_" + GetType().Name.ToUpper();

        }

        public DAOException(String message, Exception ex)
            : base(message, ex)
        {
            m_strLanguageKey = "EX_" + GetType().Name.ToUpper();

        }

        #endregion

        public String LanguageKey
        {
            get
            {
                return m_strLanguageKey;
            }
        }

		/// <summary>
		/// Return the native database error returned by the DAO.
		/// </summary>
        public SqlError NativeError
        {
            // Looked up on each read through DAOFactory rather than stored in the exception.
            get { return DAOFactory.GetNativeError(this); }
        }

	    public override string ToString()
	    {
            StringBuilder sb = new StringBuilder();
            // Walks from this exception through each InnerException, outermost first, writing
            // message, type and stack trace for each.
            for (Exception ex = this; ex != null; ex = ex.InnerException)
            {
                sb.Append(ex.Message);
                sb.Append(" (");
                sb.Append(ex.GetType());
                sb.Append(")\r\n");
                // StackTrace is null for an exception that was created but never thrown, so that
                // part is skipped.
                if (ex.StackTrace != null)
                {
                    sb.Append(ex.StackTrace);
                    sb.Append("\r\n");
                }
                
            }

            return sb.ToString();
	    }
    }

    #region Fill

    public class FillException : DAOException
	{
        public FillException(String strMessage, Exception exInner)
            : base(strMessage, exInner)
		{}
	}

    #endregion

    #region Update

    public class UpdateDBException : DAOException
	{
        public UpdateDBException(String strMessage, Exception ex)
            : base(strMessage, ex)
		{}

        public UpdateDBException(String strMessage)
            : base(strMessage)
        { }

    }

    #endregion

    #region ExecuteDBException

    /// <summary>
    /// ExecuteDBException
    /// </summary>

    public class ExecuteDBException : DAOException
    {
        public ExecuteDBException(String strMessage, Exception ex)
            : base(strMessage, ex)
        { }
    }

    #endregion

    #region ReaderDBException

    /// <summary>
    /// ReaderDBException
    /// </summary>

    public class ReaderDBException : DAOException
    {
        public ReaderDBException(String strMessage, Exception ex)
            : base(strMessage, ex)
        { }
        public ReaderDBException(String strMessage)
            : base(strMessage)
        { }
    }

	#endregion

    #region Commit

    /// <summary>
	/// CommitException
	/// </summary>

    public class CommitException : DAOException
    {
        public CommitException(String strMessage, Exception ex)
            : base(strMessage, ex)
		{}
        public CommitException(String strMessage)
            : base(strMessage)
        { }

    }

	#endregion

    #region Rollback

    /// <summary>
	/// RollbackException
	/// </summary>
    public class RollbackException : DAOException
    {
        public RollbackException(String strMessage, Exception ex)
            : base(strMessage, ex)
        { }
        public RollbackException(String strMessage)
            : base(strMessage)
        { }

    }

	#endregion


    /// <summary>
    /// Kept only so existing references still compile.
    /// </summary>
    [Obsolete("No longer in use")]
    public class PendingRollbackException : DAOException
    {
        public PendingRollbackException(String strMessage, Exception ex)
            : base(strMessage, ex)
        { }
        public PendingRollbackException(String strMessage)
            : base(strMessage)
        { }

    }

    #region NotFoundException
	/// <summary>
	/// NotFoundException
	/// </summary>
        
	public class NotFoundException : DAOException 
    {
        public NotFoundException(String strMessage)
         : base(strMessage)
		{}
        public NotFoundException(String strMessage, Exception exInner)
            : base(strMessage, exInner)
		{}
	}

	#endregion

    public class DatabaseException : DAOException
    {
        public DatabaseException(String message)
            : base(message)
        { }

        public DatabaseException(String message, Exception ex)
            : base(message, ex)
        { }
    }

    /// <summary>
    /// BlockException
    /// </summary>

    public class BlockException : DAOException
    {
        public BlockException(String strMessage)
            : base(strMessage)
        { }
        public BlockException(String strMessage, Exception exInner)
            : base(strMessage, exInner)
        { }
    }

    public class ConnectionException : DAOException
    {
        public ConnectionException(String strMessage)
            : base(strMessage)
        { }
        public ConnectionException(String strMessage, Exception exInner)
            : base(strMessage, exInner)
        { }
    }

    public class BOTypeRegistrationException : DAOException
    {
        public BOTypeRegistrationException(String strMessage)
            : base(strMessage)
        {}
    }

    /// <summary>
    /// Thrown by DAOCrypto.DecryptID for bad hex, decryption errors or a checksum mismatch.
    /// </summary>
    public class IdDecryptException : DAOException
    {
        public IdDecryptException(String strMessage)
            : base(strMessage)
        { }
    }

    public class IsNewException : DAOException
    {
        public IsNewException(String strMessage)
            : base(strMessage)
        { }
    }
}
