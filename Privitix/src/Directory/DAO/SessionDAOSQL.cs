/*
 * Maps one row of the sessions table to typed properties. Each getter and setter reads or writes a
 * single column through the DAOItem accessors, and LoadByID fills that row by session_id.
 */
using System;
using Privitix.DAO;

namespace Privitix.Directory.DAO {
    public class SessionDAOMSSQL : SessionDAOSQL
    {
        
    }

    public class SessionDAOMySQL : SessionDAOSQL
    {
        
    }

	/// <summary>
	/// This class (mostly) ignores the possibility that a row is locked, which means that
	/// the session has been used after it timed out.
	/// </summary>
	public abstract class SessionDAOSQL : DAOItem {
		protected SessionDAOSQL()
			: base("sessions", true) {
			// A new session starts with its timestamp set to the current UTC time.
			SetUtcDateTime("timestamp", System.DateTime.UtcNow);
		}

		public override void LoadByID(int iSessionID) {
			string strSQL = "SELECT * FROM sessions WHERE session_id = " + iSessionID;
			this.Fill(strSQL, "sessions");
		}

		/// <summary>
		/// Expires, Created and TimeStamp all use the UTC date accessors, so their values are read
		/// and written as UTC.
		/// </summary>
		public virtual DateTime Expires {
			get { return this.GetUtcDateTime("expire"); }
			set { this.SetUtcDateTime("expire", value); }
		}
		public virtual int UserID {
			get { return this.GetInteger("user_id"); }
			set { this.SetInteger("user_id", value); }
		}
		public virtual DateTime Created {
			get { return this.GetUtcDateTime("created"); }
			set { this.SetUtcDateTime("created", value); }
		}

		public virtual string SourceAddress {
			get { return this.GetString("ipaddress"); }
			set { this.SetString("ipaddress", value); }
		}

		public virtual DateTime TimeStamp {
			get { return this.GetUtcDateTime("timestamp"); }
			set { this.SetUtcDateTime("timestamp", value); }
		}

		public virtual int DeviceID {
			get { return this.GetInteger("device_id"); }
			set { this.SetInteger("device_id", value); }
		}
	}
}
