/*
 * Adds nothing to GeofenceTagReaderDAOSQL; its constructor only runs the base one.
 */
using System.Data.SqlClient;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class GeofenceTagReaderDAOMSSQL : GeofenceTagReaderDAOSQL
	{
		public GeofenceTagReaderDAOMSSQL()
			: base()
		{
		}
	}
}
