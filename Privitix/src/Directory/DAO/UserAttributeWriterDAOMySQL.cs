/*
 * Gives the SQL user attribute writer a MySQL subclass that adds no behaviour.
 */
namespace Privitix.Directory.DAO
{
	public class UserAttributeWriterDAOMySQL : UserAttributeWriterDAOSQL
	{
		public UserAttributeWriterDAOMySQL()
		{
		}
	}
}
