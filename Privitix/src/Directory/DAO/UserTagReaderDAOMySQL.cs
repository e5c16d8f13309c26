/*
 * Gives the SQL user tag reader a MySQL subclass that adds no behaviour.
 */
using Privitix.DAO;
using T = Privitix.Directory.UserTag;

namespace Privitix.Directory.DAO
{
	public class UserTagReaderDAOMySQL : UserTagReaderDAOSQL
	{
		public UserTagReaderDAOMySQL()
		{
		}
	}
}
