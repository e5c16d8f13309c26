/*
 * Defines the license error hierarchy: LicenseException plus seven subclasses that add no members
 * and differ only by type. Callers can catch every license error through the base class, or a
 * single case by its type. Each class is serializable and carries the same
 * SoapFaultCode.LicenseException attribute value. Each one offers a message-only constructor and
 * one that keeps a causing exception.
 */
using System;
using Privitix.DAO;

namespace Privitix.License
{
    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class LicenseException : System.Exception
    {
        public LicenseException(string message)
            : base(message)
        { }

        /// <summary>
        /// Keeps the cause as InnerException; the KeyFileErrorException messages tell readers to
        /// look there.
        /// </summary>
        public LicenseException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class KeyFileErrorException : LicenseException
    {
        public KeyFileErrorException(string message)
            : base(message)
        { }

        public KeyFileErrorException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class ParseErrorException : LicenseException
    {
        public ParseErrorException(string message)
            : base(message)
        { }

        public ParseErrorException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class MaxAllowedUsersException : LicenseException
    {
        public MaxAllowedUsersException(string message)
            : base(message)
        { }

        public MaxAllowedUsersException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class KeyNotSetException : LicenseException
    {
        public KeyNotSetException(string message)
            : base(message)
        { }

        public KeyNotSetException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class LicenseInUseException : LicenseException
    {
        public LicenseInUseException(string message)
            : base(message)
        { }

        public LicenseInUseException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class InvalidLicenseException : LicenseException
    {
        public InvalidLicenseException(string message)
            : base(message) 
        { }

        public InvalidLicenseException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    [Serializable()]
    [SoapFaultCode(SoapFaultCode.LicenseException)]
    public class InvalidInstallationDateException : LicenseException
    {
        public InvalidInstallationDateException(string message)
            : base(message)
        { }

        public InvalidInstallationDateException(string message, Exception ex)
            : base(message, ex)
        { }
    }
}
