/*
 * Builds the renderer listing query that the type-instance reader base executes. GetAll and
 * GetById only store SQL, and GetSqlCommand hands it over when the base runs the query.
 */
using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
	public class ReportRendererReaderDAOSQL : TypeInstanceReaderDAOSQL
	{
		private string m_strSQL;

		public ReportRendererReaderDAOSQL()
		{
		}

		public void GetAll()
		{
			m_setQuery( string.Empty );
		}

		public void GetById( int iID )
		{
			string strWhereClause = "WHERE rr.report_renderer_id = " + iID;

			m_setQuery( strWhereClause );
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		private void m_setQuery( string whereClause )
		{
			// The inner join with deleted = 0 means a renderer whose loadable type is missing or
			// deleted is never returned, even by id.
			m_strSQL =
				"SELECT rr.*, lt.* FROM reportv3_renderer rr JOIN loadable_type lt ON lt.type_id = rr.type_id AND lt.deleted = 0 " +
				whereClause;
		}
	}
}
