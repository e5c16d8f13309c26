using Privitix.DAO;

namespace Privitix.Message.DAO
{
	/// <summary>
	/// Summary description for ProviderReaderDAOMySQL.
	/// </summary>
	public class ProviderReaderDAOMySQL : ProviderReaderDAOSQL
	{
		/// <summary>
		/// Only calls the base constructor.
		/// </summary>
		public ProviderReaderDAOMySQL() : base()
		{
			// Empty
		}

	}
}
