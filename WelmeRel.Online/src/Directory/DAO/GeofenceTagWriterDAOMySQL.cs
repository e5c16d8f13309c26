/*
 * Adds nothing to GeofenceTagWriterDAOSQL; its constructor only runs the base one.
 */
using System.Data.OleDb;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class GeofenceTagWriterDAOMySQL : GeofenceTagWriterDAOSQL
	{

		public GeofenceTagWriterDAOMySQL()
			: base()
		{
		}

	}
}
