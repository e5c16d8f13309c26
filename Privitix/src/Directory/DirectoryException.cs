using System;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace Privitix.Directory
{
	/// <summary>
	/// Description of DirectoryException.
	/// </summary>
    /// <remarks>
    /// <p>
    /// Please see <see cref="Privitix.DAO.SoapFaultCodeAttribute"/> for how this exception
    /// is transfered over SOAP. A derived class can override the default
    /// SoapFaultCode by adding the SoapFaultCodeAttribute to the
    /// derived class.
    /// </p>
    /// </remarks>
	[Serialize]
	public class	DirectoryException : ApplicationException
	{
		string m_strLanguageKey;

        public DirectoryException(string strMessage, string stringLanguageKey)
            : base(strMessage)
        {
            this.m_strLanguageKey = stringLanguageKey;
        }

        public DirectoryException(string strMessage)
            : base(strMessage)
        {
            // The default key comes from the runtime type, so each subclass gets its own. For
            // AuthenticationException it is "EX_AUTHENTICATIONEXCEPTION".
            this.m_strLanguageKey = "EX_" + this.GetType().Name.ToUpper();
        }

        /// <summary>
        /// This constructor sets no key, so LanguageKey is null.
        /// </summary>
        public DirectoryException(string strMessage, Exception exInner)
            : base(strMessage, exInner)
        {
        }
        
		/// <summary>
		/// Used when an exception get serialized so that 
		/// client can know how to handle it. The class path is
		/// not gettting transfered when an exception is serialized, only
		/// this key and the localized message is.
		/// </summary>
        [Serialize]
		public string LanguageKey
		{
			get{return m_strLanguageKey;}
		}

        /// <summary>
        /// Overridden only to carry [Serialize], so the message travels with LanguageKey.
        /// </summary>
        [Serialize]
	    public override string Message
	    {
	        get {return base.Message;}
	    }
    }
}
