/*
 * Produces a lowercase hex MD5 digest of a fixed key followed by a server ID, a credit count and a
 * date string. It also converts dates to and from the dd-MM-yyyy text used for that string. The
 * constructor builds the plain text once, and GetHash returns the same 32-character string on each
 * call.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Privitix.License
{
    #region UrlHash
    public class UrlHash
    {

        #region Class members
        private string m_strPlainText= null;
        private readonly string m_strKey = "<url-hash-key>";
        #endregion

        #region Constructors
        public UrlHash(string strServerID, int iCredits, string strUrlDate)
        {
            if (strServerID == null)
            {
                throw new ArgumentNullException("ServerID");
            }
            if (strUrlDate == null)
            {
                throw new ArgumentNullException("UrlDate");
            }
            // The values are joined without separators; for example, server ID "S1", 15 credits
            // and date text "D" give "S115D".
            m_strPlainText = strServerID + iCredits + strUrlDate;
        }
        #endregion

        #region Public functions
        public string GetHash()
        {
            using (MD5 mD5CryptoService = MD5.Create())
            {
                
                byte[] bytValue;
                byte[] bytHash;
                UTF8Encoding utf8 = new UTF8Encoding();

                // The key is placed before the plain text, both are encoded as UTF-8, and MD5 then
                // yields 16 bytes.
                bytValue = utf8.GetBytes(m_strKey + m_strPlainText);
                bytHash = mD5CryptoService.ComputeHash(bytValue);
                StringBuilder sb = new StringBuilder();
                //Convert encoded binary digits into hex string
                for (int n = 0; n < bytHash.Length; n++)
                {
                    // "x2" writes each byte as two lowercase hex digits, so byte 10 becomes "0a"
                    // and 16 bytes become 32 characters.
                    sb.Append(bytHash[n].ToString("x2"));
                }
                return sb.ToString();
            }
        }
        #endregion
        #region Static functions
        public static string DateToStr(DateTime dt)
        {
            // InvariantCulture keeps digits and separators fixed whatever the thread culture, so
            // StrToDate reads this text back. The time of day is dropped.
            return dt.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        public static DateTime StrToDate(string strDate)
        {
            // ParseExact throws FormatException for any other layout, for example a day written
            // without its leading zero.
            return DateTime.ParseExact(strDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
        }
        #endregion
    }
    #endregion
}
