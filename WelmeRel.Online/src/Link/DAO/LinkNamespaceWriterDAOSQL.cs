/*
 * Loads and edits a single row of link_namespace through the DAOItem base, which the constructor
 * binds to that table. The load methods build SELECT statements and hand them to Fill. The
 * properties then read and write columns of the loaded row by column name. GetApplicationType runs
 * a separate scalar query against applications, using the ApplicationID currently held.
 */
namespace WelmeRel.Online.Link.DAO
{
	#region Using Directives

	using System;
	using System.Data;
	using System.Data.Common;
	using Privitix.DAO;

	#endregion

	public abstract class LinkNamespaceWriterDAOSQL : DAOItem
	{
		private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		public LinkNamespaceWriterDAOSQL()
			: base("link_namespace")
		{
			// Intentionally left blank.
		}

		#region public methods
		public override void LoadByID(int iID)
		{
			// The integer ID is concatenated into the SQL directly, while string input elsewhere
			// goes through EscapeString.
			Fill("SELECT * FROM link_namespace WHERE link_ns_id = " + iID);
		}

		public void LoadByApplicationAndID(int iApplicationID, int iID)
		{
			Fill("SELECT * FROM link_namespace WHERE application_id = " + iApplicationID + " AND link_ns_id = " + iID);
		}

		public void LoadByApplicationAndName(int iApplicationID, string strName)
		{
			// Both conditions must match, so a namespace with this name under a different
			// application is not loaded.
			Fill("SELECT * FROM link_namespace WHERE application_id = " + iApplicationID + " AND name = '" + EscapeString(strName) + "'");
		}
		#endregion

		#region properties

		public string Name
		{
			get { return this.GetString("name"); }
			set { this.SetString("name", value); }
		}

		public int ApplicationID
		{
			get { return this.GetInteger("application_id"); }
			set { this.SetInteger("application_id", value); }
		}

		/// <summary>
		/// BOType always reports null, and assignments to it are discarded.
		/// </summary>
		public override string BOType
		{
			get
			{
				return null;
			}
			set
			{
				// Intentionally left empty.
			}
		}

		public bool AutoLogout
		{
			get
			{
				return this.GetBool("auto_logout");
			}
			set
			{
				this.SetBool("auto_logout", value);
			}
		}

		public int MessageFieldID
		{
			get { return this.GetInteger("msg_field_id"); }
			set { this.SetInteger("msg_field_id", value); }
		}

		public string GetApplicationType()
		{
			// This reads ApplicationID from the loaded row, so a load or assignment must come
			// first.
			string strSQL = string.Format("SELECT bo_type FROM applications WHERE application_id = {0}", this.ApplicationID);
			// Convert.ToString turns a null scalar result, such as when no application row
			// matches, into an empty string instead of null.
			return Convert.ToString(this.ExecuteScalar(strSQL));
		}
		#endregion
	}
}
