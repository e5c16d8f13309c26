using System.Collections.Generic;

namespace WelmeRel.Reporting.v3.Output
{
	/// <summary>
	/// One output row. Kind is "h" (header), "i" (item) or "f" (footer); Refenrce names the template
	/// row it came from as kind_level_row, e.g. "h_1_0" is the first header row of region 1.
	/// </summary>
	public class Row
	{
		public const string KIND_HEADER = "h";
		public const string KIND_ITEM = "i";
		public const string KIND_FOOTER = "f";

		private readonly string m_strKind;
		private readonly string m_strReference;
		private readonly List<Cell> m_lstCells;

		public Row(string strKind, int iLevel, int iRow, List<Cell> cells)
		{
			m_strKind = strKind;
			m_strReference = string.Format("{0}_{1}_{2}", strKind, iLevel, iRow);
			m_lstCells = cells ?? new List<Cell>();
		}

		public string Kind
		{
			get { return m_strKind; }
		}

		public string Refenrce
		{
			get { return m_strReference; }
		}

		public List<Cell> Cells
		{
			get { return m_lstCells; }
		}

		/// <summary>
		/// Position of an item row in its group (0 based); used for alternating row styles.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// The template row this row was made from.
		/// </summary>
		public RegionRow MetaRow { get; set; }
	}
}
