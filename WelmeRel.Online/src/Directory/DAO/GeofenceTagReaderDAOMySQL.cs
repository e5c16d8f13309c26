/*
 * Adds nothing to GeofenceTagReaderDAOSQL; its constructor only runs the base one.
 */
using System.Data.OleDb;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class GeofenceTagReaderDAOMySQL : GeofenceTagReaderDAOSQL
	{
		public GeofenceTagReaderDAOMySQL()
			: base()
		{
		}
	}
}
