/*
 * Parses a SetMessageFlag reply: the base parse reads RESULT and EXTEND_DESC, and this class adds
 * the MESSAGES count. The provider only logs it.
 */
using System.Xml;
using Privitix.DAO;

using NLog;

namespace WelmeRel.Online.Net.Orbcomm
{
    public class OrbcommSetMessageFlag : OrbcommMessage
   {
       private static Logger m_nlog = LogManager.GetCurrentClassLogger();
       /// <summary>
       /// Stays 0 when MESSAGES is missing or not an integer. The failure is logged, not thrown.
       /// </summary>
       private int m_iMessages = 0;

        public OrbcommSetMessageFlag(XmlReader xmlReader) : base(xmlReader)
        {
        }

        public int MESSAGES { get { return this.m_iMessages; } }

        protected override bool ParseElement(XmlReader xmlReader)
        {
            if (xmlReader.LocalName == "MESSAGES")
            {
                string strMessages = xmlReader.ReadString();

                if (!int.TryParse(strMessages, out m_iMessages))
                {
                    m_nlog.Error("Failed to parse messages '{0}'", strMessages);
                }
            }

            // Returns true for every element, so the base parse never stops early and reads on to
            // the end of the document.
            return true;
        }

    }
}
