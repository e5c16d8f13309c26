/*
 * Supplies the SQL Server dialect for the activity writer.
 */
using System;

namespace Privitix.Directory.Activity.DAO
{
	public class ActivityWriterDAOMSSQL : ActivityWriterDAOSQL
	{
		private string m_strSqlTick = null;
		protected override string SqlTick
		{
			get
			{
				if (m_strSqlTick == null)
				{
					// Converts the idle limit from seconds into days, for example 1800 / 86400 =
					// 0.0208333.
					m_strSqlTick = (ActivitySettings.MAX_IDLE_TICK / 86400.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
				}

				return m_strSqlTick;
			}
			
		}

		protected override string SqlSingleRow(string strSql)
		{
			// Limits the query to one row by rewriting its leading SELECT * to SELECT TOP 1 *.
			return strSql.Replace("SELECT *", "SELECT TOP 1 *");
		}
	}
}
