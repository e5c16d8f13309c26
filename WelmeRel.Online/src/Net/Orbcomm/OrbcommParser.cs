/*
 * Turns an XML reply stream into typed ORBCOMM messages one at a time, and provides the field
 * converters those messages use. NextMessage reads forward to the next element it recognises and
 * lets that message's constructor consume as much of the reader as it needs, so repeated calls
 * walk through a reply that holds several messages. The static helpers convert date text and the
 * encoding, flag, direction and status names into their types.
 */
using System;
using System.Xml;

namespace WelmeRel.Online.Net.Orbcomm
{
    public class OrbcommParser
    {
        private XmlReader m_xmlReader = null;

        public OrbcommParser(XmlReader xmlReader)
        {            
            this.m_xmlReader = xmlReader;
        }


        public virtual OrbcommMessage NextMessage()
        {
            OrbcommMessage message = null;

            // Unrecognised elements are skipped. The loop stops at the first recognised element or
            // at the end of the stream; in the latter case it returns null, and callers end their
            // loops on that.
            while (message == null && this.m_xmlReader.Read())
            {
                if (this.m_xmlReader.NodeType == XmlNodeType.Element)
                {
                    // Both names start a retrieve message. The first object from a reply is built
                    // at RETRIEVEMESSAGES, and later ones at each MESSAGE that follows where the
                    // previous message stopped.
                    if (this.m_xmlReader.LocalName == "RETRIEVEMESSAGES" || this.m_xmlReader.LocalName == "MESSAGE")
                    {
                        message = new OrbcommRetrieveMessage(this.m_xmlReader);
                    }
                    else if (this.m_xmlReader.LocalName == "AUTHENTICATE")
                    {
                        message = new OrbcommAuthenticate(this.m_xmlReader);
                    }
                    else if (this.m_xmlReader.LocalName == "LOGOUT")
                    {
                        message = new OrbcommLogout(this.m_xmlReader);
                    }
                    else if (this.m_xmlReader.LocalName == "SETMESSAGEFLAG")
                    {
                        message = new OrbcommSetMessageFlag(this.m_xmlReader);
                    }
                }
            }
            return message;
        }
        /// <summary>
        /// Parse string into date time.
        /// </summary>
        public static DateTime ParseDateTime(string strDateTime)
        {            
            // Splitting on '/', ' ' and ':' turns text shaped like YYYY/MM/DD hh:mm:ss into six
            // fields, read in order as year, month, day, hour, minute and second and marked as
            // UTC. Fewer fields throw IndexOutOfRangeException, and non-numeric ones throw
            // FormatException.
            string[] arrTimeFields = strDateTime.Split(new char[] { '/', ' ', ':' });
            return new DateTime(int.Parse(arrTimeFields[0]), int.Parse(arrTimeFields[1]), int.Parse(arrTimeFields[2]),
                                int.Parse(arrTimeFields[3]), int.Parse(arrTimeFields[4]), int.Parse(arrTimeFields[5]),
                                DateTimeKind.Utc);
        }

        /// <summary>
        /// Parse MESSAGE_ENCODING field.
        /// </summary>
        /// <param name="strField">MESSAGE_ENCODING`s xml value</param>
        /// <returns>OrbcommMessageEncoding</returns>
        public static OrbcommMessageEncoding ParseMessageEncoding(string strField)
        {
            //Replace spaces with _
            strField = strField.Replace(' ', '_');

            // Spaces become underscores and the match ignores case, so a value written as 'a b'
            // matches a member named A_B; a name that matches nothing throws ArgumentException.
            // The three parsers below follow the same rule.
            return (OrbcommMessageEncoding)Enum.Parse(typeof(OrbcommMessageEncoding), strField, true);
        }

        /// <summary>
        /// Parse MESSAGE_FLAG field.
        /// </summary>
        /// <param name="strField">MESSAGE_FLAG`s xml value</param>
        /// <returns>OrbcommMessageFlag</returns>
        public static OrbcommMessageFlag ParseMessageFlag(string strField)
        {
            //Replace spaces with _
            strField = strField.Replace(' ', '_');

            return (OrbcommMessageFlag)Enum.Parse(typeof(OrbcommMessageFlag), strField, true);
        }

        /// <summary>
        /// Parse MESSAGE_DIRECTION field.
        /// </summary>
        /// <param name="strField">MESSAGE_DIRECTION`s xml value</param>
        /// <returns>OrbcommMessageDirection</returns>
        public static OrbcommMessageDirection ParseMessageDirection(string strField)
        {
            //Replace spaces with _
            strField = strField.Replace(' ', '_');

            return (OrbcommMessageDirection)Enum.Parse(typeof(OrbcommMessageDirection), strField, true);
        }


        /// <summary>
        /// Parse OrbcommMessageStatus field.
        /// </summary>
        /// <param name="strField">OrbcommMessageStatus`s xml value</param>
        /// <returns>OrbcommMessageStatus</returns>
        public static OrbcommMessageStatus ParseMessageStatus(string strField)
        {
            //Replace spaces with _
            strField = strField.Replace(' ', '_');

            return (OrbcommMessageStatus)Enum.Parse(typeof(OrbcommMessageStatus), strField, true);
        }
    }
}
