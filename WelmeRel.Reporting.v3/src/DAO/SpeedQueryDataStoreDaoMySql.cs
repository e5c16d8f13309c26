/*
 * MySQL dialect of the speed table store. Drop and create use IF EXISTS and IF NOT EXISTS, so
 * repeating them does not fail. The base type mapping is extended with DOUBLE and VARCHAR(255).
 * Indexes are added with ALTER TABLE statements built by the base class. Cleanup removes a bounded
 * batch of old rows on each call.
 */
using System;
using System.Text;
using NLog;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3.DAO
{
	public class SpeedQueryDataStoreDAOMySQL: SpeedQueryDataStoreDAO
	{
		static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public override void DropTable(string strQueryName, int iVersion)
		{
			m_nlog.Info("Dropping source table: {0}", strQueryName);
			ExecuteNonQuery(string.Format("DROP TABLE IF EXISTS {0};", GetSafeTableName(strQueryName, iVersion)));
		}

		public override void CreateTable(string strQueryName, int iVersion, List<DbColumn> defaultColumns, IEnumerable<DbColumn> queryColumns, List<Index> indexes)
		{
			StringBuilder sb = new StringBuilder();
			string strTableName = GetSafeTableName(strQueryName, iVersion);
			

			// If the table already exists, its columns stay as they are, but CreateIndexes still
			// runs afterwards.
			sb.Append("CREATE TABLE IF NOT EXISTS " + strTableName + " ( ");
			BuildColumns(sb, defaultColumns, queryColumns);
			sb.Append(") ENGINE = InnoDB CHARACTER SET utf8 COLLATE utf8_general_ci;");

			string strQuery = sb.ToString();
			m_nlog.Info("Creating source table: {0}", strQuery);
			ExecuteNonQuery(strQuery);

			CreateIndexes(indexes, strTableName);
		}

		protected override string ResolveDbType(Type type)
		{
			// double and decimal both map to DOUBLE, and strings are limited to 255 characters.
			if(type == typeof(double) || type == typeof(decimal))
				return "DOUBLE ";
			else
			if(type == typeof(string))
				return "VARCHAR(255) ";
			else
				return base.ResolveDbType(type);
		}

		protected override string CreatePrimaryKey(string strName)
		{
			// For "speed_id" this gives "speed_id BIGINT NOT NULL AUTO_INCREMENT, PRIMARY KEY
			// (speed_id), ". The trailing ", " is what BuildColumns trims when it is the last
			// entry.
			return string.Format("{0} BIGINT NOT NULL AUTO_INCREMENT, PRIMARY KEY ({0}), ", EnsureValidName(strName));
		}

		protected override string GetIndexPattern()
		{
			// The placeholder order matches CreateIndexes: {0} is the index name, {1} the table
			// and {2} the column list.
			return "ALTER TABLE {1} ADD INDEX {0}({2});";
		}

		/// <summary>
		/// Deletes at most iCount rows for the application with PeriodEnd before dtOlderThan. Rows
		/// with UserID 0 or below are never removed. Returns the count that ExecuteNonQuery
		/// reports.
		/// </summary>
		public override int Cleanup(string strQueryName, int iVersion, int iApplicationID, DateTime dtOlderThan, int iCount)
		{
			return ExecuteNonQuery("DELETE FROM " + GetSafeTableName(strQueryName, iVersion)
								   + " WHERE ApplicationID = " + iApplicationID
								   + " AND UserID > 0 AND PeriodEnd <" + BuildDateTimeString(dtOlderThan)
								   + " LIMIT " + iCount);
		}
	}
}
