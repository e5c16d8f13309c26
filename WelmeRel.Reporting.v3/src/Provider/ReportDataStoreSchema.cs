using System;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// The value slots of the report data store: typed columns of reportv3_data_store and of its
	/// extension table reportv3_data_store_ext01 that provider columns are mapped to.
	/// </summary>
	public static class ReportDataStoreSchema
	{
		public const string TABLE = "reportv3_data_store";
		public const string EXT_TABLE = "reportv3_data_store_ext01";

		private static readonly DbColumn[] m_arrColumns = m_Create();

		/// <summary>
		/// All slots; each type's slots in order (main table first).
		/// </summary>
		public static DbColumn[] Columns
		{
			get { return (DbColumn[])m_arrColumns.Clone(); }
		}

		private static DbColumn[] m_Create()
		{
			List<DbColumn> lst = new List<DbColumn>();
			m_Add(lst, "int", typeof(int), 1, 5, TABLE);
			m_Add(lst, "int", typeof(int), 6, 10, EXT_TABLE);
			m_Add(lst, "lng", typeof(long), 1, 3, TABLE);
			m_Add(lst, "dbl", typeof(double), 1, 10, TABLE);
			m_Add(lst, "dbl", typeof(double), 11, 20, EXT_TABLE);
			m_Add(lst, "str", typeof(string), 1, 10, TABLE);
			m_Add(lst, "str", typeof(string), 11, 20, EXT_TABLE);
			m_Add(lst, "dt", typeof(DateTime), 1, 3, TABLE);
			m_Add(lst, "dt", typeof(DateTime), 4, 6, EXT_TABLE);
			m_Add(lst, "bool", typeof(bool), 1, 3, TABLE);
			m_Add(lst, "bool", typeof(bool), 4, 6, EXT_TABLE);
			m_Add(lst, "ts", typeof(TimeSpan), 1, 3, EXT_TABLE);
			return lst.ToArray();
		}

		private static void m_Add(List<DbColumn> lst, string strPrefix, Type type, int iFrom, int iTo, string strTable)
		{
			for (int i = iFrom; i <= iTo; i++)
				lst.Add(new DbColumn(strTable, string.Format("{0}_{1:00}", strPrefix, i), type));
		}
	}
}
