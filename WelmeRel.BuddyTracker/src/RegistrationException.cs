/*
 * RegistrationException and ActivationException are argument exceptions that
 * BuddyTrackerApplication throws for bad registration and repeat activation; the attributes map
 * each one to a SOAP fault code.
 */
#region 

using System;
using Privitix.DAO;

#endregion

namespace WelmeRel.BuddyTracker
{

    [SoapFaultCodeAttribute(SoapFaultCode.RegistrationError)]
    public class RegistrationException : ArgumentException
    {
        public RegistrationException(string message) : base(message)
        {
        }
    }

    [SoapFaultCodeAttribute(SoapFaultCode.ActivationError)]
    public class ActivationException : ArgumentException
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}
