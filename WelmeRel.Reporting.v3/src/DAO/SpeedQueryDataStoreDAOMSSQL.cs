/*
 * SQL Server dialect of the speed-query data store. Drop and create are guarded by OBJECT_ID
 * checks, so each does nothing when the table is already gone or already present. Column types and
 * the identity primary key use T-SQL syntax. Cleanup deletes old rows in batches of a given size
 * and returns how many it removed.
 */
using System;
using System.Collections.Generic;
using System.Text;

using NLog;

using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
	public class SpeedQueryDataStoreDAOMSSQL: SpeedQueryDataStoreDAO
	{
		private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	
		
		public override void DropTable(string strQueryName, int iVersion)
		{
			m_nlog.Info("Dropping source table: {0}", strQueryName);
			// The physical name comes from GetSafeTableName with the query name and version, the
			// same as in CreateTable and Cleanup.
			ExecuteNonQuery(
				string.Format("IF OBJECT_ID('{0}', 'U') IS NOT NULL DROP TABLE {0};"
					, SpeedQueryDataStoreDAO.GetSafeTableName(strQueryName, iVersion)));
		}

		public override void CreateTable(string strQueryName, int iVersion, List<DbColumn> defaultColumns, IEnumerable<DbColumn> queryColumns, List<Index> indexes)
		{
			StringBuilder command = new StringBuilder();
			string strTableName = GetSafeTableName(strQueryName, iVersion);

			// When the table already exists the CREATE is skipped, but CreateIndexes below still
			// runs.
			command.Append("IF (OBJECT_ID('" + strTableName + "', 'U') IS NULL) ");
			command.Append("CREATE TABLE " + strTableName + " ( ");

			BuildColumns(command, defaultColumns, queryColumns);

			command.Append(");");
			string strCommand = command.ToString();

			m_nlog.Info("Creating source table: {0}", strCommand);
			ExecuteNonQuery(strCommand);
			CreateIndexes(indexes, strTableName);
		}

		protected override string ResolveDbType(Type type)
		{
			// double and decimal both map to FLOAT, and strings are limited to 255 characters.
			// Every other type falls back to the base mapping.
			if (typeof(double) == type || typeof(decimal) == type)
				return "FLOAT ";
			else if (typeof(string) == type)
				return "NVARCHAR(255) ";
			else
				return base.ResolveDbType(type);
		}

		protected override string CreatePrimaryKey(string strName)
		{
			// For a name that EnsureValidName keeps as Id, this yields "Id BIGINT NOT NULL
			// IDENTITY, PRIMARY KEY (Id), ". The trailing comma lets further column definitions
			// follow.
			return string.Format("{0} BIGINT NOT NULL IDENTITY, PRIMARY KEY ({0}), ", SpeedQueryDataStoreDAO.EnsureValidName(strName));
		}

		protected override string GetIndexPattern()
		{
			return
@"CREATE INDEX {0} ON {1}({2});";
		}

		public override int Cleanup(string strQueryName, int iVersion, int iApplicationID, DateTime dtOlderThan, int iCount)
		{
			// TOP limits each call to iCount rows. Only rows of that application with UserID > 0
			// and PeriodEnd before the cutoff are removed, and the returned count lets a caller
			// repeat until it falls below iCount.
			return ExecuteNonQuery(
				  "DELETE TOP(" + iCount + ") FROM " + SpeedQueryDataStoreDAO.GetSafeTableName(strQueryName, iVersion)
				+ " WHERE ApplicationID = " + iApplicationID + " AND UserID > 0 AND PeriodEnd <" + DAOBase.BuildDateTimeString(dtOlderThan));
		}
	}
}
