/*
 * Models a database index as a name plus a column list that holds no two columns with the same
 * name, ignoring case, and is kept sorted by each column's Order and then by name. Columns enter
 * only through AddColumn, whether from either constructor or from ImportXML, which rebuilds an
 * index from the XML that ExportXML writes. Equality ignores case in the index name and compares
 * column sets, and the hash walks the sorted list, so equal indexes hash alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.Templating;
using System.Collections.ObjectModel;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Represents an index in the database.
    /// </summary>
    public class Index
    {
        public Index(string strName) : this(strName, null) {}

        /// <summary>
        /// A null list gives an empty index; each given column goes through AddColumn, so
        /// duplicates throw here too.
        /// </summary>
        public Index(string strName, List<IndexColumn> listColumns)
        {
            if (string.IsNullOrEmpty(strName))
                throw new ArgumentException("Name null or empty.");

            m_strName = strName;
            m_listColumns = new List<IndexColumn>();
            if (listColumns != null)
            {
                foreach (IndexColumn column in listColumns)
                    AddColumn(column);
            }
        }

        public string Name
        {
            get { return m_strName; }
        }

        public ReadOnlyCollection<IndexColumn> Columns
        {
            get
            {
                return m_listColumns.AsReadOnly(); // We only want to change with "AddColumn" and "RemoveColumns"
            }
        }

        public void AddColumn(IndexColumn column)
        {
            if (column == null)
                throw new ArgumentNullException("Column is null");

            // Names are compared ignoring case, so "Id" and "ID" count as the same column even
            // when Order or Direction differ.
            if (m_listColumns.Exists(delegate(IndexColumn c) { return string.Compare(c.Name, column.Name, StringComparison.InvariantCultureIgnoreCase) == 0; }))
                throw new InvalidOperationException("Column is already part of the index: " + column.Name);

            m_listColumns.Add(column);
            // Re-sorted after every add: columns "c" with Order 2, "b" with Order 1 and "a" with
            // Order 1 end up as a, b, c.
            m_listColumns.Sort(delegate(IndexColumn a, IndexColumn b)
                {
                    if (a.Order < b.Order) return -1;
                    else if (a.Order > b.Order) return 1;
                    else return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
                });
        }

        public void RemoveColumns()
        {
            m_listColumns.Clear();
        }

        public int Count
        {
            get { return m_listColumns.Count; }
        }

        /// <summary>
        /// Overridden. <see cref="object.Equals(object)"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Index other = obj as Index;
            // The same count, plus every column of this index being found in the other, means both
            // hold the same set, since neither list can contain duplicates.
            if ((other == null) ||
                    !(string.Compare(other.Name, m_strName, StringComparison.InvariantCultureIgnoreCase) == 0) ||
                    !(other.Count == this.Count))
            {
                return false;
            }

            foreach (IndexColumn column in m_listColumns)
            {
                if (!other.Columns.Contains(column))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Overridden. <see cref="object.GetHashCode()"/>
        /// </summary>
        public override int GetHashCode()
        {
            // The name hash ignores case to match Equals; each column then folds in as hash*29
            // plus its own hash, wrapping on overflow in C#'s default unchecked context, and the
            // sorted order gives equal indexes the same sequence.
            int hashCode = new CaseInsensitiveHashCodeProvider(System.Globalization.CultureInfo.InvariantCulture).GetHashCode(m_strName);
            foreach (IndexColumn column in m_listColumns)
            {
                hashCode = (hashCode * 29) + column.GetHashCode();
            }

            return hashCode;
        }

        public void ExportXML(TemplateXmlWriter writer)
        {
            writer.WriteStartElement("Index");
            writer.WriteValue("Name", this.Name);

            writer.WriteStartElement("Columns");
            foreach (IndexColumn column in m_listColumns)
            {
                column.ExportXML(writer);
            }

            writer.WriteEndElement(); // Columns
            writer.WriteEndElement(); // Index
        }

        public static Index ImportXML(TemplateXmlNode node)
        {
            // Expects the element layout that ExportXML writes; child nodes are looked up with the
            // ggs: prefix.
            if (node.Node.Name != "Index")
                throw new InvalidOperationException("Index node expected");

            TemplateXmlNode nameNode = node.SelectSingleNode("ggs:Name");
            Index index = new Index(nameNode.ReadValue<string>());

            TemplateXmlNode columnsNode = node.SelectSingleNode("ggs:Columns");
            // An empty Columns element is accepted and yields an index with no columns; only a
            // missing one throws.
            if (columnsNode.Node == null)
            {
                throw new InvalidOperationException("Columns node is missing");
            }

            foreach (TemplateXmlNode columnNode in columnsNode.SelectNodes("*"))
            {
                IndexColumn column = IndexColumn.ImportXML(columnNode);
                if (column != null)
                {
                    index.AddColumn(column);
                }
            }

            return index;
        }

        #region Member variables

        private string m_strName;
        private List<IndexColumn> m_listColumns;

        #endregion
    }
}
