using System;
using NLog;

namespace WelmeRel.Online 
{
    /// <summary>
    /// Base class for all NMEA Service Exceptions
    /// </summary>
    public class CallaVexException : Exception 
    {
        /// <summary>
        /// One logger shared by all exception types, used only by LogInnerExceptions.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private string m_strLangKey; // this does not in any way get localized or used for localization, it's just used as a specific exception type identifier
        public string LanguageKey { get { return this.m_strLangKey; } }

        /// <summary>
        /// Logs the exception and then each InnerException in turn, outermost first, one entry per
        /// level. A null argument logs nothing.
        /// </summary>
        public static void LogInnerExceptions(Exception ex)
        {
            while( ex != null )
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public CallaVexException(string strMessage) : base(strMessage) 
        {
            // Derived from the runtime type, so a ClientChangedIDException gets
            // "EX_CLIENTCHANGEDIDEXCEPTION". Only this constructor sets a key; the (message,
            // inner) constructor leaves LanguageKey null.
            this.m_strLangKey = "EX_" + this.GetType().Name.ToUpper();
        }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public CallaVexException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public CallaVexException(string strMessage, string strLanguageKey ) : base(strMessage)
        { 
            // The caller's key is used as given, with no "EX_" prefix added and no check for null.
            this.m_strLangKey = strLanguageKey;
        }
    }

    /// <summary>
    /// This exception is thrown when there is a problem executing a command with a GateClient
    /// </summary>
    public class GateCmdException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public GateCmdException(string strMessage, string strLanguageKey) : base(strMessage,strLanguageKey) { }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public GateCmdException(string strMessage) : base(strMessage) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public GateCmdException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }

    /// <summary>
    /// This exception is thrown when the client ID on the GateSocket object changes.
    /// </summary>
    public class ClientChangedIDException : CallaVexException { public ClientChangedIDException(string strMessage) : base(strMessage) { } }
    
    /// <summary>
    /// This exception is thrown when OnReceiveComplete() cannot identify a message packet.
    /// </summary>
    public class CouldNotProcessGateMessage : CallaVexException 
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public CouldNotProcessGateMessage(string strMessage) : base(strMessage) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public CouldNotProcessGateMessage(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }

    /// <summary>
    /// This exception is thrown when the WelmeRelClient connection is not authenticated yet the client is trying to execute commands
    /// </summary>
    public class ConnectionNotAuthenticatedException : CallaVexException 
    {
        /// <summary>
        /// Creates and initializes the object.
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public ConnectionNotAuthenticatedException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        /// <summary>
        /// Creates and initializes the object.
        /// </summary>
        /// <param name="strMessage"></param>
        public ConnectionNotAuthenticatedException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when the WelmeRel Server is already bound, in case another WelmeRel Server with the same bind address has already started.
    /// </summary>
    public class CouldNotStartException : CallaVexException 
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public CouldNotStartException(string strMessage) : base(strMessage) { }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public CouldNotStartException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }

    /// <summary>
    /// Thrown when a client is authenticated but does not have the required authorization to invoke a specific method or command.
    /// </summary>
    public class AuthorizationException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public AuthorizationException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public AuthorizationException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when an attempt to queue a command is made, as an alternative to handling this with a return value.
    /// </summary>
    public class MessageQueuedException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public MessageQueuedException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when NmeaRouter attributes are not set correctly
    /// </summary>
    public class NmeaRouterException : CallaVexException
    {
        /// <summary>
        /// Passes a caller-chosen key; the single-argument form derives "EX_NMEAROUTEREXCEPTION"
        /// from the type name.
        /// </summary>
        public NmeaRouterException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        public NmeaRouterException(string strMessage) : base(strMessage) { }
    }


    /// <summary>
    /// This exception is thrown when a buddy group is set up with invalid settings
    /// </summary>
    public class BuddyGroupInvalidSetupException : CallaVexException
    {
        /// <summary>
        /// Without a key, LanguageKey becomes "EX_BUDDYGROUPINVALIDSETUPEXCEPTION".
        /// </summary>
        public BuddyGroupInvalidSetupException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        public BuddyGroupInvalidSetupException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// Thrown when a vehicle group is setup internally with wrong settings. The used may have set a wrong attribute in the UI or an attribute could be set directly in the database
    /// </summary>
    public class VehicleGroupInvalidSetupException : CallaVexException
    {
        /// <summary>
        /// Without a key, LanguageKey becomes "EX_VEHICLEGROUPINVALIDSETUPEXCEPTION".
        /// </summary>
        public VehicleGroupInvalidSetupException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        public VehicleGroupInvalidSetupException(string strMessage) : base(strMessage) { }
    }
    
