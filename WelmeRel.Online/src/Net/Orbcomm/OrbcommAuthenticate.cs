/*
 * Holds the reply to an authentication request. The base constructor hands each element other than
 * RESULT and EXTEND_DESC to ParseElement, which keeps the SESSION_ID text. The provider treats a
 * null or "-1" session as a failed login.
 */
using System.Xml;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Orbcomm
{
    public class OrbcommAuthenticate : OrbcommMessage      
    {
        private string m_strSessionID = null;

        public OrbcommAuthenticate(XmlReader xmlReader) : base(xmlReader) { }
        
        public string SESSION_ID
        {
            get 
            {
                return this.m_strSessionID;
            }
        }

        #region Parser

        /// <summary>
        /// Parse more xml.
        /// </summary>
        protected override bool ParseElement(XmlReader xmlReader)
        {
            if (xmlReader.LocalName == "SESSION_ID")
            {                
                this.m_strSessionID = xmlReader.ReadString();                
            }

            // Always true, so the base loop never stops early and reads this reply to the end of
            // the stream.
            return true;
        }
        #endregion

        /// <summary>
        /// Override the object to string.
        /// </summary>
        /// <returns>Object information</returns>
        public override string ToString()
        {
            return string.Format("SessionID: {0} {1}", this.SESSION_ID, base.ToString());
        }

    }
}
