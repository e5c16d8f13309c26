using System;
using Privitix.Message;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using Privitix.Mail;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Email message
    /// </summary>
    public class EmailMessage : ProviderMessage
    {
        /// <summary>
        /// To and ClientAddress both return this field; only the constructor sets it.
        /// </summary>
        private String    m_strFrom    = null;
        private String    m_strTo      = null;
        private String    m_strSubject = null;
        private String    m_strBody    = null;
        /// <summary>
        /// Creation time in UTC, reported as the client timestamp; it is not taken from any mail
        /// header.
        /// </summary>
        private DateTime  m_dtCreated  = DateTime.UtcNow;
        private Boolean   m_bIsBodyHtml = false;
        /// <summary>
        /// Null unless the six-argument constructor is used.
        /// </summary>
        private EmailAttachment m_Attachment = null;

        /// <summary>
        /// EmailMessage constructor
        /// </summary>
        /// <param name="strFrom"></param>
        /// <param name="strTo"></param>
        /// <param name="strSubject"></param>
        /// <param name="strBody"></param>
        /// <param name="bIsBodyHtml"></param>
        /// <param name="attachment"></param>
        public EmailMessage(String strFrom, String strTo, String strSubject, String strBody, Boolean bIsBodyHtml, EmailAttachment attachment)
            : this(strFrom, strTo, strSubject, strBody, bIsBodyHtml)
        {
            m_Attachment = attachment;
        }

        /// <summary>
        /// EmailMessage constructor
        /// </summary>
        /// <param name="strFrom"></param>
        /// <param name="strTo"></param>
        /// <param name="strSubject"></param>
        /// <param name="strBody"></param>
        /// <param name="bIsBodyHtml"></param>
        public EmailMessage(String strFrom, String strTo, String strSubject, String strBody, Boolean bIsBodyHtml)
        {
            m_strFrom    = strFrom;
            m_strTo      = strTo;
            m_strSubject = strSubject;
            m_strBody    = strBody;
            m_bIsBodyHtml = bIsBodyHtml;
        }

        /// <summary>
        /// Email from property
        /// </summary>
        public String From
        {
            get
            {
                return m_strFrom;
            }
        }

        /// <summary>
        /// Email to property. Should correspond with ClientAddress
        /// </summary>
        public String To
        {
            get
            {
                return this.ClientAddress;
            }
        }

        /// <summary>
        /// Implements ProviderMessage:Message
        /// </summary>
        public override String Message
        {
            get
            {
                return m_strBody;
            }
        }

        /// <summary>
        /// Email message subject property
        /// </summary>
        public virtual String Subject
        {
            get
            {
                return m_strSubject;
            }
        }
        /// <summary>
        /// Implements Message:ClientAddress
        /// </summary>
        public override String ClientAddress
        {
            get
            {
                return m_strTo;
            }
        }

        /// <summary>
        /// Email message html body boolean
        /// </summary>
        public Boolean IsBodyHtml
        {
            get
            {
                return m_bIsBodyHtml;
            }
        }

        /// <summary>
        /// Implements Message:TimestampClient
        /// </summary>
        public override DateTime TimestampClient
        {
            get
            {
                return m_dtCreated;
            }
        }

        /// <summary>
        /// EmailAttachment
        /// </summary>
        public EmailAttachment Attachment
        {
            get
            {
                return m_Attachment;
            }
        }
        /// <summary>
        /// Implements Message:ToByteArray
        /// </summary>
        /// <returns></returns>
        public override Byte[] ToByteArray()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Overrides default ToString
        /// </summary>
        public override string ToString()
        {
            // From, To or Subject may be null; String.Format prints null as empty text.
            return String.Format("From: {0}, To: {1}, Subject: {2}",
                From, To, Subject);
        }

        /// <summary>
        /// Overrides default GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // To, From, Subject or the body may be null, as happens for connection-built mail
            // whose From is null; a null field contributes zero.
            return (To == null ? 0 : To.GetHashCode()) ^
                (From == null ? 0 : From.GetHashCode()) ^
                (Subject == null ? 0 : Subject.GetHashCode()) ^
                (Message == null ? 0 : Message.GetHashCode()) ^
                IsBodyHtml.GetHashCode();
        }
        /// <summary>
        /// Implements ProviderMessage:Transport
        /// </summary>
        public override string Transport
        {
            get { return TransportConst.EMAIL; }
        }
    }
}
