/*
 * Creates, fills and trims versioned report tables, one per query name and version, each named
 * from a fixed prefix, the validated query name and a version suffix. Subclasses supply the
 * dialect-specific parts: the primary key clause, the index statement pattern, and the drop,
 * create and cleanup statements. This base class builds the column list, the index statements and
 * the range DELETE from those parts. Rows are staged by AddRows in the inherited DataSet under the
 * source table's name and written by Update, which then clears the staged rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Privitix.DAO;
using NLog;
using System.Xml.Serialization;
using WelmeRel.Reporting.v3.Provider;
using Privitix;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.v3.DAO
{
	/// <summary>
	/// Data accsess object for manipulating speed-table for reports. 
	/// </summary>
	public abstract class SpeedQueryDataStoreDAO : DAOBase
	{
		static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Combined by GetSafeTableName, for example query "sales" at version 3 becomes
		/// "reportv3_speed_store_sales_v3".
		/// </summary>
		public static readonly string TABLE_PREFIX = "reportv3_speed_store_";
		/// <summary>
		/// Key column that BuildColumns always declares first and that AddRows never copies, so its
		/// values come from the staged DataTable.
		/// </summary>
		private static readonly string PRIMARY_KEY = "speed_id";


		
		public abstract void DropTable(string strQueryName, int iVersion);

		public abstract void CreateTable(string strQueryName, int iVersion, List<DbColumn> defaultColumns, IEnumerable<DbColumn> queryColumns, List<Index> indexes);

		protected abstract string GetIndexPattern();

		protected abstract string CreatePrimaryKey(string str);

		public abstract int Cleanup(string strQueryName, int iVersion, int iApplicationID, DateTime dtOlderThan, int iCount);

		public SpeedQueryDataStoreDAO()
			: base(null)
		{
		}

		/// <summary>
		/// Each type string ends in a space so callers can append to it directly, and bool is
		/// stored as SMALLINT. An unsupported or null type throws ReportingException, which aborts
		/// table creation while the column list is still being built. Subclasses add their own
		/// types and fall back to this method.
		/// </summary>
		protected virtual string ResolveDbType(Type type)
		{
			if(type == typeof(int))
				return "INT ";
			else
			if(type == typeof(long))
				return "BIGINT ";
			else
			if(type == typeof(bool))
				return "SMALLINT ";
			else
			if(type == typeof(DateTime))
				return "DATETIME ";
			else
				throw new ReportingException("Type is not supported: " + (type == null ? string.Empty : type.FullName));
		}

		/// <summary>
		/// Every entry, including the primary key clause, must end in ", " because the last two
		/// characters are trimmed at the end. Default columns are declared NOT NULL and query
		/// columns nullable. For defaults (ApplicationID INT) and query columns (applicationid,
		/// Amount), the result is "&lt;key clause&gt;ApplicationID INT  NOT NULL, Amount
		/// &lt;type&gt; ".
		/// </summary>
		protected virtual void BuildColumns(StringBuilder sb, List<DbColumn> defaultColumns, IEnumerable<DbColumn> queryColumns)
		{
			sb.Append(CreatePrimaryKey(PRIMARY_KEY));

			foreach(DbColumn defCol in defaultColumns)
			{
				sb.Append(EnsureValidName(defCol.ColumnName));
				sb.Append(" ");
				sb.Append(ResolveDbType(defCol.DataType));
				sb.Append(" NOT NULL, ");
			}

			foreach(DbColumn col in queryColumns)
			{
				// The case-insensitive match keeps a query column from redeclaring a default
				// column, which the database would reject as a duplicate name.
				if(defaultColumns.Exists(delegate(DbColumn reqCol) { return string.Compare(reqCol.ColumnName, col.ColumnName, true) == 0; }))
					continue;

				sb.Append(EnsureValidName(col.ColumnName));
				sb.Append(" ");
				sb.Append(ResolveDbType(col.DataType));
				sb.Append(", ");
			}

			// The key clause is always appended, so there is always a trailing separator to
			// remove.
			sb.Length -= 2;
		}

		/// <summary>
		/// Issues one statement per index. The name is "IDX_" + table + "_" + index name, and the
		/// column list is each column's Name followed by its Direction's ToString() text, separated
		/// by commas. The pattern's {0}, {1} and {2} receive the index name, the table name and the
		/// column list.
		/// </summary>
		protected virtual void CreateIndexes(List<Index> indexes, string strTableName)
		{
			foreach(Index index in indexes)
			{
				string strIndexName = "IDX_" + EnsureValidName(strTableName) + "_" + EnsureValidName(index.Name);
				StringBuilder sbCols = new StringBuilder();

				foreach(IndexColumn column in index.Columns)
				{
					sbCols.Append(column.Name);
					sbCols.Append(" ");
					sbCols.Append(column.Direction.ToString());
					sbCols.Append(", ");
				}
				// An index needs at least one column: with none, Length would become -2 and
				// StringBuilder throws ArgumentOutOfRangeException.
				sbCols.Length -= 2;

				ExecuteNonQuery(string.Format(GetIndexPattern(), strIndexName, strTableName, sbCols.ToString()));
			}
		}

		public static string GetSafeTableName(string strQueryName, int iVersion)
		{
			return TABLE_PREFIX + EnsureValidName(strQueryName) + "_v" + iVersion;
		}

		/// <summary>
		/// Allows only ASCII letters, digits and underscores, and returns the input unchanged.
		/// Because the pattern uses *, an empty name passes.
		/// </summary>
		protected static string EnsureValidName(string strName)
		{
			Regex regex = new Regex("^[a-zA-Z0-9_]*$");
			if(!regex.IsMatch(strName))
				throw new ArgumentException("Only english letters, numbers and '_' are allowed in name.");
			return strName;
		}

		/// <summary>
		/// The period is half-open: rows with PeriodEnd equal to dtPeriodStart are kept, and rows
		/// with PeriodEnd equal to dtPeriodEnd are deleted.
		/// </summary>
		public void ClearTable(string strQueryName, int iVersion, int iApplicationID, DateTime dtPeriodStart,
								DateTime dtPeriodEnd, int iUserID)
		{
			m_nlog.Info("Clearing speed table: Table={0}, App={1}, User={2}, Start={3}, End={4}",
							strQueryName, iApplicationID, iUserID, dtPeriodStart, dtPeriodEnd);

			string strSql = string.Format("DELETE FROM {0} " +
										  "WHERE ApplicationID = {1} " +
											"AND UserID = {2} " +
											"AND PeriodEnd > {3} " +
											"AND PeriodEnd <= {4};",
											GetSafeTableName(strQueryName, iVersion), iApplicationID, iUserID, BuildDateTimeString(dtPeriodStart), BuildDateTimeString(dtPeriodEnd));
			ExecuteNonQuery(strSql);
		}

		/// <summary>
		/// The staging table is created on first use. Its key counts down from -1, so staged rows
		/// get temporary ids -1, -2, -3 and so on. Values are copied by column name, so every
		/// non-key source column must also exist in the staging table.
		/// </summary>
		public void AddRows(DataTable sourceTable)
		{
			if(!DataSet.Tables.Contains(sourceTable.TableName))
			{
				AddTable(sourceTable.TableName);
				DataSet.Tables[sourceTable.TableName].Columns[PRIMARY_KEY].AutoIncrement = true;
				DataSet.Tables[sourceTable.TableName].Columns[PRIMARY_KEY].AutoIncrementSeed = -1;
				DataSet.Tables[sourceTable.TableName].Columns[PRIMARY_KEY].AutoIncrementStep = -1;
			}

			foreach(DataRow sRow in sourceTable.Rows)
			{
				DataRow row = DataSet.Tables[sourceTable.TableName].NewRow();

				foreach(DataColumn col in sourceTable.Columns)
				{
					// The comparison ignores case, so "SPEED_ID" in the source is skipped as well.
					if(string.Compare(col.ColumnName, PRIMARY_KEY, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						// This is intentional! We let the datatable assign these keys!
					}
					else
						row[col.ColumnName] = sRow[col.ColumnName];
				}

				DataSet.Tables[sourceTable.TableName].Rows.Add(row);
			}
		}

		/// <summary>
		/// Clearing in finally means rows from a failed write are not sent again by the next
		/// Update. Only the rows are removed; the tables and their key settings remain for the next
		/// AddRows.
		/// </summary>
		public override void Update()
		{
			try
			{
				base.Update();
			}
			finally
			{
				// Clear the tables after the update, it is never used again!
				foreach(DataTable tbl in DataSet.Tables)
				{
					tbl.Clear();
				}
			}
		}

		protected override bool UpdateBatch(string strTableName)
		{
			return true;
		}
	}
}
