/*
 * Data access for a single row of reportv3_renderer, on top of the type-instance base. LoadByID
 * fills that table by renderer id, and Name reads and writes the row's name column.
 */
using System.Xml.Serialization;

using Privitix.Reflection.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
	public abstract class ReportRendererDAOSQL : TypeInstanceDAOSQL
	{
		protected static readonly string TABLE = "reportv3_renderer";
		
		public ReportRendererDAOSQL()
		{
			AddTable( TABLE );
		}

		public override void LoadByID(int iID)
		{
			Fill( "SELECT * FROM reportv3_renderer WHERE report_renderer_id = " + iID, "reportv3_renderer" );
		}

		public string Name
		{
			get { return GetString( TABLE, "name" ); }
			set { SetString( TABLE, "name", value ); }
		}
	}
}
