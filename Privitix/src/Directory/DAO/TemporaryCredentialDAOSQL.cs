using System;
using System.Data.Common;

using Privitix.DAO;
using NLog;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// MySQL DAO implementation of TemporaryCredential.
	/// </summary>
	public class TemporaryCredentialsDAOMySQL : TemporaryCredentialsDAOSQL {
		/// <summary>
		/// Constructor.
		/// </summary>
		public TemporaryCredentialsDAOMySQL() : base() {

		}
	}

	/// <summary>
	/// MSSQL DAO implementation of TemporaryCredential.
	/// </summary>
	public class TemporaryCredentialsDAOMSSQL : TemporaryCredentialsDAOSQL {
		/// <summary>
		/// Constructor.
		/// </summary>
		public TemporaryCredentialsDAOMSSQL() : base() {

		}
	}

	/// <summary>
	/// Abstract DAO interface for TempraryCredentials. This is
	/// the editing object for TemporaryCredentials.
	/// </summary>
	public abstract class TemporaryCredentialsDAOSQL : DAOItem {
		protected static readonly string BASE_TABLE_NAME = "temporary_credential";

		/// <summary>
		/// Constructor. Creates new object.
		/// </summary>
		public TemporaryCredentialsDAOSQL() : base(BASE_TABLE_NAME) {

		}

		/// <summary>
		/// Loads the object by temporary credential
		/// id.
		/// </summary>
		/// <param name="iID">TemporaryCredential ID</param>
		public override void LoadByID(int iID) {
			// The row is filled directly, without clearing the table first, so the object should
			// be loaded only once.
			Fill(
				"SELECT * " +
				"FROM " + BASE_TABLE_NAME + " " +
				"WHERE temporary_credential_id = " + iID,
			BASE_TABLE_NAME);

			// A missing id throws NotFoundException rather than leaving an empty object.
			if (IsBaseEmpty) {
				throw new NotFoundException("Temporary credentia with ID = " + iID + " was not found");
			}
		}

		/// <summary>
		/// ID of the user to which this temporary credential
		/// belongs too.
		/// </summary>
		public int UserID {
			get { return GetInteger(BASE_TABLE_NAME, "user_id"); }
			set { SetInteger(BASE_TABLE_NAME, "user_id", value); }
		}

		/// <summary>
		/// Depreceated. ApplicationID should always be null
		/// for temporary credentials that has service requests
		/// and has never had a value, since it will be updated
		/// automatically when a logon takes place for a temporary
		/// credential.
		/// </summary>
		public int ApplicationID {
			get { return GetInteger(BASE_TABLE_NAME, "application_id"); }
			set { SetInteger(BASE_TABLE_NAME, "application_id", value); }
		}

		/// <summary>
		/// Up to the point where the temporary credential can
		/// be used. After this date it will no longer be usefull
		/// to try and use the temporary credentials, any logons
		/// using a secret from it, will fail.
		/// </summary>
		public DateTime Expire {
			// This value is read and written as UTC, so callers must pass UTC times.
			get { return GetUtcDateTime(BASE_TABLE_NAME, "expire"); }
			set { SetUtcDateTime(BASE_TABLE_NAME, "expire", value); }
		}
	}
}
