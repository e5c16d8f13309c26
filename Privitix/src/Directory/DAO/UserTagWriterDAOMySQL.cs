/*
 * Gives the SQL user tag writer a MySQL subclass that adds no behaviour.
 */
using Privitix.Directory.DAO;

namespace Privitix.Directory.DAO
{
	public class UserTagWriterDAOMySQL : UserTagWriterDAOSQL
	{
		public UserTagWriterDAOMySQL()
		{
		}
	}
}
