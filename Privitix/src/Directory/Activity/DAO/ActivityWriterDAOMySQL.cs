/*
 * Supplies the MySQL dialect for the activity writer.
 */
namespace Privitix.Directory.Activity.DAO
{
	public class ActivityWriterDAOMySQL : ActivityWriterDAOSQL
	{
		private string m_strSqlTick = null;
		protected override string SqlTick
		{
			get
			{
				if (m_strSqlTick == null)
				{
					// Passes the idle limit unscaled, for example 1800.
					m_strSqlTick = ActivitySettings.MAX_IDLE_TICK.ToString();
				}

				return m_strSqlTick;
			}
		}

		protected override string SqlSingleRow(string strSql)
		{
			// Appends LIMIT 1, so it lands after the ORDER BY clause.
			return strSql + " LIMIT 1";
		}
	}
}
