using System;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3.Output
{
	/// <summary>
	/// The rows made from one query result with the layout of a table definition.
	/// </summary>
	public class Table
	{
		private readonly TableDefinition m_tableDefinition;
		private readonly List<Row> m_lstRows;

		public Table(TableDefinition tableDefinition, List<Row> rows)
		{
			if (tableDefinition == null)
				throw new ArgumentNullException("tableDefinition", "tableDefinition is null.");

			m_tableDefinition = tableDefinition;
			m_lstRows = rows ?? new List<Row>();
		}

		public TableDefinition TableDefinition
		{
			get { return m_tableDefinition; }
		}

		public List<Row> Rows
		{
			get { return m_lstRows; }
		}
	}
}