    /// <summary>
    /// This Exception is thrown when trying to execute / listen to a BO event which is not enabled or supported as it is not set in <see cref="Privitix.Msg.MsgConfig"/>
    /// </summary>
    public class MethodNotSupportedException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public MethodNotSupportedException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public MethodNotSupportedException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when any group operation is ruled invalid
    /// </summary>
    public class InvalidGroupOperationException : CallaVexException
    {
        /// <summary>
        /// Keys to pass to the two-argument constructor, so callers can tell which group rule was
        /// broken.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static readonly string EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYOWNER = "EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYOWNER";
            public static readonly string EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMODERATOR = "EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMODERATOR";
            public static readonly string EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMEMBER = "EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMEMBER";
            public static readonly string EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYPENDING = "EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYPENDING";
            public static readonly string EX_INVALIDGROUPOPERATIONEXCEPTION_REMOVELASTOWNER = "EX_INVALIDGROUPOPERATIONEXCEPTION_REMOVELASTOWNER";            
        }

        /// <summary>
        /// The single-argument form sets LanguageKey to "EX_INVALIDGROUPOPERATIONEXCEPTION",
        /// without any suffix.
        /// </summary>
        public InvalidGroupOperationException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        public InvalidGroupOperationException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when tries to access a group field for which the client has no access rights
    /// </summary>
    public class GroupAccessViolationException : CallaVexException
    {
        /// <summary>
        /// This field is not readonly, so any code can reassign the key at run time.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static string EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS = "EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS";
        }

        public GroupAccessViolationException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        public GroupAccessViolationException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when trying to get bo means but user is not part of the wanted group
    /// </summary>
    [Privitix.DAO.SoapFaultCode(Privitix.DAO.SoapFaultCode.UserNotInGroupError)]
    public class UserNotInGroupException : CallaVexException
    {
        public static class PredefinedLangKeys
        {
            /// <summary>
            /// The key's spelling, "EXCPTION", differs from the class name, so it never equals the
            /// key derived from the type.
            /// </summary>
            public static string EX_USERNOTINGROUPEXCPTION_NOTINGROUP = "EX_USERNOTINGROUPEXCPTION_NOTINGROUP";
        }

        public UserNotInGroupException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        public UserNotInGroupException(string message) : base(message) { }
    }

    /// <summary>
    /// This exception is thrown when trying to invite another owner but there is already another owner of the group
    /// </summary>
    public class InviteOwnerException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public InviteOwnerException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public InviteOwnerException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when trying to invite a new moderator but the client that hosting the group deselected this option or when the client it's part of the group but it's not an owner or a sender
    /// </summary>
    public class InviteMemberException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public InviteMemberException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public InviteMemberException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when the user is trying to invite a user but it was already invited
    /// </summary>
    public class InvitePendingException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public InvitePendingException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public InvitePendingException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when the client closes the circuit
    /// </summary>
    public class ClientClosedConnectionException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public ClientClosedConnectionException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public ClientClosedConnectionException(string strMessage) : base(strMessage) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="innerException"></param>
        public ClientClosedConnectionException(string strMessage,Exception innerException) : base(strMessage,innerException) { }
    }

