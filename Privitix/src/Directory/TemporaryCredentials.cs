/*
 * Stores a user and application pair with an expiry time as a business object. It turns its
 * numeric ID into an AES-encrypted string under the system key, and can load a record back from
 * that string.
 */
using System;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Crypto;

namespace Privitix.Directory
{
    public class TemporaryCredentials : BOItem
    {
        public TemporaryCredentials(int iUserID, int iApplicationID, DateTime dtExpire) : this()
        {
            DAO.UserID = iUserID;
            DAO.ApplicationID = iApplicationID;
            // Stored in UTC; a DateTime of unspecified kind is treated as local time by
            // ToUniversalTime.
            DAO.Expire = dtExpire.ToUniversalTime();
        }
        public TemporaryCredentials()
        {
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetTemporaryCredentialsDAO());
        }

        public void LoadByEncryptedID(string strEncryptedID)
        {
            // Reverses EncryptedID: an object with ID 42 encrypts "42", which decrypts back to 42
            // here. Plaintext that is not an integer makes Convert.ToInt32 throw before any load
            // happens.
            int iID = Convert.ToInt32(AESCrypto.Decrypt(strEncryptedID, CryptoHelper.GetSystemAESKey()));
            LoadByID(iID);
        }

        public int UserID
        {
            get { return DAO.UserID; }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
        }

        public DateTime Expire
        {
            get { return DAO.Expire; }
        }
        protected virtual TemporaryCredentialsDAOSQL DAO
        {
            get
            {
                return (TemporaryCredentialsDAOSQL)base.DaoBaseObject;
            }
        }

        public string EncryptedID
        {
            get { return AESCrypto.Encrypt(ID.ToString(),CryptoHelper.GetSystemAESKey()); }
        }
    }
}
