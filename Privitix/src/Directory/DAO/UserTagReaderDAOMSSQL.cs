/*
 * Gives the SQL user tag reader an MSSQL subclass that adds no behaviour.
 */
using System.Data.SqlClient;
using Privitix.DAO;
using T = Privitix.Directory.UserTag;

namespace Privitix.Directory.DAO
{
	public class UserTagReaderDAOMSSQL : UserTagReaderDAOSQL
	{
		public UserTagReaderDAOMSSQL()
		{
		}
	}
}
