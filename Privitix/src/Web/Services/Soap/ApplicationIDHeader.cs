/*
 * SOAP header that carries the application id as a string. In its header-based path, AuthExtension
 * parses it with int.Parse, so it must hold a decimal integer there.
 */
namespace Privitix.Web.Services.Soap
{
    using System;
	using System.Web.Services.Protocols;

    public class ApplicationIDHeader : SoapHeader
    {
        private String m_strApplicationId;

        public String ApplicationID
        {
            get 
            {
                return m_strApplicationId;
            }
            set 
            {
                m_strApplicationId = value;
            }
        }

        public override string ToString()
        {
            return "ApplicationID: " + m_strApplicationId;
        }
    }
}
