namespace Privitix.Directory
{
	using System;

	using NLog;

	using Privitix.Serialization;
	using Privitix.DAO;

	
    /// <summary>
    /// With the message-only constructor, LanguageKey defaults to
    /// "EX_GROUPRIGHTSNOTSUPPORTEDBYGROUP".
    /// </summary>
    public class GroupRightsNotSupportedByGroup : DirectoryException
    {
        public GroupRightsNotSupportedByGroup(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// With the message-only constructor, LanguageKey defaults to
    /// "EX_ADMINRIGHTSNOTSUPPORTEDBYGROUP".
    /// </summary>
    public class AdminRightsNotSupportedByGroup : DirectoryException
    {
        public AdminRightsNotSupportedByGroup(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Raised when the authentication of a user fails, this is because of different reasons.
    /// The user can be in a group that does not allow login to the platform. The account
    /// can be disabled or the account is belonging to a <see cref="Referrer"/> but does not
    /// have an active session.
    /// </summary>
    [Serializable, Serialize]
    [SoapFaultCode(SoapFaultCode.AuthenticationError)]
	public class AuthenticationException : DirectoryException
	{
        /// <summary>
        /// Keys passed to the two-argument constructor in place of the type-derived default.
        /// Clients match on these strings, so changing a value breaks their lookup.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static readonly string EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED = "EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED";
            public static readonly string EX_AUTHENTICATIONEXCEPTION_NOTSUPPORTEDAPPTYPE = "EX_AUTHENTICATIONEXCEPTION_NOTSUPPORTEDAPPTYPE";
            public static readonly string EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD = "EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD";
            public static readonly string EX_AUTHENTICATIONEXCEPTION_NOTAUTHENTICATED = "EX_AUTHENTICATIONEXCEPTION_NOTAUTHENTICATED";
            public static readonly string EX_AUTHENTICATIONEXCEPTION_NOTINAPP = "EX_AUTHENTICATIONEXCEPTION_NOTINAPP";
            public static readonly string EX_AUTHENTICATIONEXCEPTION_EXPIRED = "EX_AUTHENTICATIONEXCEPTION_EXPIRED";
        }

        public AuthenticationException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        /// <summary>
        /// LanguageKey becomes "EX_AUTHENTICATIONEXCEPTION".
        /// </summary>
        public AuthenticationException(string strMessage) : base(strMessage) { }

        /// <summary>
        /// This overload leaves LanguageKey null.
        /// </summary>
        public AuthenticationException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
	}

    /// <summary>
    /// Used when a user is not valid for some reason, for example the Security Policy
    /// (<see cref="Privitix.Directory.Security.IPasswordPolicy"/>) is not met.
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.InvalidUser)]
    public class InvalidUserException : DirectoryException
    {
        public static class PredefinedLangKeys
        {
            public static string EX_INVALIDUSEREXCEPTION_ALREADYOWNER = "EX_INVALIDUSEREXCEPTION_ALREADYOWNER";
        }

        public InvalidUserException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey){}

        /// <summary>
        /// LanguageKey becomes "EX_INVALIDUSEREXCEPTION".
        /// </summary>
        public InvalidUserException(string strMessage) : base(strMessage) { }
    }

	/// <summary>
	/// Used when a username is not valid. Please see <see cref="Privitix.Directory.User"/>
	/// for what makes a valid username.
	/// </summary>
    [Serializable]
	[SoapFaultCode(SoapFaultCode.InvalidUsername)]
	public class InvalidUsernameException : DirectoryException
	{
		/// <summary>
		/// Only a message is accepted, so LanguageKey is always "EX_INVALIDUSERNAMEEXCEPTION".
		/// </summary>
		public InvalidUsernameException(string strMessage) : base(strMessage) {}
    }

	/// <summary>
	/// There is no SoapFaultCodeAttribute here, so the default fault code described on
	/// DirectoryException applies. The key is "EX_ROLEALREADYEXISTSEXCEPTION".
	/// </summary>
	public class RoleAlreadyExistsException : DirectoryException
	{
		public RoleAlreadyExistsException(string strMessage) : base( strMessage ) {}
	}

