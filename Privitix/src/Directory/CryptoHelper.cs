/*
 * Reads the system AES key from the site settings, creating and storing a new key on first use. It
 * uses that key to encrypt and decrypt a username and password hash joined by a semicolon. A
 * static reader-writer lock guards the key lookup. Callers read under the shared lock, and only
 * when the key is missing does a caller take the writer lock, look again and write a new key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace Privitix.Directory
{
    using Configuration;
    using Privitix.DAO;
    using Privitix.Crypto;
    using Privitix.Threading;

    /// <summary>
    /// Handles the system-wide AES key and the encryption of username and password.
    /// </summary>
    public class CryptoHelper
    {
        #region Member fields
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A single static instance, so every caller in this process contends on the same lock when
        /// creating the key.
        /// </summary>
        private static ReaderWriterLock m_rwLock = new ReaderWriterLock(); 
        #endregion

        /// <summary>
        /// Gets the system-wide AES key from encrypted string in site_settings.
        /// </summary>
        /// <returns></returns>
        public static string GetSystemAESKey()
        {
            string strAesKey = null;
            object aesKeyObject = null;

            SiteSettings settings = SettingsManager.GetSiteSettings();

            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "CryptoHelper.GetSystemAESKey")) 
            {
                aesKeyObject = settings.GetValue("AES_KEY");
            }

            // If the AES key does not exist (as in new installation), create it now
            if (aesKeyObject == null)
            {
                Privitix.DAO.DAOFactory.EnsureConnection();
                
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "CryptoHelper.GetSystemAESKey"))
                {
                    // Re-read once the writer lock is held, because another thread may have
                    // created the key while this one waited; reusing that key keeps a second key
                    // from overwriting it.
                    settings = SettingsManager.GetSiteSettings();
                    aesKeyObject = settings.GetValue("AES_KEY");
                    if (aesKeyObject == null)
                    {
                        // aes_key is missing, so we have to re-create it
                        aesKeyObject = Guid.NewGuid().ToString();
                        m_nlog.Info("Adding new System AES Key");
                        // The write goes through a fresh SiteSettings loaded by namespace rather
                        // than through the cached object read above.
                        settings = new SiteSettings();
                        settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                        settings.SetValue("AES_KEY", aesKeyObject);
                        settings.Update();

                        m_nlog.Info("Resetting SiteSettings Cache");
                        // Without this reset, later GetSiteSettings calls could keep returning the
                        // cached settings that lack the new key.
                        SettingsManager.ResetSiteSettingsCache();
                    }
                }
            }

            // Yields null if the stored value is not a string.
            strAesKey = aesKeyObject as string;

            return strAesKey;
        }

        public static KeyValuePair<string, string> DecryptUsernamePassword(string strCipherBase64)
        {
            var usernamePassword = new KeyValuePair<string, string>();

            try
            {
                string strAesKey = GetSystemAESKey();

                string strPlainText = AESCrypto.Decrypt(strCipherBase64, strAesKey);
                // For example, the text "alice;hashvalue" splits into "alice" and "hashvalue".
                // Parts after the second are ignored, and text with no semicolon throws on the
                // index below.
                string[] usernameAndPassword = strPlainText.Split(new char[] { ';' });
                usernamePassword = new KeyValuePair<string, string>(usernameAndPassword[0],
                                                                    usernameAndPassword[1]);
            }
            catch (Exception ex)
            {
                m_nlog.Error("Decryption Errot = {0}", ex.Message);
                // Every failure, whether in the key lookup, the decryption or the split, surfaces
                // as this FormatException. The original message is only logged and is not attached
                // as an inner exception.
                throw new FormatException("Could not parse username and password from encrypted string");
            }

            return usernamePassword;
        }

        public static string EncryptUsernamePassword(string strUsername, string strPasswordHash)
        {
            // The semicolon joined here is the separator that DecryptUsernamePassword splits on.
            string strCipher = AESCrypto.Encrypt(string.Format("{0};{1}", strUsername, strPasswordHash), GetSystemAESKey());

            return strCipher;
        }
    }
}
