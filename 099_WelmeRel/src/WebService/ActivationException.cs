using System;

using Privitix.DAO;

namespace WelmeRel.WebService
{
    [SoapFaultCode(SoapFaultCode.SignupFlowActivationFailed)]
    public class ActivationException : ArgumentException
    {       
        public ActivationException(string message)
            : base(message)
        {
        }
    }
}
