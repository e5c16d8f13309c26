/*
 * Holds an RSA key for a license and uses it to sign and verify a SHA-1 digest of the license's
 * fields. A subclass supplies two things: PropertyString, the text that is hashed, and Signature,
 * where the result is kept. Sign writes Signature from that digest, and IsValid checks Signature
 * against a fresh digest of the same text. A key must be set first through GenerateKey, ReadKey,
 * KeyPair, PublicKey or SetInternalKey. Until then IsValid, Sign, SaveKeyPair, SavePublicKey and
 * ToXml throw KeyNotSetException. Key files are read and written as plain text through two private
 * helpers.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

using NLog;

using Privitix.Crypto;


namespace Privitix.License
{
    public abstract class License
    {
        #region Class members
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null until GenerateKey, ReadKey or the KeyPair setter creates it; the KeyNotSetException
        /// checks below depend on that.
        /// </summary>
        private RSACrypto m_rsaCrypto = null;
        #endregion

        #region Properties
        protected RSACrypto RSACrypto
        {
            get { return m_rsaCrypto; }
        }

        public virtual bool IsValid 
        {
            get 
            {
                // Verifying without a key is treated as a usage error, so this throws instead of
                // returning false.
                if (m_rsaCrypto == null) 
                {
                    KeyNotSetException ex = new KeyNotSetException("No key has been set. Use GenerateKey or ReadKeyFromFile.");
                    m_nlog.WarnException(ex.GetType().ToString(), ex);
                    throw ex;
                }
                bool bValid;
                // Hashes the same PropertyString text that Sign used, so the digest matches only
                // when the subclass's fields are unchanged since signing.
                byte[] byNetworkCard = m_calcHash(this.PropertyString);
                bValid = m_rsaCrypto.Verify(this.Signature, byNetworkCard, CryptoConfig.MapNameToOID("SHA-1"));
                return bValid;
            }
        }
        /// <summary>
        /// The text hashed for both signing and verifying. Each subclass joins its own fields in a
        /// fixed order, and that order must stay stable or stored signatures stop matching.
        /// </summary>
        protected abstract string PropertyString { get;}
        
        public virtual string PublicKey
        {
            get { return m_rsaCrypto.SenderPublicKeyXml; }
            // Goes through the KeyPair setter, so a public-key XML string lands in the same
            // SenderKeyPair slot as a full key pair and creates the RSACrypto if needed.
            set { this.KeyPair = value; }
        }

        public virtual string KeyPair
        {
            get { return m_rsaCrypto.SenderKeyPair; }
            // Creates the RSACrypto on first use, so assigning a key is enough to satisfy the null
            // checks elsewhere.
            set
            {
                if (m_rsaCrypto == null)
                {
                    m_rsaCrypto = new RSACrypto();
                }
                m_rsaCrypto.SenderKeyPair = value;
            }
        }
        #endregion


        #region Internal key
        /// <summary>
        /// Fixed RSA public key in .NET XML form (Modulus and Exponent). SetInternalKey installs it
        /// so licenses can be verified without a key file.
        /// </summary>
        protected virtual string InternalPublicKey
        {
            get
            {
                return "<RSAKeyValue><Modulus>uvk4OMJkvRYXYMUUM6c9Diw6oTglMQ291IpIOsHDLW4Ia2xcb9U0cw+qtKfKRavrMO7NjToRvodRnLTlvTlprg6k/bC9/PTKLlul1B+EfE1fCXeE8cD34TD36LpTU+NK4W5eB5G+iTXNl++Y37j96cAb9oquGUWnYBY4s6aSlS8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            }
        }

        /// <summary>
        /// LicenseManager.Reload calls this on each loaded ServerLicense before reading IsValid.
        /// </summary>
        public void SetInternalKey()
        {
            this.PublicKey = InternalPublicKey;
        }
        #endregion

        #region Constructors
        public License()
        {
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Replaces any existing key object with a new RSACrypto instance, discarding a key read or
        /// assigned earlier.
        /// </summary>
        public virtual void GenerateKey()
        {
            m_rsaCrypto = new RSACrypto();
        }

        public abstract void FromXml(string xml);

        /// <summary>
        /// Read errors and key-parse errors are both wrapped in KeyFileErrorException, with
        /// different messages, and logged before being rethrown. The RSACrypto object is created
        /// before the read, so it exists even when the read fails.
        /// </summary>
        public virtual void ReadKey(string filePath)
        {
            if (m_rsaCrypto == null)
            {
                m_rsaCrypto = new RSACrypto();
            }
            string keyPair = "";
            try 
            {
                // m_readFile joins the lines without separators, so a key wrapped over several
                // lines comes back as one XML string.
                keyPair = m_readFile(filePath);
            } 
            catch (Exception ex) 
            {
                KeyFileErrorException e = new KeyFileErrorException("Unable to read license file. See inner exception for details.", ex);
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw e;
            }
            try 
            {
                m_rsaCrypto.SenderKeyPair = keyPair;
            }
            catch (Exception ex) 
            {
                KeyFileErrorException e = new KeyFileErrorException("Keyfile error. See inner exception for details.", ex);
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw e;
            }
        }

        /// <summary>
        /// Writes the text SenderKeyPair returns, whereas SavePublicKey writes SenderPublicKeyXml.
        /// </summary>
        public virtual void SaveKeyPair(string filePath)
        {
            if (m_rsaCrypto == null)
            {
                KeyNotSetException e = new KeyNotSetException("No key has been set. Use GenerateKey or ReadKeyFromFile.");
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw e;
            }
            string keypair = m_rsaCrypto.SenderKeyPair;
            try 
            {
                m_saveFile(filePath, keypair);
            }
            catch (Exception ex) 
            {
                KeyFileErrorException e = new KeyFileErrorException("Unable to save key file. See inner exception for details.", ex);
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }
        }
        public virtual void SavePublicKey(string filePath)
        {
            if (m_rsaCrypto == null)
            {
                KeyNotSetException e = new KeyNotSetException("No key has been set. Use GenerateKey or ReadKeyFromFile.");
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }
            string keypair = m_rsaCrypto.SenderPublicKeyXml;
            try 
            {
                m_saveFile(filePath, keypair);
            }
            catch (Exception ex) 
            {
                KeyFileErrorException e = new KeyFileErrorException("Unable to save key file. See inner exception for details.", ex);
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }

        }

        /// <summary>
        /// Must run after every field that PropertyString reads has been set; changing any of them
        /// afterwards needs another call.
        /// </summary>
        public virtual void Sign()
        {
            if (m_rsaCrypto == null)
            {
                KeyNotSetException e = new KeyNotSetException("No key has been set. Use GenerateKey or ReadKeyFromFile.");
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }
            byte[] byNetworkCard = m_calcHash(this.PropertyString);
            // Signature is abstract, so the subclass decides where the result is stored.
            // WelmeRelLicense keeps it in a string field that is also written to XML and database
            // rows.
            this.Signature = m_rsaCrypto.Sign(byNetworkCard, CryptoConfig.MapNameToOID("SHA-1"));
        }
        #endregion

        #region Public virtual functions
        /// <summary>
        /// The base version only enforces that a key is set and returns an empty string.
        /// WelmeRelLicense overrides it to build the license XML.
        /// </summary>
        public virtual string ToXml()
        {
            if (m_rsaCrypto == null)
            {
                KeyNotSetException e = new KeyNotSetException("No key has been set. Use GenerateKey or ReadKeyFromFile.");
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }
            return "";
        }

        public abstract string Signature { get; set; }
        #endregion

		#region Private functions
		/// <summary>
		/// Encodes the text as UTF-16 little-endian and takes SHA-1, giving 20 bytes. For example,
		/// "AB" becomes the four bytes 41 00 42 00 before hashing.
		/// </summary>
		private byte[] m_calcHash(string strToHash)
        {
            UnicodeEncoding uniCode = new UnicodeEncoding();
            SHA1Managed sha = new SHA1Managed();

            byte[] bytesToHash = uniCode.GetBytes(strToHash);
            return sha.ComputeHash(bytesToHash);
        }

        private string m_readFile(string strFilePath)
        {
            // For an empty file the loop never runs and null is returned, because strRet starts as
            // null; line breaks are dropped.
            System.IO.StreamReader steamReader = System.IO.File.OpenText(strFilePath);
            string strLine = steamReader.ReadLine();
            string strRet = null;
            while (strLine != null)
            {
                strRet += strLine;
                strLine = steamReader.ReadLine();
            }
            steamReader.Close();
            return strRet;
        }

        private void m_saveFile(string strFilePath, string strToWrite)
        {
            System.IO.FileStream fileStream = new System.IO.FileStream(strFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream);
            // WriteLine adds a line break after the text, and m_readFile drops it again when
            // reading.
            streamWriter.WriteLine(strToWrite);
            streamWriter.Close();
            fileStream.Close();
        }
        #endregion
    }

}
