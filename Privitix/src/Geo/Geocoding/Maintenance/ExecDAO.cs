/*
 * A small DAO the reindexer uses to run plain SQL statements.
 */
using Privitix.DAO;

namespace Privitix.Geo.Geocoding.Maintenance
{
	internal class ExecDAO : Privitix.DAO.DAOBase
	{
		internal ExecDAO()
			: base(null)
		{ }
	}
}
