/*
 * Turns non-negative integer IDs into hex strings and back using Rijndael with one 128-bit key.
 * The key is kept in the settings table, and each kind of ID (session or application) has its own
 * fixed IV. The key is read once through CryptoSettingsDAO, generated and stored on first use if
 * absent, then cached in a static field. Each plaintext is the 4-byte big-endian ID followed by
 * its bitwise complement. Decryption throws IdDecryptException when the two halves do not match or
 * the input cannot be decrypted. The session and application wrappers log the error and return -1
 * instead.
 */
#region Nameespaces

using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Data;
using System.Data.Common;

using Privitix.Threading;
using NLog;

#endregion

namespace Privitix.DAO
{
	public class DAOCrypto
	{
        #region Private Variables

        /// <summary>
        /// Guards only the generation of a missing key.
        /// </summary>
        private static object m_lock = new object();
        private static readonly Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private static readonly String DAO_KEY = "DAO_KEY";
        /// <summary>
        /// Cached after the first successful load. Read and assigned without taking the lock.
        /// </summary>
        private static byte[] m_arrKey = null;

        #endregion

    	private static byte[] m_GetKey()
    	{
            if (m_arrKey == null)
            {
                CryptoSettingsDAO dao = new CryptoSettingsDAO();
                String strKey = dao.GetSettings(DAO_KEY);
                if (string.IsNullOrEmpty(strKey))
                {
                    using (TimedLock sync = TimedLock.Lock(m_lock, "DAOCrypto"))
                    {
                        // Re-read under the lock so that, within this process, only the first
                        // thread to find no key generates and inserts one.
                        strKey = dao.GetSettings(DAO_KEY);
                        if (string.IsNullOrEmpty(strKey))
                        {
                            m_nlog.Info("Adding new SessionKey");

                            // 16 random bytes make a 128-bit key, stored as Base64 text.
                            Byte[] arrKey = new Byte[16];
                            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(arrKey);
                            strKey = Convert.ToBase64String(arrKey);
                            dao.InsertSetting(DAO_KEY, strKey);
                        }
                    }
                }
                // Later calls return this array without querying the database.
                m_arrKey = Convert.FromBase64String(strKey);
            }

            return m_arrKey;
    	}

        // Format:  [4]rowID[4]~rowID where ~ means NOT operator

        public String EncryptSessionID(Int32 iID)
        {
            // Negative IDs are refused, and the decrypt wrappers use -1 to report failure, so -1
            // never names a real ID.
            if (iID < 0)
            {
                throw new ArgumentException("ID must be equal to or greater than 0");
            }

            return EncryptID(iID, m_GetKey(), m_GetIVForSessionID());
        }

        public String EncryptApplicationID(Int32 iID)
        {
            if (iID < 0)
            {
                throw new ArgumentException("ID must be equal to or greater than 0");
            }

            return EncryptID(iID, m_GetKey(), m_GetIVForApplicationID());
        }

        /// <summary>
        /// Uses the stored key with a caller-chosen IV, which must be 16 bytes to match Rijndael's
        /// default 128-bit block.
        /// </summary>
        public virtual String EncryptID(Int32 iID, byte[] arrIV)
        {
            return EncryptID(iID, m_GetKey(), arrIV);
        }

