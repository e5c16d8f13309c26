/*
 * A key/value pair handed to deploy operations. It round-trips through XML as a
 * DeployOperationParameter element with Key and Value children via Import and Export. The
 * two-argument constructor and Import both require a key and a value to be present at the end.
 * Clone and equality work on those two strings only.
 */
using static Privitix.Serialization.Xml;
using System;
using System.Xml;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Deploy.Operation
{
    [Serialize()]
    public class DeployOperationParameter : IImportable, IExportable
    {
        /// <summary>
        /// Leaves Key and Value null so Import can fill them. Clone throws until both are set.
        /// </summary>
        public DeployOperationParameter()
        {
            
        }

        public DeployOperationParameter(string strKey, string strValue)
        {
            if (strKey == null)
            {
                // Both arguments must be non-null, but empty strings are accepted.
                throw new ArgumentException("strKey can not be null");
            }

            if (strValue == null)
            {
                throw new ArgumentException("strValue can not be null");
            }

            m_strKey = strKey;
            m_strValue = strValue;
        }

        /// <summary>
        /// Creates a copy of the current DeployOperationParameter object.
        /// </summary>
        /// <returns>A copy of the current DeployOperationParameter object.</returns>
        public DeployOperationParameter Clone()
        {
            if (m_strKey == null)
            {
                throw new InvalidOperationException("Key not initialized");
            }

            if (m_strValue == null)
            {
                throw new InvalidOperationException("Value not initialized");
            }

            // Builds new string instances from the character arrays, so the copy does not share
            // string objects with the original.
            DeployOperationParameter deployOperationParameterCopy = new DeployOperationParameter(new String(m_strKey.ToCharArray()), new String(m_strValue.ToCharArray()));
            return deployOperationParameterCopy;

        }

        string m_strKey;
        [Privitix.Serialization.Serialize()]
        public string Key
        {
            get
            {
                return m_strKey;
            }
            // The setter is private, so outside code can set the key only through a constructor or
            // Import.
            private set
            {
                m_strKey = value;
            }
        }

        string m_strValue;
        [Privitix.Serialization.Serialize()]
        public string Value
        {
            get
            {
                return m_strValue;
            }
            private set
            {
                m_strValue = value;
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = m_strKey != null ? m_strKey.GetHashCode() : 0;
            // XORs the two string hashes, treating a null member as 0.
            hashCode = m_strValue != null ? hashCode ^ m_strValue.GetHashCode() : hashCode ^ 0;
            return hashCode;

        }

        public override bool Equals(object obj)
        {
            bool bRet = false;
            DeployOperationParameter deployParam = obj as DeployOperationParameter;
            if (deployParam != null)
            {
                // Equality is decided by comparing hash codes alone. No field-by-field comparison
                // follows.
                bRet = this.GetHashCode() == deployParam.GetHashCode();
            }

            return bRet;
        }


        #region IImportable Members

        public void Import(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentException("reader can not be null");
            }

            // The reader must be positioned on the DeployOperationParameter start element.
            // Otherwise nothing is read and the checks below throw unless the fields were already
            // set.
            if ((reader.NodeType == XmlNodeType.Element) &&
                        (reader.LocalName == "DeployOperationParameter"))
            {
                // Reads forward until the matching end element, taking the text of the Key and
                // Value children. ReadString consumes each child's text.
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) &&
                        (reader.LocalName == "Key"))
                    {
                        m_strKey = reader.ReadString();
                    }
                    else if ((reader.NodeType == XmlNodeType.Element) &&
                        (reader.LocalName == "Value"))
                    {
                        m_strValue = reader.ReadString();
                    }

                    if ((reader.NodeType == XmlNodeType.EndElement) &&
                        (reader.LocalName == "DeployOperationParameter"))
                        break;
                }
            }

            // A missing Key or Value child makes Import fail with InvalidOperationException.
            if (m_strKey == null)
            {
                throw new InvalidOperationException("Key not initialized");
            }

            if (m_strValue == null)
            {
                throw new InvalidOperationException("Value not initialized");
            }

        }

        #endregion

        #region IExportable Members

        public void Export(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentException("writer can not be null");
            }

            // Writes the same element layout that Import expects, so exported output can be
            // imported again.
            writer.WriteStartElement("DeployOperationParameter");

            writer.WriteStartElement("Key");
            writer.WriteString(m_strKey);
            writer.WriteEndElement();

            writer.WriteStartElement("Value");
            writer.WriteString(m_strValue);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion
    }
}
