/*
 * Gives the SQL user attribute writer an MSSQL subclass that adds no behaviour.
 */
namespace Privitix.Directory.DAO
{
	public class UserAttributeWriterDAOMSSQL : UserAttributeWriterDAOSQL
	{
		public UserAttributeWriterDAOMSSQL()
		{
		}
	}
}
