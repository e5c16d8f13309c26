/*
 * Argument exception for activation failures, reported with the activation SOAP fault code.
 */
using System;

using Privitix.DAO;

namespace WelmeRel.WebService
{
    [SoapFaultCode(SoapFaultCode.ActivationError)]
    public class ActivationException : ArgumentException
    {       
        public ActivationException(string message)
            : base(message)
        {
        }
    }
}
