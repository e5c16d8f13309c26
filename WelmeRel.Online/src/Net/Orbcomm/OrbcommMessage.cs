/*
 * Base for each parsed ORBCOMM reply. The constructor consumes XML from the reader's current node
 * onward. It stores RESULT and EXTEND_DESC itself and passes every other element to the subclass's
 * ParseElement, which decides whether parsing goes on. OrbcommParser creates the subclass that
 * matches the element it stopped on, so building a message advances the reader the parser shares.
 */
using System;
using System.Xml;

using Privitix.DAO;
using Privitix.Message;

using NLog;

namespace WelmeRel.Online.Net.Orbcomm
{
    public abstract class OrbcommMessage : ProviderMessage
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
                
        /// <summary>
        /// Stays 0 when RESULT is absent or is not an integer, since TryParse writes 0 on failure.
        /// </summary>
        private int m_iResult = 0;
        private string m_strExtendDesc = null;

        protected OrbcommMessage(XmlReader xmlReader) 
        {
            this.m_Parse(xmlReader);
        }

        public int RESULT { get { return m_iResult; } }

        public string EXTEND_DESC { get { return m_strExtendDesc; } }
        
        /// <summary>
        /// Parse more xml.
        /// </summary>
        protected abstract bool ParseElement(XmlReader xmlReader);

        #region Parser

       /// <summary>
       /// The do-while checks the current node before the first Read, so the element OrbcommParser
       /// stopped on, for example RETRIEVEMESSAGES, is itself offered to the checks. Parsing ends
       /// when ParseElement returns false or the stream runs out.
       /// </summary>
       private void m_Parse(XmlReader xmlReader)
       {
           do
           {
               if (xmlReader.NodeType == XmlNodeType.Element)
               {
                   if (xmlReader.LocalName == "RESULT")
                   {
                       string strResult = xmlReader.ReadString();
                       if (!int.TryParse(strResult, out m_iResult))
                       {
                           m_nlog.Error("Failed to read xml '{0}'", strResult);
                       }
                   }
                   else if (xmlReader.LocalName == "EXTEND_DESC")
                   {
                       m_strExtendDesc = xmlReader.ReadString();
                   }
                   else
                   {
                       // A false return leaves the reader where the subclass stopped, so
                       // OrbcommParser.NextMessage can carry on from there to the next message.
                       if (!ParseElement(xmlReader))
                       {
                           break;
                       }
                   }
               }
           } while (xmlReader.Read());
       }
        #endregion

        /// <summary>
        /// Override the object to string.
        /// </summary>
        /// <returns>Object information</returns>
        public override string ToString()
        {
            return string.Format("Result: {0} Desc: {1}", this.RESULT, this.EXTEND_DESC);
        }


        public override string Message
        {
            get { throw new NotImplementedException("OrbcommMessage.Message The method or operation is not implemented."); }
        }

        public override string ClientAddress
        {
            get { throw new NotImplementedException("OrbcommMessage.ClientAddress The method or operation is not implemented."); }
        }

        public override DateTime TimestampClient
        {
            get { throw new NotImplementedException("OrbcommMessage.TimestampClient The method or operation is not implemented."); }
        }

        public override string Transport
        {
            get { return "orb"; }
        }
    }
}
