/*
 * Reads link scripts together with their tag IDs and returns one LinkScriptBag per script. Each
 * public query stores its SQL in m_strSQL, which the base reader fetches through GetSqlCommand
 * when ExecuteReader calls Execute. The join with link_script_tags yields one row per script-tag
 * pair. ExecuteReader merges the rows that share a link_script_id and appends every non-null
 * tag_id to that script's TagIDs. The enabled-only filter treats a NULL disabled column as
 * enabled.
 */
namespace WelmeRel.Online.Link.Scripting.DAO
{
	#region Using Directives

	using System.Data;
	using System.Data.Common;
	using System.Collections.Generic;
	using Privitix.DAO;

	#endregion

	public class LinkScriptReaderDAOSQL : DAOReaderBase
	{
		private string m_strSQL = null;

		public LinkScriptReaderDAOSQL()
		{
			// Intentionally left blank.
		}

		#region properties
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
		#endregion

		#region public methods

		public List<LinkScriptBag> GetByApplication(int iApplicationID, bool bEnabledOnly)
		{
			// The LEFT JOIN keeps scripts that have no tags. Such a script produces a single row
			// with a null tag_id, so its TagIDs list stays empty.
			m_strSQL = "SELECT * FROM link_script a LEFT JOIN link_script_tags t ON a.link_script_id = t.link_script_id WHERE a.application_id = " + iApplicationID;
			if (bEnabledOnly)
				m_strSQL += " AND (a.disabled = 0 OR a.disabled IS NULL)";
			return ExecuteReader();
		}

		public LinkScriptBag GetByApplicationAndID(int iApplicationID, int iScriptID, bool bEnabledOnly)
		{
			m_strSQL = "SELECT * FROM link_script a LEFT JOIN link_script_tags t ON a.link_script_id = t.link_script_id WHERE a.link_script_id = " + iScriptID + " AND a.application_id = " + iApplicationID;
			if (bEnabledOnly)
				m_strSQL += " AND (a.disabled = 0 OR a.disabled IS NULL)";

			// Returns the first bag built, or null when no row matches.
			LinkScriptBag retBag = null;
			foreach (LinkScriptBag lsb in ExecuteReader())
			{
				retBag = lsb;
				break;
			}

			return retBag;
		}

		public List<LinkScriptBag> GetByApplicationAndUserID(int iApplicationID, int iUserID, bool bEnabledOnly)
		{
			// The inner joins keep only scripts carrying a tag that the user also has. Because of
			// DISTINCT and the literal null tag_id, each script appears once however many tags
			// match, so bags from this query have empty TagIDs.
			m_strSQL = "SELECT DISTINCT a.*, null as tag_id FROM link_script a JOIN link_script_tags t ON a.link_script_id = t.link_script_id JOIN tag_users u ON t.tag_id = u.tag_id WHERE a.application_id = " + iApplicationID + " AND u.user_id = " + iUserID + " ";
			if (bEnabledOnly)
				m_strSQL += " AND (a.disabled = 0 OR a.disabled IS NULL)";
			return ExecuteReader();
		}
		#endregion

		protected List<LinkScriptBag> ExecuteReader()
		{
			List<LinkScriptBag> listRecords = new List<LinkScriptBag>();

			foreach (IDataReader row in Execute())
			{
				int iID = GetInteger(row, "link_script_id");
				// Example: the rows (5,t1), (5,t2), (7,null) give two bags: script 5 with [t1,t2]
				// and script 7 with [].
				int i = listRecords.FindIndex(delegate(LinkScriptBag x)
				{
					return x.ID == iID;
				});

				if (i == -1)
				{
					// This points i at the bag about to be added, so the tag step below updates
					// the new bag.
					i = listRecords.Count;

					// New script, add it the first time
					LinkScriptBag LS = new LinkScriptBag(
						iID,
						GetString(row, "name"), 
						GetString(row, "script"), 
						GetBool(row, "disabled"), 
						new List<int>());

					listRecords.Add(LS);
				}

				// A null tag_id comes from the LEFT JOIN or from the literal null in the user
				// query. In both cases no tag is added.
				if(!IsDBNull(row, "tag_id"))
				{
					// Add tag to list
					listRecords[i].TagIDs.Add(GetInteger(row, "tag_id"));
				}
			}

			return listRecords;
		}
	}
}
