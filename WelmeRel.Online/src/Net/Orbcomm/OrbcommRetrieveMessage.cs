/*
 * Holds one message fetched from ORBCOMM and exposes it to the messaging layer. During base
 * construction, ParseElement reads the children of a MESSAGE element into typed fields. At the
 * closing tag it returns false, so the base loop stops and the next OrbcommParser.NextMessage call
 * can pick up the following message. ClientAddress, Message and TimestampClient map those fields
 * onto ProviderMessage; OrbcommListener passes ClientAddress to LoadByIMEI to find the device.
 */
using System;
using System.Xml;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Orbcomm
{
    public class OrbcommRetrieveMessage : OrbcommMessage
    {        
        /// <summary>
        /// C# runs these initializers before the base constructor, so values set during parsing are
        /// not overwritten. A field whose element is missing keeps its default here, such as
        /// UNKNOWN for the enums.
        /// </summary>
        private long m_lngMessageID = 0;                
        private DateTime m_dtMessageTime = DateTime.MinValue;
        private string m_strMessageFrom = null;
        private string m_strMessageTo = null;
        private string m_strMessageSubject = null;
        private OrbcommMessageEncoding m_enumEncoding = OrbcommMessageEncoding.UNKNOWN;
        private string m_strMessageBody = null;
        private OrbcommMessageFlag m_enumFlag = OrbcommMessageFlag.UNKNOWN;
        private OrbcommMessageStatus m_enumStatus = OrbcommMessageStatus.UNKNOWN;
        private int m_iNetworkID = 0;
        private OrbcommMessageDirection m_enumDirection = OrbcommMessageDirection.UNKNOWN;

        public OrbcommRetrieveMessage(XmlReader xmlReader) : base(xmlReader) { }


        public long MESSAGE_ID { get { return m_lngMessageID; } }

        public DateTime MESSAGE_TIME { get { return m_dtMessageTime; } }

        public string MESSAGE_FROM { get { return m_strMessageFrom; } }

        public string MESSAGE_TO { get { return m_strMessageTo; } }

        public string MESSAGE_SUBJECT { get { return m_strMessageSubject; } }

        public OrbcommMessageEncoding MESSAGE_ENCODING { get { return m_enumEncoding; } }

        public string MESSAGE_BODY { get { return m_strMessageBody; } }

        public OrbcommMessageFlag MESSAGE_FLAG { get { return m_enumFlag; } }

        public OrbcommMessageStatus MESSAGE_STATUS { get { return m_enumStatus; } }

        public int NETWORK_ID { get { return m_iNetworkID; } }

        public OrbcommMessageDirection MESSAGE_DIRECTION { get { return m_enumDirection; } }

        #region Parser

        /// <summary>
        /// Parse rest of the message.
        /// </summary>
        protected override bool ParseElement(XmlReader xmlReader)
        {
            // Elements other than MESSAGE, and a stream that ends before the closing MESSAGE tag,
            // return true and let the base loop keep reading.
            bool bParsed = true;
            if (xmlReader.LocalName == "MESSAGE")
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Unknown child names are ignored. Number, date and enum conversion errors
                        // are not caught here; they leave the constructor and reach the provider's
                        // parse-error handler.
                        switch (xmlReader.LocalName)
                        {
                            case "MESSAGE_ID":
                                this.m_lngMessageID = long.Parse(xmlReader.ReadString());
                                break;
                            case "MESSAGE_TIME":
                                this.m_dtMessageTime = OrbcommParser.ParseDateTime(xmlReader.ReadString());
                                break;
                            case "MESSAGE_FROM":
                                this.m_strMessageFrom = xmlReader.ReadString();
                                break;
                            case "MESSAGE_TO":
                                this.m_strMessageTo = xmlReader.ReadString();
                                break;
                            case "MESSAGE_SUBJECT":
                                // Subject and body are trimmed of surrounding whitespace; the
                                // other text fields are stored as read.
                                this.m_strMessageSubject = xmlReader.ReadString().Trim();
                                break;
                            case "MESSAGE_ENCODING":
                                this.m_enumEncoding = OrbcommParser.ParseMessageEncoding(xmlReader.ReadString());
                                break;
                            case "MESSAGE_BODY":
                                this.m_strMessageBody = xmlReader.ReadString().Trim();
                                break;
                            case "MESSAGE_FLAG":
                                this.m_enumFlag = OrbcommParser.ParseMessageFlag(xmlReader.ReadString());
                                break;
                            case "MESSAGE_STATUS":
                                this.m_enumStatus = OrbcommParser.ParseMessageStatus(xmlReader.ReadString());
                                break;
                            case "MESSAGE_DIRECTION":
                                this.m_enumDirection = OrbcommParser.ParseMessageDirection(xmlReader.ReadString());
                                break;
                            case "NETWORK_ID":
                                this.m_iNetworkID = int.Parse(xmlReader.ReadString());
                                break;
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.LocalName == "MESSAGE")
                    {
                        // Stopping here leaves the reader on the closing MESSAGE tag, so the
                        // parser's next Read moves past this message.
                        bParsed = false;
                        break;
                    }
                }
            }
            return bParsed;
        }
        #endregion

        /// <summary>
        /// Override the object to string.
        /// </summary>
        /// <returns>Object information</returns>
        public override string ToString()
        {
            // The provider uses this text in its log lines for skipped and failed messages.
            return string.Format("MESSAGE_FROM: {0} MESSAGE_TIME: {1} ", this.MESSAGE_FROM, this.MESSAGE_TIME) +
                   string.Format("MESSAGE_SUBJECT: {0} MESSAGE_BODY: {1} {2}",
                                  this.MESSAGE_SUBJECT, this.MESSAGE_BODY, base.ToString());
        }

        /// <summary>
        /// Null when the message had no MESSAGE_FROM element; the provider skips such messages
        /// before they reach OnMessageReceived.
        /// </summary>
        public override string ClientAddress { get { return this.MESSAGE_FROM; } }

        public override string Message
        {
            get
            {
                string strMessage = this.MESSAGE_BODY;
                // The body is preferred; an empty or missing body falls back to the subject, which
                // may itself be null.
                if (string.IsNullOrEmpty(strMessage))
                {
                    strMessage = this.MESSAGE_SUBJECT;
                }

                return strMessage;
            }
        }

        public override DateTime TimestampClient
        {
            get { return this.MESSAGE_TIME; }
        }
    }
}
