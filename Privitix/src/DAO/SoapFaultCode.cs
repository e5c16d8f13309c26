/*
 * Fault codes, from session and user errors through license, application and rights errors. No
 * member has an explicit value, so each value is the member's position counted from zero.
 */
namespace Privitix.DAO
{
	public enum SoapFaultCode
	{
        /// <summary>
        /// Value 0. Inserting or reordering members changes the numeric value of every member after
        /// the change.
        /// </summary>
        SessionHasExpired,
        SessionDoesNotExist,
        InvalidUser,
        SqlSecurityViolation,
        PermissionDenied,
        UserNotFound,
        UserAlreadyExists,
        UserIsNotAuthenticated,
        NoDataBaseResult,
        AuthenticationError,
        AuthorizationError,
        GroupRightsNotFound,
        AdminRightsNotFound,
        GroupNotFound,
        RegistrationError,
        ActivationError,
        InvalidUsername,
        GroupRightsException,
        LicenseException,
        ApplicationNotFound,
        AppTemplateNotFound,
        AppInstanceNotFound,
        ApplicationInvalidSetup,
        UserNotInGroupError,
        RightsNotFound,
        ApplicationError
	}
}
