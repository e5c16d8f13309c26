/*
 * Wraps a DataRow with its per-region key array and sort-key array, plus Previous and Next
 * delegates that give templates access to neighbouring rows.
 */
using System;
using System.Data;

namespace WelmeRel.Reporting.v3
{
	public struct DataRowContainer
	{
		public delegate DataRowContainer PreviousNext();

		private DataRow m_dr;
		private int[] m_inx;
		private string[] m_inxSort;

		public DataRowContainer(int[] inx, string[] inxSort, DataRow dr)
		{
			this.m_inx = inx;
			this.m_inxSort = inxSort;
			this.m_dr = dr;
			// A constructed container starts with neighbours that return an empty container whose
			// DataRow is null; a default struct has null delegates instead.
			Previous = delegate { return new DataRowContainer(); };
			Next = delegate { return new DataRowContainer(); };

		}

		public DataRow DataRow
		{
			get
			{
				return m_dr;
			}
		}

		public int[] Index
		{
			get
			{
				return m_inx;
			}
		}

		public string[] SortIndex
		{
			get
			{
				return m_inxSort;
			}
		}

		/// <summary>
		/// Requires a DataRow; a missing column or a value that is not IComparable, such as DBNull,
		/// gives false.
		/// </summary>
		public bool ContainsSortableKey(string field)
		{
			return (m_dr.Table.Columns.Contains(field) && m_dr[field] is IComparable);
		}

		public PreviousNext Previous;
		public PreviousNext Next;
	}
}