        protected String EncryptID(Int32 iID, byte[] arrKey, byte[] arrIV)
        {
            RijndaelManaged rm = new RijndaelManaged();
            rm.Key = arrKey;
            rm.IV = arrIV;
            ICryptoTransform rmCrypto = rm.CreateEncryptor(arrKey, arrIV);

            // The plaintext is 8 bytes: the ID big-endian, then its complement. For example, ID 1
            // gives 00 00 00 01 FF FF FF FE.
            byte[] arrID = new byte[8];
            Int32 iID2 = (Int32)(iID ^ 0xFFFFFFFF);
            arrID[0] = (byte)(iID >> 24);
            arrID[1] = (byte)(iID >> 16);
            arrID[2] = (byte)(iID >> 8);
            arrID[3] = (byte)(iID);

            arrID[4] = (byte)(iID2 >> 24);
            arrID[5] = (byte)(iID2 >> 16);
            arrID[6] = (byte)(iID2 >> 8);
            arrID[7] = (byte)(iID2);

            string strEncID = string.Empty;

            // With the default CBC mode and PKCS7 padding, the 8 bytes pad to one 16-byte block,
            // giving 32 hex characters.
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, rmCrypto, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(arrID, 0, arrID.Length);
                    // Close flushes the final padded block into msEncrypt. Reading the array
                    // before this would miss it.
                    csEncrypt.Close();

                    byte[] arrEnc = msEncrypt.ToArray();

                    for (int i = 0; i < arrEnc.Length; i++)
                    {
                        // Each byte becomes two upper-case hex digits.
                        strEncID += arrEnc[i].ToString("X2");
                    }
                }
            }
            return strEncID;
        }

        /// <summary>
        /// Any failure in DecryptID, including a null argument or a checksum mismatch, is logged
        /// and reported as -1.
        /// </summary>
        public Int32 DecryptSessionID(String strEncryptedID)
        {
            byte[] arrKey = m_GetKey();
            byte[] arrIV = m_GetIVForSessionID();
            try
            {
                return DecryptID(strEncryptedID, arrKey, arrIV);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }
            return -1;
        }

        public Int32 DecryptApplicationID(String strEncryptedID)
        {
            byte[] arrKey = m_GetKey();
            byte[] arrIV = m_GetIVForApplicationID();
            try
            {
                return DecryptID(strEncryptedID, arrKey, arrIV);
            }
            catch (Exception ex)
            {
                m_nlog.Error(ex.GetType().FullName, ex);
            }
            return -1;
        }

        public virtual Int32 DecryptID(String strEncryptedID, byte[] arrIV)
        {
            return DecryptID(strEncryptedID, m_GetKey(), arrIV);
        }

        protected Int32 DecryptID(String strIdCode, byte[] arrKey, byte[] arrIV)
        {
            if (strIdCode == null)
            {
                throw new ArgumentNullException("Value cannot be null in call to DecryptID. Paramenter strIdCode");
            }

            Int32 ID1 = 0;
            Int32 ID2 = 0;

            // Turn HEX into byte[]
            try
            {
                // Two hex characters per byte, so an odd trailing character is ignored. Non-hex
                // text makes Byte.Parse throw, and the catch below turns that into
                // IdDecryptException.
                byte[] rgbIdCode = new byte[strIdCode.Length / 2];
                for (int i = 0; i < rgbIdCode.Length; i++)
                {
                    rgbIdCode[i] = Byte.Parse(strIdCode.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
                }

                RijndaelManaged rm = new RijndaelManaged();
                rm.Key = arrKey;
                rm.IV = arrIV;
                ICryptoTransform rmCryptD = rm.CreateDecryptor(arrKey, arrIV);
                int read;
                byte[] pt = new byte[8];
                using (MemoryStream msEncr = new MemoryStream(rgbIdCode))
                {
                    using (CryptoStream csEncr = new CryptoStream(msEncr, rmCryptD, CryptoStreamMode.Read))
                    {
                        // Only the first 8 plaintext bytes are taken and rebuilt big-endian into
                        // the ID and its stored complement.
                        read = csEncr.Read(pt, 0, pt.Length);
                        ID1 = (int)((pt[0] << 24) + (pt[1] << 16) + (pt[2] << 8) + pt[3]);
                        ID2 = (int)((pt[4] << 24) + (pt[5] << 16) + (pt[6] << 8) + pt[7]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse, key or padding errors all surface as IdDecryptException carrying the
                // original message and the input string.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw new IdDecryptException(
                    string.Format("{0} ID: {1}", ex.Message, strIdCode));
            }

            // The second half must be the complement of the first. For example, 00000001 with
            // FFFFFFFE passes, and a mismatch throws.
            if (ID1 != (Int32)(ID2 ^ 0xFFFFFFFF))
            {
                m_nlog.Error("Checksum mismatch");
                throw new IdDecryptException("Checksum mismatch");
            }

            return ID1;
        }

        /// <summary>
        /// A fresh 16-byte array is built from a fixed GUID on each call. The same session ID
        /// therefore always encrypts to the same string, and differently from the same application
        /// ID.
        /// </summary>
        protected static byte[] m_GetIVForSessionID()
        {
            return new Guid("b5d823a1-8c65-4dd7-9e6c-9ea4e603b9fd").ToByteArray();
        }

        protected static byte[] m_GetIVForApplicationID()
        {
            return new Guid("2d6ee613-8287-42a7-9bfb-15d03f81e9b6").ToByteArray();
        }
	}
}
