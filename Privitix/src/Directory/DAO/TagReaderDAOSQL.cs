/*
 * Loads tags of type T by joining the tag table to a reference table and folds the joined rows
 * into one tag per tag_id, each with its list of reference IDs. Each Get method stores its query
 * in m_strSQL, which GetSqlCommand hands to Execute. ExecuteTagReader then walks the rows lazily
 * and relies on each tag's rows arriving next to each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace Privitix.Directory.DAO {
	public abstract class TagReaderDAOSQL<T>:DAOReaderBase
		where T:Tag {
		/// <summary>
		/// The query stays here until enumeration runs it, so enumerate each result before calling
		/// another Get method.
		/// </summary>
		protected string m_strSQL;

		/// <summary>
		/// Returns the table that contains references to be added to the Tag
		/// Can be "tag_group_ref" or "tag_attribute_value_ref".
		/// </summary>
		/// <returns></returns>
		protected abstract string GetReferenceTable();

		/// <summary>
		/// Returns the column in the reference table that contains the reference
		/// Can be "ref_group_id" or "ref_attribute_id".
		/// </summary>
		/// <returns></returns>
		protected abstract string GetReferenceColumn();

		protected abstract T CreateTag(int iID, string strName, string strDescription, int iApplicationID, int iKind, List<int> listRefIDs);

		/// <summary>
		/// Constructor
		/// </summary>
		public TagReaderDAOSQL() {
		}

		public IEnumerable<T> GetByApplication(int iApplicationID) {
			m_strSQL = "SELECT * FROM tag t LEFT JOIN " +
					GetReferenceTable() + " tr ON t.tag_id = tr.tag_id " +
					"WHERE t.application_id = " + iApplicationID + " " +
					"AND t.bo_type LIKE '" + typeof(T).FullName + "%' " +
					"ORDER BY t.tag_name";

			return ExecuteTagReader();
		}

		public IEnumerable<T> GetByIDs(IEnumerable<int> iTagIDs) {
			m_strSQL = "SELECT * FROM tag t LEFT JOIN " +
					GetReferenceTable() + " tr ON t.tag_id = tr.tag_id " +
					"WHERE t.tag_id IN " +
							DAOBase.BuildWhereInSQLString(iTagIDs) + " " +
					"AND t.bo_type LIKE '" + typeof(T).FullName + "%' " +
					"ORDER BY t.tag_name";

			return ExecuteTagReader();
		}

		public IEnumerable<T> GetByApplicationAndIDs(int iApplicationID, IEnumerable<int> iTagIDs) {
			m_strSQL = "SELECT * FROM tag t LEFT JOIN " +
					GetReferenceTable() + " tr ON t.tag_id = tr.tag_id " +
					"WHERE t.tag_id IN " +
							DAOBase.BuildWhereInSQLString(iTagIDs) + " " +
					"AND t.bo_type LIKE '" + typeof(T).FullName + "%' " +
					"AND t.application_id = " + iApplicationID + " " +
					"ORDER BY t.tag_name";

			return ExecuteTagReader();
		}

		protected IEnumerable<T> ExecuteTagReader() {
			// An iID of 0 means no tag has been started yet, so the first row fills every field.
			int iID = 0;
			string strName = string.Empty;
			string strDescription = string.Empty;
			int iApplicationID = 0;
			int iKind = 0;
			List<int> listRefIDs = new List<int>();

			foreach (IDataReader idr in this.Execute()) {
				if (iID == 0) {
					iID = GetInteger(idr, "tag_id");
					strName = GetString(idr, "tag_name");
					strDescription = GetString(idr, "tag_description");
					iApplicationID = GetInteger(idr, "application_id");
					iKind = GetInteger(idr, "role_tag_kind");
				}
				else {
					// When tag_id changes, the finished tag is yielded with the references
					// gathered so far, and the list is cleared for the next tag.
					if (iID != GetInteger(idr, "tag_id")) {
						yield return CreateTag(iID, strName, strDescription, iApplicationID, iKind, listRefIDs);

						listRefIDs.Clear();
						iID = GetInteger(idr, "tag_id");
						strName = GetString(idr, "tag_name");
						strDescription = GetString(idr, "tag_description");
						iApplicationID = GetInteger(idr, "application_id");
						iKind = GetInteger(idr, "role_tag_kind");
					}
				}

				// A zero reference ID or a repeated one is skipped, so a tag with only zero
				// reference values gets an empty list.
				int iRefID = GetInteger(idr, GetReferenceColumn());
				if (iRefID != 0 && !listRefIDs.Contains(iRefID)) {
					listRefIDs.Add(iRefID);
				}
			}

			// The last tag is still pending after the loop, so it is yielded here; when there are
			// no rows, nothing is yielded.
			if (iID != 0) {
				yield return CreateTag(iID, strName, strDescription, iApplicationID, iKind, listRefIDs);
			}

			yield break;
		}

		protected override string GetSqlCommand() {
			return m_strSQL;
		}
	}
}
