/*
 * Map search DAO for MySQL; all loading logic comes from MapSearchDAOSQL.
 */
namespace Privitix.Map.DAO
{
	public class MapSearchDAOMySQL : MapSearchDAOSQL
	{
		public MapSearchDAOMySQL()
		{
		}
	}
}
