/*
 * Defines the error codes of the sign-up process and the exception that carries one of them next
 * to a readable message. Code that catches a SignUpException can branch on ErrorCode instead of
 * parsing the message. Both the exception and its code are marked for Privitix serialization, so
 * the code travels with the exception.
 */
using static Privitix.Nmea.Parser;
using System;

using Privitix;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Serialization;
using Privitix.Message;


namespace WelmeRel.SignUp.Application
{
    /// <summary>
    /// Each code is a plain string equal to its field name, so comparisons go by string value. The
    /// exact text, spelling included, is what receivers of the code get.
    /// </summary>
    public static class SignUpErrorCode
    {
        public static readonly string UNKNOWN_ERROR = "UNKNOWN_ERROR";       
        
        public static readonly string INVALID_EMAIL_FORMAT = "INVALID_EMAIL_FORMAT";
        public static readonly string INVALID_USERNAME_FORMAT = "INVALID_USERNAME_FORMAT";
        public static readonly string INVALID_IMEI_FORMAT = "INVALID_IMEI_FORMAT";
        public static readonly string INVALID_MSISDN_FORMAT = "INVALID_MSISDN_FORMAT";

        public static readonly string USER_EXIST = "USER_EXIST";
        public static readonly string DEVICE_EXIST = "DEVICE_EXIST";
        public static readonly string PHONENUMBER_EXIST = "PHONENUMBER_EXIST";
        public static readonly string EMAIL_EXIST = "EMAIL_EXIST";

        public static readonly string DEVICE_CONFIG_UNSUCCESSFUL = "DEVICE_CONFIG_UNSUCCESSFUL";
        public static readonly string EMAIL_COULD_NOT_BE_SENT = "EMAIL_COULD_NOT_BE_SENT";

        public static readonly string PROTOCOL_COLULD_NOT_BE_FOUND = "PROTOCOL_COLULD_NOT_BE_FOUND";
    }

    [Serialize]
    public class SignUpException : ApplicationException
    {
        private string m_strErrorCode;

        public SignUpException(string strErrorCode, string strMessage)
            : this(strErrorCode, strMessage, null)
        {
        }

        /// <summary>
        /// The code is stored as given, and a null or unlisted string is not rejected. The message
        /// and inner exception go to ApplicationException unchanged.
        /// </summary>
        public SignUpException(string strErrorCode, string strMessage, Exception innerException)
            : base(strMessage, innerException)
        {
            m_strErrorCode = strErrorCode;
        }

        [Serialize]
        public string ErrorCode
        {
            get
            {
                return m_strErrorCode;
            }
        }
    }
}
