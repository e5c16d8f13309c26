using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Privitix.Serialization;
using WelmeRel.Reporting.v3.Output;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// One grouping level of a table layout. Rows whose Expression gives the same text form a
	/// group; each group gets the header rows, then the next level (or its item rows at the last
	/// level), then the footer rows. Region 0 also gives the item rows and the item sort order.
	/// </summary>
	[Serialize]
	public class RegionDefinition
	{
		private string m_strName;
		private string m_strExpression;
		private string m_strSortExpression;
		private string m_strSortDirection;
		private bool m_bPageBreak;
		private bool m_bRepeatHeader;
		private int m_iLevel;
		private RegionTemplate m_header;
		private RegionTemplate m_item;
		private RegionTemplate m_footer;

		public RegionDefinition()
		{
		}

		/// <param name="strExpression">Grouping expression, e.g. "[UserID]"; empty for one group.</param>
		public RegionDefinition(string strExpression)
		{
			m_strExpression = strExpression;
		}

		[XmlAttribute("name")]
		[Serialize]
		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		[XmlAttribute("expression")]
		[Serialize]
		public string Expression
		{
			get { return m_strExpression; }
			set { m_strExpression = value; }
		}

		[XmlAttribute("sortExpression")]
		[Serialize]
		public string SortExpression
		{
			get { return m_strSortExpression; }
			set { m_strSortExpression = value; }
		}

		/// <summary>
		/// "ASC" or "DESC".
		/// </summary>
		[XmlAttribute("sortDirection")]
		[Serialize]
		public string SortDirection
		{
			get { return m_strSortDirection; }
			set { m_strSortDirection = value; }
		}

		/// <summary>
		/// Start each group of this region on a new page.
		/// </summary>
		[XmlAttribute("pageBreak")]
		[Serialize]
		public bool PageBreak
		{
			get { return m_bPageBreak; }
			set { m_bPageBreak = value; }
		}

		/// <summary>
		/// Repeat the header rows of this region at the top of each page.
		/// </summary>
		[XmlAttribute("repeatHeader")]
		[Serialize]
		public bool RepeatHeader
		{
			get { return m_bRepeatHeader; }
			set { m_bRepeatHeader = value; }
		}

		/// <summary>
		/// Position in the table's regions; set when the region is added.
		/// </summary>
		[XmlIgnore]
		public int Level
		{
			get { return m_iLevel; }
			set { m_iLevel = value; }
		}

		[XmlElement("Header")]
		[Serialize]
		public RegionTemplate Header
		{
			get
			{
				if (m_header == null)
					m_header = new RegionTemplate("h");
				return m_header;
			}
			set { m_header = value; }
		}

		[XmlElement("Item")]
		[Serialize]
		public RegionTemplate Item
		{
			get
			{
				if (m_item == null)
					m_item = new RegionTemplate("i");
				return m_item;
			}
			set { m_item = value; }
		}

		[XmlElement("Footer")]
		[Serialize]
		public RegionTemplate Footer
		{
			get
			{
				if (m_footer == null)
					m_footer = new RegionTemplate("f");
				return m_footer;
			}
			set { m_footer = value; }
		}

		/// <summary>
		/// True when the region has no rows at all.
		/// </summary>
		public bool IsEmpty()
		{
			return Header.Rows.Count == 0 && Item.Rows.Count == 0 && Footer.Rows.Count == 0;
		}

		/// <summary>
		/// Splits rows into groups by this region's key (the hash of the expression's text, which
		/// FilteredTableFactory puts in DataRowContainer.Index[Level]), in order of first appearance.
		/// </summary>
		public IEnumerable<List<DataRowContainer>> Build(List<DataRowContainer> source)
		{
			Dictionary<int, List<DataRowContainer>> diGroups = new Dictionary<int, List<DataRowContainer>>();
			List<List<DataRowContainer>> lstGroups = new List<List<DataRowContainer>>();
			foreach (DataRowContainer row in source)
			{
				int iKey = (row.Index != null && row.Index.Length > m_iLevel) ? row.Index[m_iLevel] : 0;
				List<DataRowContainer> group;
				if (!diGroups.TryGetValue(iKey, out group))
				{
					group = new List<DataRowContainer>();
					diGroups[iKey] = group;
					lstGroups.Add(group);
				}
				group.Add(row);
			}
			return lstGroups;
		}

		/// <summary>
		/// All rows as one group (a region without expression).
		/// </summary>
		public IEnumerable<List<DataRowContainer>> BuildNOP(List<DataRowContainer> source)
		{
			return new List<DataRowContainer>[] { source };
		}

		public List<Row> ApplyHeaderTemplate(List<DataRowContainer> rows, ReportGenerationContext context)
		{
			return ApplyTemplate(Header, Row.KIND_HEADER, new RegionRowVariableResolver(rows, context), context, 0);
		}

		public List<Row> ApplyFooterTemplate(List<DataRowContainer> rows, ReportGenerationContext context)
		{
			return ApplyTemplate(Footer, Row.KIND_FOOTER, new RegionRowVariableResolver(rows, context), context, 0);
		}

		public List<Row> ApplyItemTemplate(DataRowContainer row, ReportGenerationContext context)
		{
			return ApplyTemplate(Item, Row.KIND_ITEM, new RegionRowVariableResolver(row, context), context, 0);
		}

		private List<Row> ApplyTemplate(RegionTemplate template, string strKind, RegionRowVariableResolver resolver, ReportGenerationContext context, int iIndex)
		{
			List<Row> lstRows = new List<Row>();
			for (int iRow = 0; iRow < template.Rows.Count; iRow++)
			{
				RegionRow regionRow = template.Rows[iRow];
				if (!regionRow.Layout.Visible)
					continue;

				List<Cell> lstCells = new List<Cell>();
				foreach (RegionColumn column in regionRow.Columns)
				{
					lstCells.Add(new Cell(column, context.FormatCell(column, resolver)));
				}

				Row row = new Row(strKind, m_iLevel, iRow, lstCells);
				row.MetaRow = regionRow;
				row.Index = iIndex;
				lstRows.Add(row);
			}
			return lstRows;
		}
	}
}
