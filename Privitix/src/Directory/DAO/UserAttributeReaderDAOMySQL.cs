using System.Data.Common;

using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// Reader DAO object for attributes. The background will always be
	/// MySQL 5. This object can be used to load attributes that are
	/// associated with a user.
	/// </summary>
	public class UserAttributeReaderDAOMySQL : UserAttributeReaderDAOSQL {
		/// <summary>
		/// Constructor.
		/// </summary>
		public UserAttributeReaderDAOMySQL() : base() {

		}
	}
}
