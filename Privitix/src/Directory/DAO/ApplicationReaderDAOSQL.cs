/*
 * Reads lists of applications as ApplicationBag values, with one public method per kind of lookup:
 * text search, paging through all applications, templates, a user's applications, lookup by
 * business-object type, and removed IDs. Each method writes its SQL into the single m_strSQL
 * field, which GetSqlCommand hands to the base reader. It then turns the rows into bags through
 * ExecuteApplicationReader or a loop of its own. The results are lazy sequences and every method
 * overwrites the same field, so a sequence should be enumerated before another query method is
 * called on the same instance. Queries that compute no user counts select 0 for user_count and
 * lic_user_count so that one bag reader fits them all.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Privitix.Directory.Security;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
	public abstract class ApplicationReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Holds the statement for the next Execute call; most methods set it at call time, while
		/// the iterator methods set it only when enumeration starts.
		/// </summary>
		private string m_strSQL;
	
		#region Public Interface
		/// <summary>
		/// strQuery goes into every LIKE as given, after escaping, so wildcards such as % must come
		/// from the caller; without them only exact values match. The query returns one row for
		/// each matching combination of the application's group members and their devices. For that
		/// reason the rows are ordered by application_id and folded by
		/// ExecuteApplicationReaderMatch. The inner join on groups drops applications that have no
		/// group.
		/// </summary>
		public virtual IEnumerable<ApplicationBag> QueryWithMatch(string strQuery, bool bTemplates, int iIndex, int iCount)
		{
			string strMatch = DAOReaderBase.EscapeString(strQuery);
		
			// user_count (q2) counts distinct active users in any tag of the application, and
			// lic_user_count (q3) counts only active users in tags other than _Master that carry
			// _DeviceLogin. match_app, match_user and match_dev give the first matching value of
			// each area, or NULL. With bTemplates, only applications backed by an original,
			// read-only, complete template pass; otherwise only those with no template or a
			// writable, complete one pass.
			m_strSQL =
      "SELECT q1.*, " +
      "CASE WHEN q2.user_count IS NOT NULL THEN q2.user_count ELSE 0 END AS user_count, " +
      "CASE WHEN q3.user_count IS NOT NULL THEN q3.user_count ELSE 0 END AS lic_user_count, " +
			"CASE " +
      "  WHEN q1.name LIKE '" + strMatch + "' THEN q1.name " +
			"  WHEN q1.description LIKE '" + strMatch + "' THEN q1.description " +
      "  ELSE NULL " +
      "END AS match_app, " +
      "CASE " +
      "  WHEN u.name LIKE '" + strMatch + "' THEN u.name " +
      "  WHEN u.username LIKE '" + strMatch + "' THEN u.username " +
      "  ELSE NULL " +
      "END AS match_user, " +
      "CASE " +
      "  WHEN d.imei LIKE '" + strMatch + "' THEN d.imei " +
      "  WHEN d.email LIKE '" + strMatch + "' THEN d.email " +
      "  WHEN d.phone_number LIKE '" + strMatch + "' THEN d.phone_number " +
      "  ELSE NULL " +
      "END AS match_dev " +
			"FROM applications q1 " +
			"LEFT JOIN ( " +
      "  SELECT a.application_id, COUNT(DISTINCT tu.user_id) as user_count " +
      "  FROM applications a " +
      "  LEFT JOIN tag t ON t.application_id = a.application_id " +
      "  LEFT JOIN tag_users tu ON tu.tag_id = t.tag_id " +
      "  LEFT JOIN users u ON u.user_id = tu.user_id " +
      "  WHERE a.deleted <> 1 AND u.active = 1 " +
      "  GROUP BY a.application_id " +
			") AS q2 ON q2.application_id = q1.application_id " +
			"LEFT JOIN ( " +
      "  SELECT a.application_id, COUNT(DISTINCT tu.user_id) as user_count " +
      "  FROM applications a " +
      "  LEFT JOIN tag t ON t.application_id = a.application_id AND t.tag_name <> '_Master' " +
      "  LEFT JOIN tag_users tu ON tu.tag_id = t.tag_id " +
      "  LEFT JOIN users u ON u.user_id = tu.user_id " +
      "  LEFT JOIN tag_privileges tp ON tp.tag_id = tu.tag_id " +
      "  LEFT JOIN privilege p ON p.privilege_id = tp.privilege_id AND p.name = '_DeviceLogin' " +
      "  WHERE a.deleted <> 1 AND p.name IS NOT NULL AND u.active = 1 " +
      "  GROUP BY a.application_id " +
			") AS q3 ON q2.application_id = q3.application_id " +
			"JOIN groups g ON g.application_id = q1.application_id " +
			"LEFT JOIN user_groups ug ON ug.group_id = g.group_id " +
			"LEFT JOIN users u ON u.user_id = ug.user_id " +
			"LEFT JOIN device d ON d.owner_id = u.user_id " +
			"LEFT JOIN template t ON t.object_id = q1.application_id AND t.object_type LIKE '%Application' " +
			"WHERE q1.deleted <> 1 AND ( " +
      "  q1.name LIKE '" + strMatch + "' " +
			"  OR q1.description LIKE '" + strMatch + "' " +
			"  OR u.name LIKE '" + strMatch + "' " +
			"  OR u.username LIKE '" + strMatch + "' " +
			"  OR d.IMEI LIKE '" + strMatch + "' " +
			"  OR d.email LIKE '" + strMatch + "' " +
			"  OR d.phone_number LIKE '" + strMatch + "' " +
      ") " +
			(bTemplates ?
			"AND (t.template_id IS NOT NULL AND t.readonly = 1 AND t.partial = 0 AND t.original = 1)" :
			"AND ( " +
			"  t.template_id IS NULL " +
			"  OR (t.readonly = 0 AND t.partial = 0) )") +
			" ORDER BY q1.application_id";
			
			// iIndex and iCount page over applications rather than rows, and an iCount of -1 means
			// no limit.
			return ExecuteApplicationReaderMatch(iIndex, iCount);
		}
    
    /// <summary>
    /// Returns non-deleted applications that have no template or a writable, complete one, with the
    /// same two user counts as QueryWithMatch, paged by row.
    /// </summary>
    public virtual IEnumerable<ApplicationBag> GetAll(int iIndex, int iCount)
    {
			m_strSQL =
      "SELECT q1.*, " +
      "CASE WHEN q2.user_count IS NOT NULL THEN q2.user_count ELSE 0 END AS user_count, " +
      "CASE WHEN q3.user_count IS NOT NULL THEN q3.user_count ELSE 0 END AS lic_user_count " +
			"FROM applications q1 " +
			"LEFT JOIN ( " +
      "  SELECT a.application_id, COUNT(DISTINCT tu.user_id) as user_count " +
      "  FROM applications a " +
      "  LEFT JOIN tag t ON t.application_id = a.application_id " +
      "  LEFT JOIN tag_users tu ON tu.tag_id = t.tag_id " +
      "  LEFT JOIN users u ON u.user_id = tu.user_id " +
      "  WHERE a.deleted <> 1 AND u.active = 1" +
      "  GROUP BY a.application_id " +
			") AS q2 ON q2.application_id = q1.application_id " +
			"LEFT JOIN ( " +
      "  SELECT a.application_id, COUNT(DISTINCT tu.user_id) as user_count " +
      "  FROM applications a " +
      "  LEFT JOIN tag t ON t.application_id = a.application_id AND t.tag_name <> '_Master' " +
      "  LEFT JOIN tag_users tu ON tu.tag_id = t.tag_id " +
      "  LEFT JOIN users u ON u.user_id = tu.user_id " +
      "  LEFT JOIN tag_privileges tp ON tp.tag_id = tu.tag_id " +
      "  LEFT JOIN privilege p ON p.privilege_id = tp.privilege_id AND p.name = '_DeviceLogin' " +
      "  WHERE a.deleted <> 1 AND p.name IS NOT NULL AND u.active = 1 " +
      "  GROUP BY a.application_id " +
			") AS q3 ON q2.application_id = q3.application_id " +
			"LEFT JOIN template t ON t.object_id = q1.application_id AND t.object_type LIKE '%Application' " +
			"WHERE q1.deleted <> 1 AND ( " +
			"  t.template_id IS NULL " +
			"  OR (t.readonly = 0 AND t.partial = 0) " +
      ")";

			return ExecuteApplicationReader(iIndex, iCount);
    }
		
		/// <summary>
		/// Returns non-deleted applications whose template has exactly strType as object type and
		/// is read-only and complete; paging is off, so every row is returned.
		/// </summary>
		public virtual IEnumerable<ApplicationBag> GetTemplates(string strType)
		{
			m_strSQL =
      "SELECT a.*, " +
			"0 AS user_count, " +
			"0 AS lic_user_count " +
			"FROM applications a " +
			"JOIN template t ON t.object_id = a.application_id " +
			"WHERE a.deleted <> 1 AND t.object_type = '" + DAOReaderBase.EscapeString(strType) + "' AND t.readonly = 1 AND t.partial = 0";
			
			return ExecuteApplicationReader(0, -1);
		}

    /// <summary>
    /// DISTINCT collapses the repeated rows produced when the user belongs to several groups of one
    /// application.
    /// </summary>
    public virtual IEnumerable<ApplicationBag> GetApplicationsByUser(int iUserID)
    {
      m_strSQL =
      "SELECT DISTINCT a.*, " +
			"0 AS user_count, " +
			"0 AS lic_user_count " +
			"from applications a " +
      "JOIN groups g ON a.application_id = g.application_id " +
      "JOIN user_groups ug ON ug.group_id = g.group_id " +
      "WHERE a.deleted <> 1 AND ug.user_id = " + iUserID;

      return ExecuteApplicationReader(0, -1);
    }
    
    /// <summary>
    /// For each application the user is in, gathers the privileges granted to the user through tags
    /// other than _Master. For the one fixed bo_type named in the query every such privilege
    /// counts. For other applications, only privileges that the application's _Master tag also
    /// carries count, narrowed to strPrivilege when one is given. Rows arrive ordered by
    /// application_id, one per privilege. The loop folds them into one bag per application, holding
    /// a map from privilege name to "allow" or "deny".
    /// </summary>
    public virtual IEnumerable<ApplicationBag> GetApplicationsByUserWithPrivileges(int iUserID, string strPrivilege)
    {
      string strQuery =
      "SELECT DISTINCT a.*, " +
			"0 AS user_count, " +
			"0 AS lic_user_count, " +
      "p.name AS privilege_name, " +
      "p.kind AS privilege_kind " +
			"FROM applications a " +
      "JOIN groups g ON g.application_id = a.application_id " +
      "JOIN user_groups ug ON ug.group_id = g.group_id " +
      "JOIN tag t ON t.application_id = a.application_id " +
      "JOIN tag_users tu ON tu.tag_id = t.tag_id " +
      "JOIN tag_privileges tp ON tp.tag_id = t.tag_id " +
      "JOIN privilege p ON p.privilege_id = tp.privilege_id " +
      "WHERE a.deleted <> 1 AND " +
      "ug.user_id = " + iUserID + " AND " +
      "tu.user_id = " + iUserID + " AND " +
      "t.tag_name <> '_Master' AND ( " +
      "  a.bo_type = 'WelmeRel.SiteAdminApplication.SiteAdminApplication' " +
      "  OR ( " +
      "    p.privilege_id IN ( " +
      "      SELECT tp.privilege_id " +
      "      FROM tag t " +
      "      JOIN tag_privileges tp ON tp.tag_id = t.tag_id " +
      "      WHERE t.application_id = a.application_id " +
      "      AND t.tag_name = '_Master' " +
      "    ) " +
      (!string.IsNullOrEmpty(strPrivilege) ?
      "    AND p.name = '" + DAOReaderBase.EscapeString(strPrivilege) + "' " :
      "") +
      "  ) " +
      ") " +
      "ORDER BY a.application_id";

      m_strSQL = strQuery;
      
      int iApplicationID = 0;
      string strName = null;
      string strDescription = null;
      int iMaxUsers = 0;
      int iUserCount = 0;
      string strBOType = null;
      DateTime dtExpire = DateTime.MinValue;
      DateTime dtCreated = DateTime.MinValue;
      Dictionary<string, string> dicPrivilegeDetails = new Dictionary<string, string>();
      
      // A new application_id closes the previous bag, and the first kind seen for a privilege name
      // wins. Rows (7, Read, allow), (7, Read, deny), (9, Write, allow) give bag 7 with
      // Read=allow, and bag 9 is emitted after the loop.
      foreach(IDataReader reader in Execute())
      {
        if(iApplicationID == 0 || iApplicationID != GetInteger(reader, "application_id"))
        {
          if(iApplicationID > 0)
          {
            yield return new ApplicationBag(iApplicationID, strName, strDescription,
                    iMaxUsers, iUserCount, dtExpire, dtCreated, strBOType, dicPrivilegeDetails);
          }

          iApplicationID = GetInteger("application_id");
          strName = GetString("name");
          strDescription = GetString("description");
          strBOType = GetString("bo_type");
          iMaxUsers = GetInteger("max_users");
          iUserCount = GetInteger("user_count");
          dtExpire = GetUTCDateTime(reader, "expire");
          dtCreated = GetUTCDateTime(reader, "created");
          dicPrivilegeDetails = new Dictionary<string, string>();
        }
        
        string strPrivilegeName = GetString(reader, "privilege_name");
        string strPrivilegeKind = (GetInteger(reader, "privilege_kind") == (int)PrivilegeKind.Deny ? "deny" : "allow");
        if(!dicPrivilegeDetails.ContainsKey(strPrivilegeName))
          dicPrivilegeDetails[strPrivilegeName] = strPrivilegeKind;
      }
      
      // The last application has no following row to close it, so it is emitted here; with no
      // rows, iApplicationID stays 0 and nothing is returned.
      if(iApplicationID > 0)
      {
        yield return new ApplicationBag(iApplicationID, strName, strDescription,
                iMaxUsers, iUserCount, dtExpire, dtCreated, strBOType, dicPrivilegeDetails);
      }
    }

    /// <summary>
    /// Looks up the privilege by name first, and this lookup runs at call time. If several rows
    /// match, the last one read wins; if none match, the kind stays Allow and the ID stays 0. An
    /// Allow privilege selects applications where one of the user's tags carries it. A Deny
    /// privilege selects applications where one of the user's tags carries no privileges at all,
    /// because only then does the left join leave privilege_id NULL.
    /// </summary>
    public virtual IEnumerable<ApplicationBag> GetApplicationsByUserHavingPrivilege(int iUserID, string strPrivilege)
    {
      m_strSQL =
        "SELECT privilege_id, kind " +
        "FROM privilege " +
        "WHERE name = '" + DAOReaderBase.EscapeString(strPrivilege) + "'";

      PrivilegeKind kind = PrivilegeKind.Allow;
      int iPrivilege = 0;
      foreach (IDataReader reader in Execute())
      {
        kind = (PrivilegeKind)DAOReaderBase.GetInteger(reader, "kind");

        iPrivilege = GetInteger("privilege_id");
      }

      m_strSQL =
      "SELECT DISTINCT a.*, " +
			"0 AS user_count, " +
			"0 AS lic_user_count " +
			"FROM applications a " +
      "JOIN groups g ON a.application_id = g.application_id " +
      "JOIN user_groups ug ON ug.group_id = g.group_id " +
      "JOIN tag_users tu ON tu.user_id = ug.user_id " +
      "JOIN tag t ON t.application_id = a.application_id AND t.tag_id = tu.tag_id " +
      "LEFT JOIN tag_privileges tp ON tp.tag_id = tu.tag_id " +
      "WHERE a.deleted <> 1 AND ug.user_id = " + iUserID + " AND " +
      (kind == PrivilegeKind.Allow ? "tp.privilege_id = " + iPrivilege : "tp.privilege_id IS NULL");

      return ExecuteApplicationReader(0, -1);
    }

    /// <summary>
    /// The template join only considers templates whose object type equals the requested bo_type.
    /// Applications with no such template, or with a complete one, are returned.
    /// </summary>
    public IEnumerable<ApplicationBag> GetByBOType(string strBOType)
    {
      m_strSQL =
      "SELECT a.*, " +
			"0 AS user_count, " +
			"0 AS lic_user_count " +
      "FROM applications a " +
      "LEFT JOIN template t ON t.object_id = a.application_id AND t.object_type = '" + DAOBase.EscapeString(strBOType) + "' " +
      "WHERE a.bo_type = '" + DAOBase.EscapeString(strBOType) + "' " +
      "AND (t.template_id IS NULL OR t.partial = 0) " +
      "AND a.deleted <> 1";
      
      return ExecuteApplicationReader(0, -1);
    }
		
    /// <summary>
    /// Lists the IDs of applications flagged deleted = 1, the flag that the other queries here
    /// exclude with deleted &lt;&gt; 1.
    /// </summary>
    public virtual IEnumerable<int> GetRemovedIDs()
    {
      m_strSQL = "SELECT application_id FROM applications WHERE deleted = 1";
			
			foreach (IDataReader reader in Execute())
			{
				int iID = GetInteger(reader, "application_id");
				
				yield return iID;
			}
    }
    #endregion
		
		#region Protected Implementation
		/// <summary>
		/// Pages over rows: rows before iIndex are skipped, and reading stops once iIndex + iCount
		/// rows have been seen, with iCount -1 meaning no limit. For iIndex 10 and iCount 5, rows
		/// 10 to 14 are returned and the loop breaks when iRow reaches 15. Every statement fed here
		/// must select the columns read below, including user_count and lic_user_count.
		/// </summary>
		protected IEnumerable<ApplicationBag> ExecuteApplicationReader(int iIndex, int iCount)
		{
			int iRow = 0;
			
			foreach(IDataReader reader in Execute())
			{
				if (iCount != -1 && iRow >= iIndex + iCount) break;
				
				int i = iRow++;

				if (i >= iIndex)
					yield return new ApplicationBag(GetInteger("application_id"), 
					                                GetString("name"), GetString("description"), 
					                                GetInteger("max_users"), GetInteger("user_count"), GetInteger("lic_user_count"), 
					                                GetUTCDateTime(reader, "expire"), GetUTCDateTime(reader, "created"), null, GetString("bo_type"));
			}
		}
		
		/// <summary>
		/// Folds consecutive rows of one application into a single bag whose dictionary collects,
		/// per match column, the distinct values that matched.
		/// </summary>
		protected IEnumerable<ApplicationBag> ExecuteApplicationReaderMatch(int iIndex, int iCount)
		{
      int iApplicationID = 0;
      string strName = null;
      string strDescription = null;
      int iMaxUsers = 0;
      int iUserCount = 0;
      int iLicUserCount = 0;
      System.DateTime dtExpire = DateTime.MinValue;
      System.DateTime dtCreated = DateTime.MinValue;
      Dictionary<string, List<string>> dicMatch = null;
      string strBOType = null;
      int iBag = 0;
      
			foreach(IDataReader reader in Execute())
      {
        // Rows must be ordered by application_id for this grouping to produce one bag per
        // application; paging counts finished bags, so iIndex and iCount apply to applications.
        if(iApplicationID == 0 || iApplicationID != GetInteger(reader, "application_id"))
        {
          if (iApplicationID > 0)
          {
            // For iIndex 2 and iCount 3, bags numbered 2, 3 and 4 are returned, and reaching bag 5
            // ends the sequence before its later rows are read.
            if (iCount != -1 && iBag >= iIndex + iCount)
              yield break;
            if (iBag++ >= iIndex)
              yield return new ApplicationBag(iApplicationID, strName, strDescription, 
                                              iMaxUsers, iUserCount, iLicUserCount, 
                                              dtExpire, dtCreated, dicMatch, strBOType);
          }
                                               
          iApplicationID = GetInteger("application_id");
          strName = GetString("name");
          strDescription = GetString("description");
          iMaxUsers = GetInteger("max_users");
          iUserCount = GetInteger("user_count");
          iLicUserCount = GetInteger("lic_user_count");
          dtExpire = GetUTCDateTime(reader, "expire");
          dtCreated = GetUTCDateTime(reader, "created");
          dicMatch = new Dictionary<string, List<string>>();
          strBOType = GetString("bo_type");
        }
        
        Match(dicMatch, "match_app");
        Match(dicMatch, "match_user");
        Match(dicMatch, "match_dev");
      }

      // The last bag is closed here without incrementing iBag, so it is returned only when its
      // number falls inside the page, by the same test the loop uses.
      if (iApplicationID > 0 && iBag >= iIndex && (iCount == -1 || iBag < iIndex + iCount))
        yield return new ApplicationBag(iApplicationID, strName, strDescription, 
                                        iMaxUsers, iUserCount, iLicUserCount, 
                                        dtExpire, dtCreated, dicMatch, strBOType);
		}
    
    /// <summary>
    /// Adds the current row's value of strColumn under that column's name, skipping null or empty
    /// values and values already listed, so repeated rows for the same user or device add nothing.
    /// </summary>
    private void Match(Dictionary<string, List<string>> di, string strColumn)
    {
      string strMatch = GetString(strColumn);

      if (!String.IsNullOrEmpty(strMatch))
      {
        if (!di.ContainsKey(strColumn))
          di[strColumn] = new List<string>();

        if (!di[strColumn].Contains(strMatch))
          di[strColumn].Add(strMatch);
      }
    }
    
		/// <summary>
		/// Supplies the statement that the base reader runs, so the method that last set m_strSQL
		/// decides what executes.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
    #endregion
	}
}
