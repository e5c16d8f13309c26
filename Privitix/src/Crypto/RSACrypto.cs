using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Privitix.Crypto
{
    /// <summary>
    /// Holds two independent RSA keys: the receiver key encrypts and decrypts, the sender key signs
    /// and verifies. Each starts as a fresh random key until a setter loads one.
    /// </summary>
    public class RSACrypto
    {
        private RSACryptoServiceProvider m_RSAProviderReceiver = null;

        private RSACryptoServiceProvider m_RSAProviderSender = null;

        public RSACrypto()
        {
            m_RSAProviderReceiver = new RSACryptoServiceProvider();            
            m_RSAProviderSender = new RSACryptoServiceProvider();
        }

        public string ReceiverPublicKeyXml
        {
            get
            {
                return m_RSAProviderReceiver.ToXmlString(false);
            }
            set
            {
                // Load from xml info and initialize the RSA object
                m_RSAProviderReceiver.FromXmlString(value);
            }
        }

        public string ReceiverKeyPair
        {
            get
            {
                return m_RSAProviderReceiver.ToXmlString(true);
            }
            set
            {
                // Load from xml info and initialize the RSA object
                m_RSAProviderReceiver.FromXmlString(value);
            }
        }

        public string SenderPublicKeyXml
        {
            get
            {
                return m_RSAProviderSender.ToXmlString(false);
            }
            set
            {
                // Load from xml info and initialize the RSA object
                m_RSAProviderSender.FromXmlString(value);
            }
        }

        public string SenderKeyPair
        {
            get
            {
                return m_RSAProviderSender.ToXmlString(true);
            }
            set
            {
                // Load from xml info and initialize the RSA object
                m_RSAProviderSender.FromXmlString(value);
            }
        }

        public string Sign(byte[] hashedData, string algorithmName)
        {
            RSACryptoServiceProvider rsaSender = new RSACryptoServiceProvider();
            
            // To be able to both sign (private key necessary for this) 
            // and verify (public key only necessary for this)
            rsaSender.ImportParameters(m_RSAProviderSender.ExportParameters(true));

            // Sign the supplied hashed data using private key
            var signedBytes = rsaSender.SignHash(hashedData, algorithmName);
            return Convert.ToBase64String(signedBytes);
        }        

        public bool Verify(string signature, byte[] hashedData, string algorithmName)
        {
            // Expects the Base64 text produced by Sign; other text throws FormatException.
            byte[] signedBytes = Convert.FromBase64String(signature);   

            RSACryptoServiceProvider rsaSender = new RSACryptoServiceProvider();

            // Only import public key here
            rsaSender.ImportParameters(m_RSAProviderSender.ExportParameters(false));

            // Verify signature using hashed data and public key received by the external sender
            return rsaSender.VerifyHash(hashedData, algorithmName, signedBytes);            
        }

        public string Encrypt(string strPlain)
        {
            UnicodeEncoding _encoder = new UnicodeEncoding();

            // Text is UTF-16, two bytes per character, and PKCS#1 v1.5 allows key bytes minus 11.
            // With a 1024-bit key that is 117 bytes, so 58 characters at most.
            var encrypted = m_RSAEncrypt(_encoder.GetBytes(strPlain), m_RSAProviderReceiver.ExportParameters(false), false);

            return Convert.ToBase64String(encrypted);
        }

        public string Decrypt(string strEncrypted)
        {
            UnicodeEncoding _encoder = new UnicodeEncoding();

            // Needs the receiver private key; ExportParameters(true) throws without it.
            var decrypted = m_RSADecrypt(Convert.FromBase64String(strEncrypted), 
                m_RSAProviderReceiver.ExportParameters(true), 
                false);           

            // Must use the same UTF-16 encoding as Encrypt, or the text comes back garbled.
            return _encoder.GetString(decrypted);
        }

        private byte[] m_RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            // Create a new instance of RSACryptoServiceProvider.
            var RSA = new System.Security.Cryptography.RSACryptoServiceProvider();

            // Import the RSA Key information. This only needs toinclude the public key information.
            RSA.ImportParameters(RSAKeyInfo);

            // Encrypt the passed byte array, with OAEP padding if requested.  
            // OAEP padding is only available on Microsoft Windows XP or
            // later.  
            return RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
        }

        private byte[] m_RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            // Create a new instance of RSACryptoServiceProvider.
            var RSA = new System.Security.Cryptography.RSACryptoServiceProvider();

            RSA.ImportParameters(RSAKeyInfo);

            // Decrypt the passed byte array, with OAEP padding if requested.  
            // OAEP padding is only available on Microsoft Windows XP or
            // later.  
            return RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
        }
    }
}
