using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// This object takes care of fetching statistics from the database,
	/// and is typically used in a reporting context, where a lot of data
	/// must be looked up for a short period of time.
	/// </summary>
	public class StatDAOMSSQL : StatDAOSQL {
		/// <summary>
		/// Constructor.
		/// </summary>
		public StatDAOMSSQL() : base() {
		}
	}
}
