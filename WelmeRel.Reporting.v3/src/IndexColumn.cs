/*
 * Holds one index column's name, position and sort direction as a value that cannot change after
 * construction. Equality and hashing both treat the name case-insensitively and also compare Order
 * and Direction. ExportXML writes a Column element with Name, Order and Direction children, and
 * ImportXML reads that layout back, requiring all three.
 */
using System;
using System.Collections;
using Privitix.Templating;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Represents a column of an index in the database.
    /// </summary>
    public class IndexColumn
    {
        /// <summary>
        /// Order is stored as given, with no range check; Index sorts its columns by it.
        /// </summary>
        public IndexColumn(string strName, int iOrder, ColumnDirection direction)
        {
            if (string.IsNullOrEmpty(strName))
                throw new ArgumentException("Name null or empty.");

            m_strName = strName;
            m_iOrder = iOrder;
            m_direction = direction;
        }

        public string Name
        {
            get { return m_strName; }
        }

        public int Order
        {
            get { return m_iOrder; }
        }

        public ColumnDirection Direction
        {
            get { return m_direction; }
        }

        /// <summary>
        /// Overridden. <see cref="object.Equals(object)"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            IndexColumn other = obj as IndexColumn;
            if (other == null)
                return false;

            return (other.Direction == this.Direction) &&
                    (other.Order == this.Order) &&
                    (string.Compare(other.Name, this.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Overridden. <see cref="object.GetHashCode()"/>
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the parts as ((Order*29)+Direction)*29 plus the case-insensitive name hash,
            // so names that differ only in case hash alike, as Equals requires.
            int hashCode = this.Order.GetHashCode();
            hashCode = (hashCode * 29) + this.Direction.GetHashCode();
            hashCode = (hashCode * 29) + new CaseInsensitiveHashCodeProvider(System.Globalization.CultureInfo.InvariantCulture).GetHashCode(this.Name);

            return hashCode;
        }

        public override string ToString()
        {
            // Gives name, order and direction separated by spaces; a column "Id" with Order 1
            // gives "Id 1 " followed by the direction's name.
            return (this.Name != null ? this.Name : "") + " " + this.Order + " " + this.Direction.ToString(); ;
        }

        public void ExportXML(TemplateXmlWriter writer)
        {
            writer.WriteStartElement("Column");
            writer.WriteValue("Name", this.Name);
            writer.WriteValue("Order", this.Order);
            writer.WriteValue("Direction", this.Direction);
            writer.WriteEndElement(); // Column
        }

        /// <summary>
        /// Rejects any element not named Column before reading its children.
        /// </summary>
        public static IndexColumn ImportXML(TemplateXmlNode node)
        {
            if (node.Node.Name != "Column")
                throw new InvalidOperationException("Column node expected");

            string strName = m_GetMandatoryNode(node, "Name").ReadValue<string>();
            int iOrder = m_GetMandatoryNode(node, "Order").ReadValue<int>();
            // Direction is parsed from its text ignoring case; text that cannot be parsed makes
            // Enum.Parse throw.
            ColumnDirection direction = (ColumnDirection) Enum.Parse(typeof(ColumnDirection), m_GetMandatoryNode(node, "Direction").ReadValue<string>(), true);

            return new IndexColumn(strName, iOrder, direction);
        }

        #region Private

        /// <summary>
        /// Throws when the ggs:-prefixed child is absent, so every value that ImportXML reads must
        /// be present.
        /// </summary>
        private static TemplateXmlNode m_GetMandatoryNode(TemplateXmlNode node, string strKey)
        {
            TemplateXmlNode childNode = node.SelectSingleNode("ggs:" + strKey);
            if (childNode.Node == null)
                throw new InvalidOperationException("Column -> " + strKey + " node is missing");

            return childNode;
        }

        #endregion

        #region Member variables

        private string m_strName;
        private int m_iOrder;
        private ColumnDirection m_direction;

        #endregion
    }
}
