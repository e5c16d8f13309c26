/*
 * Supplies GeofenceFacade with a session ID decrypted once from the caller's encrypted string. The
 * base's parameterless constructor runs first, and GetSessionID then returns the stored value.
 */
using WelmeRel.Online.Services.Directory;
using Privitix.DAO;

namespace WelmeRel.Directory.Service.soap
{
    public class SoapGeofenceFacade : WelmeRel.Online.Services.Directory.GeofenceFacade
    {
        // fields
        private int m_iSessionID = 0;

        // constructor
        public SoapGeofenceFacade(string strEncryptedSessionID)
        {
            m_iSessionID = DAOBase.DecryptID(strEncryptedSessionID);
        }

        // properties
        protected override int GetSessionID
        {
            get { return m_iSessionID; }
        }        
    }
}
