/*
 * Adds nothing to GeofenceTagWriterDAOSQL; its constructor only runs the base one.
 */
using System.Data.SqlClient;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class GeofenceTagWriterDAOMSSQL : GeofenceTagWriterDAOSQL
	{
		public GeofenceTagWriterDAOMSSQL()
			: base()
		{
		}
	}
}
