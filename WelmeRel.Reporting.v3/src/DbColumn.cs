/*
 * Identifies a database column by source table, name and CLR type, with value equality over all
 * three fields.
 */
using System;

namespace WelmeRel.Reporting.v3
{
	public struct DbColumn
	{
		private Type m_Type;
		private string m_strName;
		private string m_strTable;


		public DbColumn(string strTable, string strName, Type type)
		{
			m_strTable = strTable;
			m_strName = strName;
			m_Type = type;
		}

		public string SourceTable
		{
			get
			{
				return m_strTable;
			}
		}

		public string ColumnName
		{
			get
			{
				return m_strName;
			}
		}

		public Type DataType
		{
			get
			{
				return m_Type;
			}
		}

		/// <summary>
		/// True only when all three fields are null, which is also what default(DbColumn) holds.
		/// </summary>
		public static bool IsEmpty(DbColumn col)
		{
			return col.Equals(new DbColumn(null, null, null));
		}

		#region Object members

		public override bool Equals(object obj)
		{
			if (!(obj is DbColumn))
				return false;
			DbColumn other = (DbColumn)obj;
			return m_strName == other.m_strName &&
				m_strTable == other.m_strTable &&
				object.Equals(m_Type, other.m_Type);
		}

		/// <summary>
		/// A null field contributes 0; because of the XOR, a name and table with the same string
		/// cancel each other out.
		/// </summary>
		public override int GetHashCode()
		{
			return
				(m_strName == null ? 0 : m_strName.GetHashCode()) ^
				(m_Type == null ? 0 : m_Type.GetHashCode()) ^
				(m_strTable == null ? 0 : m_strTable.GetHashCode());
		}

		/// <summary>
		/// Returns only the name, so same-named columns from different tables print alike.
		/// </summary>
		public override string ToString()
		{
			return m_strName;
		}

		#endregion
	}
}
