/*
 * SOAP header that carries the session id as a string. AuthExtension requires it on methods
 * without ServiceSecurityAttribute and passes it to DAOBase.DecryptID to get an integer id.
 */
namespace Privitix.Web.Services.Soap
{
    using System;
	using System.Web.Services.Protocols;

    public class SessionIDHeader : SoapHeader
    {
        private String m_iSessionID;

        public String SessionID
        {
            get
            {
                return m_iSessionID;
            }
            set
            {
                m_iSessionID = value;
            }
        }

        public override string ToString()
        {
            return "SessionID: " + SessionID;
        }
    }
}
