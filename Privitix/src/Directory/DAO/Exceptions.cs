/*
 * Declares the exceptions the directory data layer throws. Most not-found cases derive from
 * NotFoundException and carry a SoapFaultCode attribute naming the fault they map to.
 * SqlSecurityViolationException and NoResultFromQueryException derive from ArgumentException
 * instead, so a handler for NotFoundException does not catch them. AppTemplateDAOSQL.LoadByID
 * throws AppTemplateNotFoundException when no row matches.
 */
using System;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary of ApplicationNotFoundException
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.ApplicationNotFound)]
    public class ApplicationNotFoundException : NotFoundException
    {
        /// <summary>
        /// Like the other not-found types, it only forwards the message to NotFoundException; the
        /// fault code comes from the attribute on the class.
        /// </summary>
        public ApplicationNotFoundException(string strMessage) : base(strMessage)
        {}
    }

    /// <summary>
    /// Summary of AppTemplateNotFoundException
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.AppTemplateNotFound)]
    public class AppTemplateNotFoundException : NotFoundException
    {
        public AppTemplateNotFoundException(string strMessage) : base(strMessage)
        { }
    }

    /// <summary>
    /// Summary of GroupNotFoundException
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.GroupNotFound)]
    public class GroupNotFoundException : NotFoundException
    {
        public GroupNotFoundException(string strMessage) : base(strMessage)
        {}
    }

    /// <summary>
    /// Summary of UserNotFoundException
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.UserNotFound)]
    public class UserNotFoundException : NotFoundException
    {
        public UserNotFoundException(string strMessage) : base(strMessage)
        { }
    }

    /// <summary>
    /// Summary of UserAlreadyExistsException
    /// </summary>
    [Serializable]
    [SoapFaultCode(SoapFaultCode.UserAlreadyExists)]
    public class UserAlreadyExistsException : DAOException
    {        
        /// <summary>
        /// The second argument is a language key passed to DAOException beside the message.
        /// PredefinedLangKeys holds key strings for this purpose.
        /// </summary>
        public UserAlreadyExistsException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey)
        { }

        public UserAlreadyExistsException(string strMessage) : base(strMessage)
        { }

        public static class PredefinedLangKeys
        {
            /// <summary>
            /// Each key's value is the same text as its field name.
            /// </summary>
            public static string EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYOWNER = "EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYOWNER";
	        public static string EX_USERALREADYEXIST = "EX_USERALREADYEXIST";
	        public static string EX_DRIVERIDALREADYEXIST = "EX_DRIVERIDALREADYEXIST";
        }
    }

    /// <summary>
    /// Summary of RoleNotFoundException
    /// </summary>
    [Obsolete("Roles are not used any longer")]
    public class RoleNotFoundException : NotFoundException
    {
        /// <summary>
        /// It is marked Obsolete, so code that uses it gets a compiler warning. Unlike its
        /// neighbours it has no Serializable or SoapFaultCode attribute.
        /// </summary>
        public RoleNotFoundException(string strMessage) : base(strMessage)
        { }
    }

    /// <summary>
    /// Summary of SqlSecurityViolationException
    /// </summary>
    [SoapFaultCode(SoapFaultCode.SqlSecurityViolation)]
    public class SqlSecurityViolationException : ArgumentException
    {
        /// <summary>
        /// It carries a SoapFaultCode attribute but no Serializable attribute, and it derives from
        /// ArgumentException rather than DAOException.
        /// </summary>
        public SqlSecurityViolationException(string message) : base(message)
        { }
    }

    /// <summary>
    /// Summary of NoResultFromQuery
    /// </summary>
    [SoapFaultCode(SoapFaultCode.NoDataBaseResult)]
    public class NoResultFromQueryException : ArgumentException
    {
        public NoResultFromQueryException(string message) : base(message)
        { }
    }


    /// <summary>
    /// Is thrown if factory can't create an instance
    /// </summary>
    internal class InvalidFactoryException : DAOException
    {
        /// <summary>
        /// The class is internal, so code outside this assembly can only catch it as DAOException
        /// or one of its bases. It has no SoapFaultCode attribute.
        /// </summary>
        public InvalidFactoryException(string message) : base(message)
        {}
    }

    /// <summary>
	/// Summary of GroupRightsNotFoundException
	/// </summary>
	[Serializable]
    [SoapFaultCode(SoapFaultCode.GroupRightsNotFound)]
    public class GroupRightsNotFoundException : NotFoundException
	{
        public GroupRightsNotFoundException(string strMessage) : base(strMessage)
		{}
	}

    /// <summary>
	/// Summary of AdminRightsNotFoundException
	/// </summary>
	[Serializable]
    [SoapFaultCode(SoapFaultCode.AdminRightsNotFound)]
    public class AdminRightsNotFoundException : NotFoundException
	{
        public AdminRightsNotFoundException(string strMessage) : base(strMessage)
		{}
	}

    /// <summary>
	/// Summary of RightsNotFoundException
	/// </summary>
	[Serializable]
    [SoapFaultCode(SoapFaultCode.RightsNotFound)]
    public class RightsNotFoundException : NotFoundException
	{
        public RightsNotFoundException(string strMessage) : base(strMessage)
		{}
	}
}