    /// <summary>
    /// This exception is thrown when the client tries creating a device and the phone number is already present in the device
    /// </summary>
    public class DevicePhoneNumberAlreadyExistsException : Privitix.DAO.DAOException
    {
        /// <summary>
        /// This type derives from DAOException, not CallaVexException, so it gets no automatic
        /// key from this file.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static string EX_DEVICEPHONENUMBERALREADYEXISTEXCEPTION_PHONENUMBERPRESENTINDB = "EX_DEVICEPHONENUMBERALREADYEXISTEXCEPTION_PHONENUMBERPRESENTINDB";
        }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public DevicePhoneNumberAlreadyExistsException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public DevicePhoneNumberAlreadyExistsException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when the client tries creating a device and the email is already present in the device
    /// </summary>
    public class DeviceEmailAlreadyExistsException : Privitix.DAO.DAOException
    {
        /// <summary>
        /// Also derives from DAOException; catch blocks for CallaVexException do not catch it.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static string EX_DEVICEEMAILALREADYEXISTEXCEPTION_EMAILPRESENTINDB = "EX_DEVICEEMAILALREADYEXISTEXCEPTION_EMAILPRESENTINDB";
        }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public DeviceEmailAlreadyExistsException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public DeviceEmailAlreadyExistsException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when the client tries creating a device and IMEI is already present in the device
    /// </summary>
    public class DeviceAlreadyExistsException : Privitix.DAO.DAOException
    {
        /// <summary>
        /// Also derives from DAOException; pass this key explicitly when the cause is a duplicate
        /// IMEI.
        /// </summary>
        public static class PredefinedLangKeys
        {
            public static string EX_DEVICEALREADYEXISTEXCEPTION_IMEIPRESENTINDB = "EX_DEVICEALREADYEXISTEXCEPTION_IMEIPRESENTINDB";
        }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLanguageKey"></param>
        public DeviceAlreadyExistsException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public DeviceAlreadyExistsException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when no protocol found
    /// </summary>
    public class ProtocolNotFoundException : Privitix.DAO.NotFoundException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public ProtocolNotFoundException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when no protocol version found
    /// </summary>
    public class ProtocolVersionNotFoundException : Privitix.DAO.NotFoundException
    {

        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public ProtocolVersionNotFoundException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when a device was not found
    /// </summary>
    public class DeviceNotFoundException : Privitix.DAO.NotFoundException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public DeviceNotFoundException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when a geofence was not found.
    /// </summary>
    public class GeofenceNotFoundException : Privitix.DAO.NotFoundException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public GeofenceNotFoundException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when a event Argument was not found.
    /// </summary>
    public class EventArgumentNotFoundException : Privitix.DAO.NotFoundException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public EventArgumentNotFoundException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// This exception is thrown when a Geofence is not Correctly defined
    /// </summary>
    public class GeofenceException : CallaVexException
    {
        /// <summary>
        /// Keys for the geofence errors; pass them through the (message, key) constructor.
        /// </summary>
        public static class PredefinedLangKeys
        {
            /// <summary>
            /// If the geofence is referencing an expression but the expression is not setup with short expression
            /// and it has no UI GEOFENCE_EXPRESSION
            /// </summary>
            public static readonly string EX_REFERENCING_GEOFENCE_EXPRESSION = "EX_REFERENCING_GEOFENCE_EXPRESSION";

            /// <summary>
            /// Used when a polygon geofence crosses itself.
            /// </summary>
            public static readonly string EX_GEOFENCEEXCEPTION_POLYGON_SELFINTERSECTING = "EX_GEOFENCEEXCEPTION_POLYGON_SELFINTERSECTING";
        }

        /// <summary>
        /// Instanticates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public GeofenceException(string strMessage) : base(strMessage) { }

        /// <summary>
        /// Instanticates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strLangKey"></param>
        public GeofenceException(string strMessage, string strLangKey) : base(strMessage, strLangKey) { }

        /// <summary>
        /// Instanticates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="innerException"></param>
        public GeofenceException(string strMessage, Exception innerException) : base(strMessage, innerException) { }

    }
   
    /// <summary>
    /// The single-argument form gives LanguageKey "EX_CONNECTIONTESTWEBREQUESTEXCEPTION".
    /// </summary>
    public class ConnectionTestWebRequestException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public ConnectionTestWebRequestException(string strMessage) : base(strMessage) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public ConnectionTestWebRequestException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }

    /// <summary>
    /// This exception is thrown when an error occurs when parsing a script
    /// </summary>
    public class ScriptingException : CallaVexException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public ScriptingException(string strMessage) : base(strMessage) { }
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public ScriptingException(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }

    /// <summary>
    /// This exception is thrown when a error or warning from compile, and if the script is set with a fatalError which will not let the parsing continue but just stop the parsing
    /// </summary>
    public class ScriptingFatalError : ScriptingException
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="strMessage"></param>
        public ScriptingFatalError(string strMessage) : base(strMessage) { }
        /// <summary>
        /// The inner-exception form leaves LanguageKey null.
        /// </summary>
        public ScriptingFatalError(string strMessage, Exception exInner) : base(strMessage, exInner) { }
    }
}
