using System;
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Sms.Security
{
    /// <summary>
    /// Authorize operation that is used when adding or removing SmsProfiles
    /// or modifying an existing SmsProfile. In Gate Online the only users that
    /// does not beed to authorize themselves when setting up an SmsProfile 
    /// are the Webserver or Slave Master
    /// </summary>   
    public class SmsProxyAuthorize : AuthorizeOperation
    {
        /// <summary>
        /// Fixed at construction, and chooses which privilege Authorize checks.
        /// </summary>
        private bool m_bRequireWrite = false;

        /// <summary>
        /// Instantiates a new instance of SmsProxyAuthorize
        /// </summary>
        /// <param name="bRequireWrite"></param>
        public SmsProxyAuthorize(Boolean bRequireWrite)
        {
            m_bRequireWrite = bRequireWrite;
        }

        /// <summary>
        /// Authorize
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public override bool Authorize(Session session)
        {
            // Deny is the default. Access is granted only when the privilege named for the mode is
            // present.
            bool bAuth = false;

            // The write state will require the _EditSmsProxy privilege
            if (m_bRequireWrite)
            {
                // Write mode checks only _EditSmsProxy. It does not also require _ReadSmsProxy.
                if (session.CheckApplicationPrivilege(
                                                      "_EditSmsProxy"))
                {
                    bAuth = true;
                }
            }
            else
            {
                // In the read state we where if the user has read access
                // to the SmsProxyManager
                if (session.CheckApplicationPrivilege(
                                                      "_ReadSmsProxy"))
                    bAuth = true;
            }

            return bAuth;
        }
    }
}
