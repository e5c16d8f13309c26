using System.Collections.Generic;

namespace WelmeRel.Reporting.v3.Output
{
	/// <summary>
	/// A generated report: its tables of formatted rows, ready for a renderer.
	/// </summary>
	public class ReportOutput
	{
		private readonly List<Table> m_lstTables = new List<Table>();

		public ReportOutput()
		{
		}

		public ReportOutput(IEnumerable<Table> tables)
		{
			if (tables != null)
				m_lstTables.AddRange(tables);
		}

		public List<Table> Tables
		{
			get { return m_lstTables; }
		}

		/// <summary>
		/// True when no table holds an item row (the query gave no data).
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				foreach (Table table in m_lstTables)
				{
					foreach (Row row in table.Rows)
					{
						if (row.Kind == Row.KIND_ITEM)
							return false;
					}
				}
				return true;
			}
		}
	}
}
