using System.Data.Common;

using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// Reader DAO object for attributes. The background will always be
	/// MSSQL2005 or above. This object can be used to load attributes that
	/// are associated with a user.
	/// </summary>
	public class UserAttributeReaderDAOMSSQL : UserAttributeReaderDAOSQL {
		/// <summary>
		/// Constructor.
		/// </summary>
		public UserAttributeReaderDAOMSSQL() : base() {

		}
	}
}
