/*
 * Maps one row of the activity table. TryLoad finds a row by session, application and interface,
 * and Fill loads it. The properties then read and write its columns, and the base Update saves
 * them. Subclasses provide the dialect-specific idle limit and single-row clause.
 */
using System;
using Privitix.DAO;
using NLog;

namespace Privitix.Directory.Activity.DAO
{
	public abstract class ActivityWriterDAOSQL : DAOItem
	{
		static Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		protected abstract string SqlTick { get; }

		protected abstract string SqlSingleRow(string strSql);

		public ActivityWriterDAOSQL()
			: base("activity")
		{ }

		/// <summary>
		/// Returns false when Fill throws a FillException. Otherwise it returns true only if a row
		/// was loaded.
		/// </summary>
		public bool TryLoad(int iSessionID, int iApplicationID, InterfaceType interfaceType, bool bLive)
		{
			String strSql = "SELECT * FROM activity";

			strSql += " WHERE application_id = " + iApplicationID;
			strSql += " AND interface = " + (int)interfaceType;
			strSql += " AND session_id = " + iSessionID;

			if(bLive)
			{
				// Keeps only rows whose timestamp is within SqlTick of the current UTC time, so
				// older rows for the same key count as ended.
				strSql += " AND CAST(" + BuildDateTimeString(DateTime.UtcNow) + " AS DATETIME) - timestamp < " + SqlTick;
			}
			else
			{
				strSql += " ORDER BY activity_id DESC";
				// The single-row rewrite runs after ORDER BY is added, so MySQL's appended LIMIT
				// follows it and MSSQL's prefix rewrite still matches.
				strSql = SqlSingleRow(strSql);
			}

			try
			{
				this.Fill(strSql);
			}
			catch (FillException)
			{
				return false;
			}

			return !IsBaseEmpty;
		}

		/// <summary>
		/// Rows here are located only through TryLoad, never by ID.
		/// </summary>
		public override void LoadByID(Int32 iID)
		{
			throw new NotSupportedException();
		}

		public Int32 SessionID
		{
			get { return GetInteger("session_id"); }
			set { this.SetInteger("session_id", value); }
		}

		public Int32 ApplicationID
		{
			get { return GetInteger("application_id"); }
			set { this.SetInteger("application_id", value); }
		}

		public string IP
		{
			get { return GetString("IP"); }
			set { this.SetString("IP", value); }
		}

		public InterfaceType Interface
		{
			get { return (InterfaceType)GetInteger("interface"); }
			set { this.SetInteger("interface", ((int)value)); }
		}

		public DateTime Start
		{
			get { return GetUtcDateTime("start"); }
			set { this.SetUtcDateTime("start", value); }
		}

		public DateTime Timestamp
		{
			get { return GetUtcDateTime("timestamp"); }
			set 
			{
				// A value earlier than Start is logged and not stored, and the column keeps its
				// previous value.
				if (value < this.Start)
				{
					m_logger.Error(String.Format("Could set timestamp for ActivityID={0}: value '{1}' earlier than start '{2}'.", ID, value, Start));
				}
				else
				{
					this.SetUtcDateTime("timestamp", value);
				}
			}
		}

		public bool StartIsLogin
		{
			get { return GetBool("start_is_login"); }
			set { this.SetBool("start_is_login", value); }
		}

		public bool LoggedOut
		{
			get { return GetBool("logged_out"); }
			set { this.SetBool("logged_out", value); }
		}

		#region BOItem Implementation
		/// <summary>
		/// Unsupported BO.
		/// </summary>
		public override string BOType
		{
			// Returns null and the setter ignores its input.
			get
			{
				return null;
			}
			set
			{
			}
		}
		#endregion
	}
}
