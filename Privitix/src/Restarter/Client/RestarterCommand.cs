using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Privitix.Restarter.Client
{
    /// <summary>
    /// Contains the information of a Restart service command. The object allows requests to be serialized as XML
    /// via the System.Xml.Serialization.IXmlSerializable interface.
    /// </summary>
    public class RestarterCommand : IXmlSerializable
    {
        /// <summary>
        /// Stays Undefined until set by the constructor or by ReadXml.
        /// </summary>
        private RestarterAction m_action = RestarterAction.Undefined;
        private RestarterTarget m_target = RestarterTarget.Undefined;
        private string m_strTargetName = null;

        /// <summary>
        /// May be null. Argument then returns null, and WriteXml writes no Argument elements.
        /// </summary>
        private ListDictionary m_listArguments = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public RestarterCommand()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action">Action to take</param>
        /// <param name="target">The target of the action</param>
        /// <param name="strTargetName">The name of the target when applicable</param>
        /// <param name="listArguments">A list of arguments for the service</param>
        public RestarterCommand(RestarterAction action, RestarterTarget target, string strTargetName, ListDictionary listArguments)
        {
            this.m_action = action;
            this.m_target = target;
            this.m_strTargetName = strTargetName;
            this.m_listArguments = listArguments;
        }

        /// <summary>
        /// Gets the action
        /// </summary>
        public RestarterAction Action
        {
            get { return m_action; }
        }

        /// <summary>
        /// Gets the target
        /// </summary>
        public RestarterTarget Target
        {
            get { return m_target; }
        }

        /// <summary>
        /// Gets the target name
        /// </summary>
        public string TargetName
        {
            get { return m_strTargetName; }
        }
        /// <summary>
        /// Gets the value of a given argument
        /// </summary>
        /// <param name="strName">Name of argument</param>
        /// <returns>The argument</returns>
        public string Argument(string strName)
        {
            // An unknown name also returns null. Values are cast to string, so a non-string value
            // throws InvalidCastException.
            return m_listArguments != null ? (string)m_listArguments[strName] : null;
        }

        /// <summary>
        /// Gets a string representation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, a default-constructed command gives "Undefined, Undefined, ".
            return m_action.ToString() + ", " + this.m_target.ToString() + ", " + (m_strTargetName != null ? m_strTargetName : "");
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
            // Arguments are replaced, not merged. A list passed to the constructor is the same
            // object, so the caller's list is cleared too.
            if (m_listArguments == null)
            {
                m_listArguments = new ListDictionary();
            }
            m_listArguments.Clear();

            // Walks nodes from the reader's current position and stops at the closing Restarter
            // tag or at the end of input. Elements are matched by local name only.
            while (true)
            {
                if (reader.LocalName == "Command")
                {
                    string strAction = reader.GetAttribute("Action");
                    string strTarget = reader.GetAttribute("Target");
                    m_strTargetName = reader.GetAttribute("Name");

                    // Reset first, so a missing or unrecognised attribute gives Undefined rather
                    // than the previous value.
                    m_action = RestarterAction.Undefined;
                    if (strAction != null)
                    {
                        foreach (string strName in Enum.GetNames(typeof(RestarterAction)))
                        {
                            // Case-insensitive match against enum names only, so numeric text
                            // never matches even though Enum.Parse would accept it.
                            if (String.Compare(strName, strAction, true) == 0)
                            {
                                m_action = (RestarterAction)Enum.Parse(typeof(RestarterAction), strName);
                                break;
                            }
                        }
                    }

                    m_target = RestarterTarget.Undefined;
                    if (strTarget != null)
                    {
                        foreach (string strName in Enum.GetNames(typeof(RestarterTarget)))
                        {
                            if (String.Compare(strName, strTarget, true) == 0)
                            {
                                m_target = (RestarterTarget)Enum.Parse(typeof(RestarterTarget), strName);
                                break;
                            }
                        }
                    }

                    reader.MoveToElement();
                }

                else if (reader.LocalName == "Argument")
                {
                    string strName = reader.GetAttribute("Name");
                    string strValue = reader.GetAttribute("Value");

                    // ListDictionary.Add throws on a repeated name and on a missing Name
                    // attribute, which aborts the read.
                    m_listArguments.Add(strName, strValue);

                    reader.MoveToElement();
                }

                else if (reader.LocalName == "Restarter")
                {
                    // Only the end tag stops the loop; the opening Restarter tag is skipped.
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }

                // Read the next tag; a reply cut short ends the loop.
                if (!reader.Read())
                    break;
            }
        }

        /// <summary>
        /// Create an XML object and write it to the given XML writer.  The response is meant to be sent to the Restart service.
        /// </summary>
        /// <param name="writer">The XML writer to write the request to</param>
        public void WriteXml(XmlWriter writer)
        {
            String tagName;

            // Writes Restarter, then one Command element, then one Argument element per entry.
            // This is the shape ReadXml reads back.
            writer.WriteStartElement("Restarter");

            tagName = "Command";
            writer.WriteStartElement(tagName);

            writer.WriteStartAttribute("Action");
            // Enum names are written as is; ReadXml matches them case-insensitively.
            writer.WriteString(m_action.ToString());
            writer.WriteEndAttribute();

            writer.WriteStartAttribute("Target");
            writer.WriteString(m_target.ToString());
            writer.WriteEndAttribute();

            // The Name attribute is omitted when null, so ReadXml reads it back as null.
            if (m_strTargetName != null)
            {
                writer.WriteStartAttribute("Name");
                writer.WriteString(m_strTargetName);
                writer.WriteEndAttribute();
            }

            writer.WriteEndElement();

            if (m_listArguments != null)
            {
                foreach (string strName in m_listArguments.Keys)
                {
                    writer.WriteStartElement("Argument");

                    writer.WriteStartAttribute("Name");
                    writer.WriteString(strName);
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("Value");
                    writer.WriteString((string)m_listArguments[strName]);
                    writer.WriteEndAttribute();

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
