using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Privitix.Crypto
{
    /// <summary>
    /// Symmetric text encryption with a key string (the system AES key is a GUID string). AES-256
    /// in CBC mode with PKCS7 padding; the key is the SHA-256 hash of the key string's UTF-8 bytes.
    /// Every call uses a new random IV, which is put before the cipher text; the result is Base64.
    /// </summary>
    public static class AESCrypto
    {
        private const int IV_LENGTH = 16;

        public static string Encrypt(string strPlainText, string strKey)
        {
            if (strPlainText == null) throw new ArgumentNullException("strPlainText");

            using (Aes aes = m_CreateAes(strKey))
            {
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] arrPlain = Encoding.UTF8.GetBytes(strPlainText);
                        cs.Write(arrPlain, 0, arrPlain.Length);
                        cs.FlushFinalBlock();
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Throws FormatException for text that is not Base64 and CryptographicException for a
        /// cipher made with another key or damaged.
        /// </summary>
        public static string Decrypt(string strCipherBase64, string strKey)
        {
            if (strCipherBase64 == null) throw new ArgumentNullException("strCipherBase64");

            byte[] arrCipher = Convert.FromBase64String(strCipherBase64);
            if (arrCipher.Length < IV_LENGTH)
                throw new CryptographicException("The cipher text is too short.");

            using (Aes aes = m_CreateAes(strKey))
            {
                byte[] arrIV = new byte[IV_LENGTH];
                Array.Copy(arrCipher, arrIV, IV_LENGTH);
                aes.IV = arrIV;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (MemoryStream ms = new MemoryStream(arrCipher, IV_LENGTH, arrCipher.Length - IV_LENGTH))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes m_CreateAes(string strKey)
        {
            if (strKey == null) throw new ArgumentNullException("strKey");

            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(strKey));
            }
            return aes;
        }
    }
}
