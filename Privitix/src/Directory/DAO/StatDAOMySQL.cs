namespace Privitix.Directory.DAO {
	/// <summary>
	/// MySQL implementation of Statistics object.
	/// </summary>
	public class StatDAOMySQL : StatDAOSQL {
		/// <summary>
		/// Constructor.
		/// </summary>
		public StatDAOMySQL() : base() {
		}
	}
}
