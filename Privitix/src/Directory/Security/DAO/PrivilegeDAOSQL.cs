using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.Security.DAO
{
	/// <summary>
	/// Each query method stores its SQL in m_strSQL and then loops over Execute(), which gets its
	/// command text back through the GetSqlCommand override below.
	/// </summary>
	public class PrivilegeReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Holds one query at a time. In the yield-based methods the body runs only when
		/// enumeration begins, so this field is set on the first MoveNext, not when the method is
		/// called.
		/// </summary>
		private string m_strSQL;

		public PrivilegeReaderDAOSQL()
		{
		}

		/// <summary>
		/// If no row matches, the result stays default(Privilege). If several rows match, each pass
		/// overwrites priv, so the last row read is the one returned.
		/// </summary>
		public Privilege GetPrivilege(string strName)
		{
			Privilege priv = default(Privilege);
			m_strSQL = "SELECT * FROM privilege WHERE name = '" + EscapeString(strName) + "'";
			foreach (IDataReader dr in Execute())
			{
				string strTags = GetString(dr, "tags");
				// The tags column holds a comma-separated list: "a,b" gives ["a","b"]. A null or
				// empty column gives a null array, not an empty one. Split does not trim, so "a,
				// b" gives "a" and " b".
				string[] astrTags = !String.IsNullOrEmpty(strTags) ? strTags.Split(new char[] {','}) : null;
				// The kind column is stored as an integer and cast straight to PrivilegeKind.
				priv = new Privilege(GetInteger(dr, "privilege_id"), 
					GetString(dr, "name"), 
					GetString(dr, "description"), 
					GetString(dr, "category"), 
					GetBool(dr, "managable"), 
					astrTags, 
					GetString(dr, "bo_reader_assembly_name"), 
					GetString(dr, "bo_reader_type_name"), 
					(PrivilegeKind)GetInteger(dr, "kind"),
					GetBool(dr, "app_local_objs")
				);
			}
			return priv;
		}

		public IEnumerable<Privilege> GetPrivileges()
		{
			// Returns every privilege row, sorted by name.
			m_strSQL = "SELECT * FROM privilege ORDER BY name";
			foreach (IDataReader dr in Execute())
			{
				string strTags = GetString(dr, "tags");
				string[] astrTags = !String.IsNullOrEmpty(strTags) ? strTags.Split(new char[] { ',' }) : null;
				yield return new Privilege(GetInteger(dr, "privilege_id"),
					GetString(dr, "name"),
					GetString(dr, "description"),
					GetString(dr, "category"),
					GetBool(dr, "managable"),
                    astrTags,
					GetString(dr, "bo_reader_assembly_name"),
					GetString(dr, "bo_reader_type_name"),
					(PrivilegeKind)GetInteger(dr, "kind"),
					GetBool(dr, "app_local_objs")
				);
			}
		}

		public IEnumerable<Privilege> GetPrivileges(int iUserID)
		{
			// Finds privileges through any tag the user belongs to. DISTINCT collapses the copies
			// that appear when several of the user's tags grant the same privilege.
			m_strSQL = "SELECT DISTINCT p.* FROM privilege p JOIN tag_privileges tp ON tp.privilege_id = p.privilege_id JOIN tag t ON t.tag_id = tp.tag_id JOIN tag_users tu ON tu.tag_id = t.tag_id WHERE tu.user_id = " + iUserID;
			foreach (IDataReader dr in Execute())
			{
				string strTags = GetString(dr, "tags");
				string[] astrTags = !String.IsNullOrEmpty(strTags) ? strTags.Split(new char[] { ',' }) : null;
				yield return new Privilege(GetInteger(dr, "privilege_id"),
					GetString(dr, "name"),
					GetString(dr, "description"),
					GetString(dr, "category"),
					GetBool(dr, "managable"),
                    astrTags,
					GetString(dr, "bo_reader_assembly_name"),
					GetString(dr, "bo_reader_type_name"),
					(PrivilegeKind)GetInteger(dr, "kind"),
					GetBool(dr, "app_local_objs")
				);
			}
		}

		public IEnumerable<Privilege> GetPrivileges(int iApplication, int iUserID)
		{
			// Same as the single-argument overload, but only tags belonging to the given
			// application count.
			m_strSQL = "SELECT DISTINCT p.* FROM privilege p JOIN tag_privileges tp ON tp.privilege_id = p.privilege_id JOIN tag t ON t.tag_id = tp.tag_id JOIN tag_users tu ON tu.tag_id = t.tag_id WHERE t.application_id = " + iApplication + " AND tu.user_id = " + iUserID;
			foreach (IDataReader dr in Execute())
			{
				string strTags = GetString(dr, "tags");
				string[] astrTags = !String.IsNullOrEmpty(strTags) ? strTags.Split(new char[] { ',' }) : null;
				yield return new Privilege(GetInteger(dr, "privilege_id"),
					GetString(dr, "name"),
					GetString(dr, "description"),
					GetString(dr, "category"),
					GetBool(dr, "managable"),
                    astrTags,
					GetString(dr, "bo_reader_assembly_name"),
					GetString(dr, "bo_reader_type_name"),
					(PrivilegeKind)GetInteger(dr, "kind"),
					GetBool(dr, "app_local_objs")
				);
			}
		}

		public IEnumerable<Privilege> GetManagablePrivileges(string strApplicationBOType)
		{
			// Selects privileges linked to the application BO type through privilege_application,
			// with no filter on the managable flag.
			m_strSQL = "SELECT * FROM privilege p JOIN privilege_application a ON a.privilege_id = p.privilege_id WHERE a.application_bo_type = '" + EscapeString(strApplicationBOType) + "' ORDER BY p.name ASC";
			foreach (IDataReader dr in Execute())
			{
				string strTags = GetString(dr, "tags");
				string[] astrTags = !String.IsNullOrEmpty(strTags) ? strTags.Split(new char[] { ',' }) : null;
				yield return new Privilege(GetInteger(dr, "privilege_id"),
					GetString(dr, "name"),
					GetString(dr, "description"),
					GetString(dr, "category"),
					GetBool(dr, "managable"),
                    astrTags,
					GetString(dr, "bo_reader_assembly_name"),
					GetString(dr, "bo_reader_type_name"),
					(PrivilegeKind)GetInteger(dr, "kind"),
					GetBool(dr, "app_local_objs")
				);
			}
		}

		public bool IsPrivilegeEnabledInApplication(int iApplicationID, string strName)
		{
			bool bEnabled = false;
			// Only the application's tag named '_Master' is checked. One matching row is enough,
			// so the loop sets the flag and stops at the first row.
			m_strSQL = "SELECT tp.privilege_id FROM tag_privileges tp JOIN tag t ON t.tag_id = tp.tag_id JOIN privilege p ON p.privilege_id = tp.privilege_id WHERE p.name = '" + EscapeString(strName) + "' AND t.tag_name = '_Master' AND t.application_id = " + iApplicationID;
			foreach (IDataReader dr in Execute())
			{
				bEnabled = true;
				break;
			}
			return bEnabled;
		}

		public IEnumerable<int> GetApplicationsByAccessRestrictedPrivilegeObject(string strName, int iObjectID)
		{
			// Yields the application of each '_Master' tag that grants the named privilege and
			// also has an entry for iObjectID in tag_privileges_obj for that same tag and
			// privilege.
			m_strSQL = "SELECT t.application_id FROM tag t JOIN tag_privileges tp ON tp.tag_id = t.tag_id JOIN privilege p ON p.privilege_id = tp.privilege_id JOIN tag_privileges_obj o ON o.tag_id = t.tag_id AND o.privilege_id = tp.privilege_id WHERE t.tag_name = '_Master' AND p.name = '" + EscapeString(strName) + "' AND o.obj_id = " + iObjectID;
			foreach (IDataReader dr in Execute())
			{
				yield return GetInteger(dr, "application_id");
			}
		}

		public IEnumerable<string> GetCategories(string strApplicationBOType)
		{
			// Unlike GetManagablePrivileges, this query keeps only privileges with managable = 1,
			// and returns each category once, sorted.
			m_strSQL = "SELECT DISTINCT p.category FROM privilege p JOIN privilege_application a ON a.privilege_id = p.privilege_id WHERE p.managable = 1 AND a.application_bo_type = '" + EscapeString(strApplicationBOType) + "' ORDER BY p.category ASC";
			foreach (IDataReader dr in Execute())
			{
				yield return GetString(dr, "category");
			}
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
	}

	/// <summary>
	/// Works on the "privilege" table and also registers privilege_application, so both tables can
	/// be filled and saved through the same DataSet.
	/// </summary>
	public class PrivilegeWriterDAOSQL : DAOItem
	{
		public PrivilegeWriterDAOSQL()
			: base ("privilege")
		{
			AddTable("privilege_application");
		}

		/// <summary>
		/// Always returns an empty string, and the setter discards any value given to it.
		/// </summary>
		public override string BOType
		{
			get
			{
				return String.Empty;
			}
			set
			{
			}
		}

		public override void LoadByID(int iID)
		{
			Fill("SELECT * FROM privilege WHERE privilege_id = " + iID, "privilege");
		}

		/// <summary>
		/// Inserts or updates by name. It loads any row with the same name, writes the fields,
		/// saves, reads the ID back by name, and then optionally links the privilege to an
		/// application.
		/// </summary>
		public Privilege Add(Privilege priv, string strApplicationBOType)
		{
			Fill("SELECT * FROM privilege WHERE name = '" + EscapeString(priv.Name) + "'", "privilege");
			// A null result means no row with this name exists yet, so a new row is created.
			DataRow dr = FindRow("privilege", delegate(DataRow drLocal) {
				return GetString("name", drLocal) == priv.Name;
			});
			if (dr == null)
			{
				dr = DataSet.Tables["privilege"].NewRow();
			}
			SetString(dr, "name", priv.Name);
			SetString(dr, "description", priv.Description);
			SetString(dr, "category", priv.Category);
			SetBool(dr, "managable", priv.Managable);
			SetString(dr, "tags", priv.Tags != null ? String.Join(",", priv.Tags) : null);
			// The reader columns are written only when instance-level access is supported.
			// Otherwise an existing row keeps whatever reader values it already had.
			if (priv.SupportInstanceLevelAccess)
			{
				SetString(dr, "bo_reader_assembly_name", priv.BOReaderAssemblyName);
				SetString(dr, "bo_reader_type_name", priv.BOReaderTypeName);
			}
			SetInteger(dr, "kind", (int)priv.Kind);
			SetBool(dr, "app_local_objs", priv.ApplicationLocalObjects);
			// A new row stays Detached until it is added to the table. A row that was loaded by
			// Fill is already attached and must not be added again.
			if (dr.RowState == DataRowState.Detached)
			{
				DataSet.Tables["privilege"].Rows.Add(dr);
			}
			Update();
			// Clearing the DataSet empties the loaded tables, so the privilege_application fill
			// below starts empty and its Rows.Count reflects only that query.
			DataSet.Clear();
			// The ID is read back by name because a new row has no ID until the database assigns
			// one. Convert.ToInt64 accepts whatever numeric type the scalar comes back as.
			int iID = (int)Convert.ToInt64(ExecuteScalar("SELECT privilege_id FROM privilege WHERE name = '" + EscapeString(priv.Name) + "'"));

			// Link to the application.

			if (!String.IsNullOrEmpty(strApplicationBOType))
			{
				Fill("SELECT * FROM privilege_application WHERE privilege_id = " + iID + " AND application_bo_type = '" + EscapeString(strApplicationBOType) + "'", "privilege_application");
				// The link is added only when none exists, so repeated calls do not create
				// duplicate rows in privilege_application.
				if (DataSet.Tables["privilege_application"].Rows.Count == 0)
				{
					DataRow drApp = DataSet.Tables["privilege_application"].NewRow();
					SetInteger(drApp, "privilege_id", iID);
					SetString(drApp, "application_bo_type", strApplicationBOType);
					DataSet.Tables["privilege_application"].Rows.Add(drApp);
					Update();
				}
			}

			// We must create a new copy of 'priv' since its internal ID may now have changed.

			Privilege privCopy = new Privilege(iID, 
				priv.Name, 
				priv.Description, 
				priv.Category, 
				priv.Managable, 
				priv.Tags, 
				priv.BOReaderAssemblyName, 
				priv.BOReaderTypeName, 
				priv.Kind,
				priv.ApplicationLocalObjects
			);
			return privCopy;
		}

		public void Remove(Privilege priv)
		{
			// Deletes by name, not by ID. This statement touches only the privilege table.
			ExecuteNonQuery("DELETE FROM privilege WHERE name = '" + EscapeString(priv.Name) + "'");
		}
	}
}
