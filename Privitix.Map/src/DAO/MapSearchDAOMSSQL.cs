/*
 * Map search DAO for MSSQL; all loading logic comes from MapSearchDAOSQL.
 */
namespace Privitix.Map.DAO
{
	public class MapSearchDAOMSSQL : MapSearchDAOSQL
	{
		public MapSearchDAOMSSQL()
		{
		}
	}
}
