using System.Xml.Serialization;
using Privitix.Serialization;
using WelmeRel.Reporting.v3.StyleClasses;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A row template of a region header, item or footer.
	/// </summary>
	[Serialize]
	public class RegionRow
	{
		private string m_strID;
		private ColumnCollection m_columns;
		private Layout m_layout;

		public RegionRow()
		{
		}

		[XmlAttribute("id")]
		[Serialize("id")]
		public string ID
		{
			get { return m_strID; }
			set { m_strID = value; }
		}

		[XmlArray("Columns")]
		[XmlArrayItem(ElementName = "Column", Type = typeof(RegionColumn))]
		[Serialize(ArrayItemType = typeof(RegionColumn))]
		public ColumnCollection Columns
		{
			get
			{
				// The prefix is taken from the ID on first access: ID "r1" gives "r1_col", no ID
				// gives "col". Setting the ID after Columns was read does not change it.
				if (m_columns == null)
					m_columns = new ColumnCollection(string.IsNullOrEmpty(m_strID) ? "col" : m_strID + "_col");
				return m_columns;
			}
			set { m_columns = value; }
		}

		[XmlElement("layout")]
		[Serialize]
		public Layout Layout
		{
			get
			{
				// Created on first access, so Layout is never null.
				if (m_layout == null)
					m_layout = new Layout();
				return m_layout;
			}
			set { m_layout = value; }
		}
	}

	/// <summary>
	/// The rows of a region's header, item or footer.
	/// </summary>
	[Serialize]
	public class RegionTemplate
	{
		private RowCollection m_rows;
		/// <summary>
		/// The prefix is fixed at construction; the default constructor uses "row".
		/// </summary>
		private readonly string m_strPrefix;

		public RegionTemplate()
			: this("row")
		{
		}

		public RegionTemplate(string strPrefix)
		{
			m_strPrefix = strPrefix;
		}

		[XmlArray("Rows")]
		[XmlArrayItem(ElementName = "Row", Type = typeof(RegionRow))]
		[Serialize(ArrayItemType = typeof(RegionRow))]
		public RowCollection Rows
		{
			get
			{
				if (m_rows == null)
					m_rows = new RowCollection(m_strPrefix);
				return m_rows;
			}
			set { m_rows = value; }
		}
	}
}