    /// <summary>
    /// Session does not exist. Either the Session was never valid or the session
    /// was removed since it has expired.
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.SessionDoesNotExist)]
    public class SessionDoesNotExistException : DirectoryException
    {
        public SessionDoesNotExistException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey){}

        /// <summary>
        /// LanguageKey becomes "EX_SESSIONDOESNOTEXISTEXCEPTION".
        /// </summary>
        public SessionDoesNotExistException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Raised when a session has expired that were not removed from the database yet.
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.SessionHasExpired)]
    public class SessionExpiredException : DirectoryException
    {
        /// <summary>
        /// Only a message is accepted, so LanguageKey is always "EX_SESSIONEXPIREDEXCEPTION".
        /// </summary>
        public SessionExpiredException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Raised when an application have been incorrectly setup. This exception is normally
    /// raised inside applications constructor.
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.ApplicationInvalidSetup)]
    public class ApplicationInvalidSetupException : ApplicationException
    {
        public ApplicationInvalidSetupException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Used when a new application session is starting
    /// and some other part in the system have prevented that.
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.ApplicationError)]
    public class ApplicationPrerequirementsFaildException : PrivitixApplicationException
    {
        /// <summary>
        /// LanguageKey becomes "EX_APPLICATIONPREREQUIREMENTSFAILDEXCEPTION".
        /// </summary>
        public ApplicationPrerequirementsFaildException(string strMessage) : base(strMessage){}

        public ApplicationPrerequirementsFaildException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }

	/// <summary>
	/// Used when something goes wrong with a certain application. This is a exception
    /// that is just about to be phased out. Please see within <see cref="ApplicationException"/>
    /// and <see cref="ApplicationPrerequirementsFaildException"/> to find exceptions
    /// that should be used instead.
	/// </summary>
    [Serializable]
	[SoapFaultCode(SoapFaultCode.ApplicationError)]
	public class PrivitixApplicationException : DirectoryException
	{
        public static class PredefinedLangKeys
        {
            public static string EX_PRIVITIXAPPLICATIONEXCEPTION_REMOVE_ADMIN = "EX_PRIVITIXAPPLICATIONEXCEPTION_REMOVE_ADMIN";
            public static string EX_PRIVITIXAPPLICATIONEXCEPTION_MAXUSERS = "EX_PRIVITIXAPPLICATIONEXCEPTION_MAXUSER";
            public static string EX_PRIVITIXAPPLICATIONEXCEPTION_EXPIRED = "EX_PRIVITIXAPPLICATIONEXCEPTION_EXPIRED";
        }

        public PrivitixApplicationException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey){}

        /// <summary>
        /// This overload leaves LanguageKey null.
        /// </summary>
        public PrivitixApplicationException(string strMessage, Exception exInner) : base(strMessage, exInner) { }

		public PrivitixApplicationException(string strMessage) : base(strMessage) {}
	}

	/// <summary>
	/// Used when something is wrong with any of the code responsible for
	/// parsing the encrypted referrer url.
	/// </summary>
	public class ReferrerException : DirectoryException
	{
        public static class PredefinedLangKeys
        {
            public static string EX_REFERREREXCEPTION_ISFILE = "EX_REFERREREXCEPTION_ISFILE";
        }
        
        public ReferrerException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        
        /// <summary>
        /// LanguageKey becomes "EX_REFERREREXCEPTION". This type carries no SoapFaultCodeAttribute
        /// of its own.
        /// </summary>
        public ReferrerException(string strMessage) : base(strMessage) {}
	}

    public class LocaleResourceNotFoundException : DirectoryException
    {
        /// <summary>
        /// These keys do not follow the type name, so they must be passed explicitly to be used.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static string EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND = "EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND";
            public static string EX_MEASUREMENTTABLENOTFOUND = "EX_MEASUREMENTTABLENOTFOUND";
        }
        public LocaleResourceNotFoundException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        public LocaleResourceNotFoundException(string strMessage) : base(strMessage) {} 
    }

    public class CommandNotFoundException : DirectoryException
    {
        public static class PredefinedLangKeys
        {
            public static readonly string EX_COMMANDNOTFOUNDFORDEVICEDEFINITIONEXCEPTION = "EX_COMMANDNOTFOUNDFORDEVICEDEFINITIONEXCEPTION";
        }

        public CommandNotFoundException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        /// <summary>
        /// LanguageKey becomes "EX_COMMANDNOTFOUNDEXCEPTION", not the predefined key above.
        /// </summary>
        public CommandNotFoundException(string strMessage) : base( strMessage ) { }

        /// <summary>
        /// This overload leaves LanguageKey null.
        /// </summary>
        public CommandNotFoundException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }
}
