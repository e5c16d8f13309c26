/*
 * Adapts CommandFacade to SOAP callers: the constructor decrypts the encrypted session ID once
 * with DAOBase.DecryptID, and the GetSessionID override returns it.
 */
using WelmeRel.Online.Directory;

namespace WelmeRel.Directory.Service.soap
{
    public class SoapCommandFacade: CommandFacade
    {
        private int m_iSessionID = 0;
        public SoapCommandFacade(string strEncryptedSessionID): base()
        {
            m_iSessionID = Privitix.DAO.DAOBase.DecryptID(strEncryptedSessionID);
        }

        protected override int GetSessionID
        {
            get { return m_iSessionID; }
        }
    }
}
