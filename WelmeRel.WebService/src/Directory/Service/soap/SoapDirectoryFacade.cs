/*
 * Gives DirectoryFacade a session ID taken from the caller's encrypted string. The constructor
 * decrypts it once with DAOBase.DecryptID, and GetSessionID returns the stored value.
 */
namespace WelmeRel.Directory.Service.soap
{
    public class SoapDirectoryFacade : DirectoryFacade
    {
        // fields
        private int m_iSessionID = 0;

        // constructor
        public SoapDirectoryFacade(string strEncryptedSessionID): base()
        {
            m_iSessionID = Privitix.DAO.DAOBase.DecryptID(strEncryptedSessionID);
        }

        // properties
        protected override int GetSessionID
        {
            get { return m_iSessionID; }
        }        
    }
}
