using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Privitix.Restarter.Client
{
    /// <summary>
    /// Contains a response from the Restart service.  The object allows responses to be deserialized as XML
    /// via the System.Xml.Serialization.IXmlSerializable interface.
    /// </summary>
    public class RestarterResponse : IXmlSerializable
    {
        private RestarterStatus m_status = RestarterStatus.Undefined;

        /// <summary>
        /// Constructor
        /// </summary>
        public RestarterResponse()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="status">The status of the response</param>
        public RestarterResponse(RestarterStatus status)
        {
            this.m_status = status;
        }

        /// <summary>
        /// Gets the status
        /// </summary>
        public RestarterStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Gets a string representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return m_status.ToString();
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <returns></returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Populates the object by reading from an XML reader.  The Restarter service sends the response as an XML object.
        /// </summary>
        /// <param name="reader">The XML reader that holds the response from the service</param>
        public void ReadXml(XmlReader reader)
        {
            bool bDone = true;

            do
            {
                if (reader.LocalName == "Response")
                {
                    string strStatus = reader.GetAttribute("Status");

                    this.m_status = RestarterStatus.Undefined;
                    if (strStatus != null)
                    {
                        foreach (string strName in Enum.GetNames(typeof(RestarterStatus)))
                        {
                            if (String.Compare(strName, strStatus, true) == 0)
                            {
                                this.m_status = (RestarterStatus)Enum.Parse(typeof(RestarterStatus), strName);
                                break;
                            }
                        }
                    }

                    reader.MoveToElement();
                }

                else if (reader.LocalName == "Restarter")
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }

                // Read the next tag; a reply cut short ends the loop.
                if (!reader.Read())
                    break;
            }
            while (bDone);
        }

        /// <summary>
        /// Create an XML object and write it to the given XML writer.  The response is meant to be sent to the Restart service.
        /// </summary>
        /// <param name="writer">The XML writer to write the request to</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Restarter");

            writer.WriteStartElement("Response");

            writer.WriteStartAttribute("Status");
            writer.WriteString(this.m_status.ToString());
            writer.WriteEndAttribute();

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion
    }
}
