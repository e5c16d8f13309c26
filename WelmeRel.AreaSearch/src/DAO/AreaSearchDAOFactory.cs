using Privitix.Threading;
using Privitix.DAO;

namespace WelmeRel.AreaSearch.DAO
{
	/// <summary>
	/// Abstract class for creating implementations also for other types of
	/// databases.
	/// </summary>
	public abstract class AreaSearchDAOFactory
		:
		DAOFactory
	{
		private static AreaSearchDAOFactory m_DaoFactory = null;

		/// <summary>
		/// Delivers the DAO object according to the DB type.
		/// </summary>
		/// <returns>The DAO</returns>
		public static AreaSearchDAOFactory GetDAOFactory()
		{
			if (m_DaoFactory == null)
			{
				// Double-checked locking means the factory is created at most once, even when the
				// first calls come in concurrently.
				using (TimedLock.Lock(typeof(AreaSearchDAOFactory)))
				{
					if (m_DaoFactory == null)
					{
						// Any database type other than "MySQL" or "MSSQL" leaves the factory null,
						// and this method keeps returning null on every call.
						string eDBType = DAOFactory.DatabaseType;

						if (eDBType == "MySQL")
						{
							m_DaoFactory = new AreaSearchMySQLDAOFactory();
						}
						else if (eDBType == "MSSQL")
						{
							m_DaoFactory = new AreaSearchMSSQLDAOFactory();
						}
					}
				}
			}
			return m_DaoFactory;
		}

		/// <summary>
		/// Get the areasearch read DAO.
		/// </summary>
		/// <returns>The DAO.</returns>
		public abstract AreaSearchDAO GetAreaSearchDAO();

		/// <summary>
		/// Get the areasearch write DAO.
		/// </summary>
		/// <returns>The DAO.</returns>
		public abstract AreaSearchWriterDAO GetAreaSearchWriterDAO();
	}

	/// <summary>
	/// Implements the MySQL DAO factory for the areasearch tables.
	/// </summary>
	public class AreaSearchMySQLDAOFactory
	:
		AreaSearchDAOFactory
	{
		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		public override AreaSearchDAO GetAreaSearchDAO()
		{
			return new AreaSearchDAO();
		}

		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		public override AreaSearchWriterDAO GetAreaSearchWriterDAO()
		{
			return new AreaSearchWriterDAOMySQL();
		}
	}

	/// <summary>
	/// Implements the MSSQL DAO factory for the areasearch tables.
	/// </summary>
	public class AreaSearchMSSQLDAOFactory
		:
		AreaSearchDAOFactory
	{
		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		public override AreaSearchDAO GetAreaSearchDAO()
		{
			// Both databases share the same reader DAO; only the writer differs, in how it escapes
			// strings and fetches the last insert id.
			return new AreaSearchDAO();
		}

		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		public override AreaSearchWriterDAO GetAreaSearchWriterDAO()
		{
			return new AreaSearchWriterDAOMSSQL();
		}
	}
}
