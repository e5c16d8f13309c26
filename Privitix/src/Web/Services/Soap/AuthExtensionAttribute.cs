/*
 * Marks a web method so that AuthExtension runs in its SOAP pipeline. Priority defaults to 1 and
 * can be set on the attribute to order the extension among others.
 */
namespace Privitix.Web.Services.Soap
{
    using System;
    using System.Web.Services.Protocols;

    [AttributeUsage(AttributeTargets.Method)]
    public class AuthExtensionAttribute : SoapExtensionAttribute
    {
        private int m_iPriority = 1;

        public override int Priority
        {
            get
            {
                return m_iPriority;
            }
            set
            {
                m_iPriority = value;
            }
        }

        public override Type ExtensionType
        {
            get
            {
                return typeof(AuthExtension);
            }
        }
    }
}
