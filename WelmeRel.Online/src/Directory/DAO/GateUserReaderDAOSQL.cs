/*
 * Builds SQL text for reading users joined with their gate_user rows and, depending on the query,
 * their devices, attributes, groups, tags, custom fields, locations and accumulators, then folds
 * the result rows into GateUserBag objects. Each public query method writes its statement into
 * m_strSQL, which GetSqlCommand hands to the base class, and then returns one of three reader
 * iterators. ExecuteGateUserReader merges the adjacent rows of one user into a single bag and
 * pages by user, ExecuteGateUserReaderWithMatches also gathers which fields matched a search, and
 * ExecuteGateUserSlim makes one light bag per row. The readers are iterators, so no query runs
 * until the result is enumerated, and another query method called on the same instance before then
 * replaces m_strSQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Geo;
using System.Linq;
using Privitix.Message;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Abstract reader over DAOReaderBase, whose Execute, GetInteger, GetString, ContainColumn and
	/// related helpers read the current result row. All SQL passes through the single m_strSQL
	/// field, so one instance serves one query at a time.
	/// </summary>
	public abstract class GateUserReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// The statement the next Execute runs. Every query method overwrites it, and
		/// mergeAttributeAndAccumulatorUpdates sets it twice in sequence.
		/// </summary>
		private string m_strSQL;
		/// <summary>
		/// Set only by GetRemovedUsers and cleared at the end of ExecuteGateUserReader, which skips
		/// rows whose username fails the shape test while it is true.
		/// </summary>
		bool m_bGetRemovedUsers = false; // Used to track whether or not we are pulling removed users. Assumes that a removed user has a username of with a length of 15 and two dots at position 8 and 13.
		/// <summary>
		/// Used only by TryGetDeviceMSISDN to log phone numbers that fail to parse.
		/// </summary>
		static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

		public GateUserReaderDAOSQL()
		{
		}

		/// <summary>
		/// Free-text search over usernames, names, device fields and location text. It leaves out
		/// users who own an sms_proxy row, because the LEFT JOIN leaves p.owner_id NULL only when
		/// no proxy exists. With iTagID above zero, an inner join keeps only users carrying that
		/// tag. Results are paged by user, not by row.
		/// </summary>
		public virtual IEnumerable<GateUserBag> QueryUsers(string strQuery, int iTagID, int iStart, int iCount)
		{
			// Escapes the term and wraps it for a contains match: the term abc becomes %abc%, and
			// that pattern is used in every LIKE below.
			strQuery = "%" + EscapeString(strQuery) + "%";

			// Every LEFT JOIN can multiply rows, giving one row for each combination of device,
			// attribute and location. The ORDER BY on name then user_id keeps all rows of one user
			// adjacent, which ExecuteGateUserReader needs to fold them into one bag.
			m_strSQL = "SELECT * " +
					   "FROM  users u " +
					   "JOIN gate_user gu " +
					   "  ON gu.user_id = u.user_id " +
					   "LEFT JOIN device d " +
					   "  ON d.owner_id = u.user_id " +
					   "LEFT JOIN user_attribute ua " +
					   "  ON u.user_id = ua.user_id " +
					   "LEFT JOIN attribute a " +
					   "  ON a.attribute_id = ua.attribute_id " +
					   "LEFT JOIN user_location ul " +
					   "  ON ul.user_id = u.user_id " +
					   "LEFT JOIN location l " +
					   "  ON l.location_id = ul.location_id " +
					   "LEFT JOIN sms_proxy p " +
					   "  ON p.owner_id = u.user_id " + ((iTagID <= 0) ? string.Empty : ("JOIN tag_users tu ON tu.user_id = u.user_id AND tu.tag_id = " + iTagID + " ")) +
			"WHERE u.active = 1 " +
					   "AND p.owner_id IS NULL " +
					   "AND ( u.username LIKE '" + strQuery + "' " +
							"OR u.name LIKE '" + strQuery + "' " +
							"OR d.device_name LIKE '" + strQuery + "' " +
							"OR d.IMEI LIKE '" + strQuery + "' " +
							"OR d.phone_number LIKE '" + strQuery + "' " +
							"OR d.email LIKE '" + strQuery + "' " +
					"OR l.address LIKE '" + strQuery + "' " +
						"OR l.point_of_interest LIKE '" + strQuery + "' " +
					") " +
					"ORDER BY u.name ASC, u.user_id ASC";

			// Here iStart is the zero-based index of the first user to return and iCount is how
			// many users to return.
			return ExecuteGateUserReader(iStart, iCount);
		}

		/// <summary>
		/// Word search within one application that also reports which fields matched. Every word
		/// must occur in the same field for that field to count, and any one of the ten fields is
		/// enough for the user to be returned. Each match_ column holds the field's value when it
		/// matched and NULL otherwise, and GetMatches later reads these columns.
		/// </summary>
		public virtual IEnumerable<GateUserBag> QueryUsersWithMatches(int iApplicationID, string strQuery)
		{
			// Splitting on single spaces means two consecutive spaces yield an empty word. Its %%
			// pattern matches any non-null value of a field.
			string[] arrQuery = strQuery.Split(' ');

			// get all users with matches in
			//  user.username
			//  user.name
			//  user.email
			//  main phone number (or cell phone number)
			//  user.description
			//  user.driver_id
			//  main device name
			//  main device imei
			//  main device phone number
			//  custom field value
			m_strSQL = "SELECT DISTINCT u.*,gu.*,a.*,c.*,ci.*,cd.*,   d.device_id,d.device_name,d.IMEI,d.phone_number,d.email,d.dev_def_id,   cellPhone.phone_number cellPhoneNumber,   CASE WHEN " + GetQuery(arrQuery, "u.username") + " THEN u.username ELSE NULL END AS match_username,   CASE WHEN " + GetQuery(arrQuery, "u.name") + " THEN u.name ELSE NULL END AS match_name,   CASE WHEN " + GetQuery(arrQuery, "u.email") + " THEN u.email ELSE NULL END AS match_email,   CASE WHEN " + GetQuery(arrQuery, "cellPhone.phone_number") +
						" THEN cellPhone.phone_number ELSE NULL END AS match_phone_number,   CASE WHEN " + GetQuery(arrQuery, "u.description") + " THEN u.description ELSE NULL END AS match_description,   CASE WHEN " + GetQuery(arrQuery, "u.driver_id") + " THEN u.driver_id ELSE NULL END AS match_driver_id,   CASE WHEN " + GetQuery(arrQuery, "d.device_name") + " THEN d.device_name ELSE NULL END AS match_device_name,   CASE WHEN " + GetQuery(arrQuery, "d.IMEI") +
						" THEN d.IMEI ELSE NULL END AS match_device_imei,   CASE WHEN " + GetQuery(arrQuery, "d.phone_number") + " THEN d.phone_number ELSE NULL END AS match_device_phone_number,   CASE WHEN " + GetQuery(arrQuery, "c.value") + " THEN c.value ELSE NULL END AS match_custom_field FROM groups g JOIN user_groups ug ON ug.group_id = g.group_id JOIN users u ON u.user_id = ug.user_id JOIN gate_user gu ON gu.user_id = u.user_id LEFT JOIN device d ON d.owner_id = u.user_id AND d.device_name <> 'Email' AND d.device_name <> 'Cell Phone' LEFT JOIN device cellPhone ON cellPhone.owner_id = u.user_id AND cellPhone.device_name = 'Cell Phone' LEFT JOIN user_attribute ua ON ua.user_id = u.user_id LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id LEFT JOIN sms_proxy p ON p.owner_id = u.user_id LEFT JOIN custom_field_value c ON c.object_id = u.user_id AND c.namespace = 'User' LEFT JOIN custom_field_template_item ci ON ci.template_item_id = c.template_item_id LEFT JOIN custom_field_designer_item cd ON cd.designer_item_id = ci.designer_item_id WHERE g.application_id = " + iApplicationID + "   AND u.active = 1   AND p.owner_id IS NULL   AND (" + GetQueries(arrQuery) + ")";

			// There is no paging here: every matching user is folded and returned.
			return ExecuteGateUserReaderWithMatches();
		}

		/// <summary>
		/// ORs together the per-field conditions from GetQuery for the ten searchable columns. With
		/// the words {"a","b"}, the result starts "( u.username LIKE '%a%' AND u.username LIKE
		/// '%b%' ) OR ( u.name LIKE ..." and continues through c.value.
		/// </summary>
		string GetQueries(string[] arrQuery)
		{
			// These aliases (u, cellPhone, d, c) must exist in the FROM clause of
			// QueryUsersWithMatches, and the list mirrors its match_ CASE columns.
			string[] arrFieldNames = new string[]{ "u.username", "u.name", "u.email", "cellPhone.phone_number", "u.description", "u.driver_id", "d.device_name", "d.IMEI", "d.phone_number", "c.value" };
			StringBuilder sbQuery = new StringBuilder();
			int iLoop = 0;
			foreach (string strField in arrFieldNames)
			{
				// The separator goes only between terms. Each GetQuery result ends with a space,
				// so the concatenation stays valid SQL.
				if (iLoop > 0)
					sbQuery.Append("OR ");

				sbQuery.Append(GetQuery(arrQuery, strField));

				++iLoop;
			}
			return sbQuery.ToString();
		}

		/// <summary>
		/// Builds one parenthesised condition requiring every word to appear in strKey. For strKey
		/// u.name and the words {"ab","cd"}, it returns "( u.name LIKE '%ab%' AND u.name LIKE
		/// '%cd%' ) ". Each word is escaped through DAOReaderBase.EscapeString before it goes into
		/// the pattern.
		/// </summary>
		string GetQuery(string[] arrQuery, string strKey)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("( ");

			int iLoop = 0;

			foreach (string strValue in arrQuery)
			{
				if (iLoop > 0)
					sb.Append("AND ");

				sb.Append(strKey + " LIKE '%" + DAOReaderBase.EscapeString(strValue) + "%' ");

				++iLoop;
			}

			sb.Append(") ");

			return sb.ToString();
		}

		/// <summary>
		/// Asking for all users frequently cause error messages if the system contain alot of users 
		/// due to SignalR conenction times out so we need to break it up into smaller queries before we
		/// can use this function.
		/// </summary>
		/// <param name="bIncludeInactive"></param>
		public virtual IEnumerable<GateUserBag> GetAllUsers(bool bIncludeInactive)
		{
			// The constant 0 AS attribute_id makes ContainColumn("attribute_id") true in
			// ExecuteGateUserReader, while the zero value makes it skip attribute creation. The
			// result is plain users without attributes, devices or custom fields.
			m_strSQL = "SELECT u.*, gu.*, 0 AS attribute_id " +
					   "FROM users u " +
					   "INNER JOIN gate_user gu ON u.user_id = gu.user_id";

			// Without this clause, inactive users are included as well.
			if (!bIncludeInactive) {
				m_strSQL += " WHERE active = 1";
			}

			// A count of -1 tells ExecuteGateUserReader to read to the end with no page limit.
			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Returns users that have been removed.
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetRemovedUsers()
		{
			// Reads inactive users. The reader then keeps only those whose username has the
			// removed-user shape described on m_bGetRemovedUsers.
			m_strSQL = "SELECT u.*, gu.*, 0 AS attribute_id " +
					   "FROM users u " +
			            "INNER JOIN gate_user gu ON u.user_id = gu.user_id" +
			            " WHERE active = 0";

			// The flag must be set before enumeration starts, because ExecuteGateUserReader checks
			// it on each row. ExecuteGateUserReader clears it again after its loop ends.
			m_bGetRemovedUsers = true;
			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Users of the view's application, optionally narrowed by the view's tags. DISTINCT
		/// removes the duplicate rows that arise when a user carries several of the listed tags or
		/// belongs to several groups of that application.
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetUsersInView(View view) {
			string tagJoin = string.Empty;
			string whereCondition = string.Empty;
			if (view.TagIDs.Count > 0) {
				// The inner join keeps users having at least one of the view's tags.
				tagJoin = " JOIN tag_users tu ON tu.user_id = u.user_id AND tu.tag_id IN " + DAOBase.BuildWhereInSQLString<int>(view.TagIDs);
					
				if (view.MatchAllTags) {
					// For MatchAllTags, a user is kept only when the number of its tag_users rows
					// among the listed tags equals the list size. For example, with TagIDs {3,7},
					// a user with only tag 3 counts 1 and is dropped.
					whereCondition = "WHERE(SELECT COUNT(tu2.tag_id) FROM tag_users tu2 WHERE u.user_id = tu2.user_id AND tu2.tag_id IN " + DAOBase.BuildWhereInSQLString<int>(view.TagIDs) + ") = " + view.TagIDs.Count;
				}
			}

			m_strSQL = "SELECT DISTINCT u.*, gu.*, a.* " +
					   "FROM users u " +
					        "LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
					        "LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
					        "JOIN user_groups ug ON ug.user_id = u.user_id " +
					        "JOIN groups g ON ug.group_id = g.group_id AND g.application_id = " + view.ApplicationID + " " +
						tagJoin +
						" JOIN gate_user gu ON gu.user_id = u.user_id " +
						whereCondition;

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Returns the IDs of active users in the view whose time_stamp and device_activity pass
		/// view.MatchStatusFilter. With tags, membership comes from gate_view_tags for view.ID, and
		/// view.TagIDs serves only to choose this branch and as the HAVING count for MatchAllTags.
		/// Without tags, the users come from the application's group named vehicles.
		/// </summary>
		public IEnumerable<int> GetUserIDInView(View view) {
			if (view.TagIDs.Count > 0) {
                // GROUP BY collapses each user to one row of the subquery. HAVING then requires
                // the user's count of view tags to equal TagIDs.Count when every tag must match.
                m_strSQL =  "SELECT gu.user_id, gu.device_activity, gu.time_stamp FROM gate_user gu " +
                            "JOIN users u ON u.user_id = gu.user_id " +
                            "JOIN ( " +
                            "      SELECT tu.user_id " +
                            "      FROM tag_users tu " +
                            "      JOIN gate_view_tags gvt " +
                            "        ON gvt.tag_id = tu.tag_id" +
                            "      WHERE gvt.gate_view_id = " + view.ID + " " +
                            "      GROUP BY tu.user_id " +
                            (view.MatchAllTags ? "      HAVING COUNT(tu.tag_id) = " + view.TagIDs.Count : "") +
                            ") q ON q.user_id = gu.user_id " +
                            "WHERE u.active = 1";
			} else {
                // The column order differs from the tag branch, but columns are read by name
                // below, so the order does not matter.
                m_strSQL =  "SELECT gu.user_id, gu.time_stamp, gu.device_activity FROM gate_user gu " +
                            "JOIN users u ON u.user_id = gu.user_id " +
                            "JOIN user_groups ug ON ug.user_id = gu.user_id "+
                            "JOIN groups g ON g.group_id = ug.group_id " +
                            "WHERE u.active = 1 "+
                            "AND g.group_name = 'vehicles' "+
                            "AND g.application_id = " + view.ApplicationID;
			}

            // The status filter runs in code per row, so the SQL returns all candidates and only
            // the passing user IDs are yielded lazily.
            foreach (IDataReader reader in Execute())
            {
                if (view.MatchStatusFilter(GetUTCDateTime(reader, "time_stamp"), GetUTCDateTime(reader, "device_activity")))
                {
                    yield return GetInteger(reader, "user_id");
                }
            }
		}

		/// <summary>
		/// Active users in any group of the application whose bo_type equals strBOType. The value
		/// is escaped before it goes into the quoted literal.
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroupBOType(int iApplicationID, string strBOType)
		{
			m_strSQL = "SELECT u.*, gu.* " +
					   "FROM users u " +
						" JOIN gate_user gu ON u.user_id = gu.user_id " +
						" JOIN user_groups ug ON ug.user_id = u.user_id " +
						" JOIN groups g ON g.group_id = ug.group_id " +
						" WHERE g.application_id = " + iApplicationID +
						" AND g.bo_type = '" + EscapeString(strBOType) + "' " +
						" AND u.active = 1 ";

			return ExecuteGateUserReader(0, -1);
		}

        /// <summary>
        /// Full user read for one named group of an application, with devices, cell phone, marker
        /// icon, visible custom fields and accumulators. It can be narrowed to a view's tags and to
        /// users whose gate_user.server_time_stamp is at or after dtUpdatedSince. Paging is by
        /// user, from iStart up to but not including iEnd.
        /// </summary>
        public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroup(int iApplicationID, string strGroupName, int iStart, int iEnd, View? view, DateTime dtUpdatedSince, bool bFilterNoneFullMember)
        {
			// These aliases are the column names ExecuteGateUserReader probes with ContainColumn.
			// acc_delta is latest_value plus current_accumulated_delta, one row per accumulator
			// type.
			string colsToSelect=" u.*, gu.*, a.*, d.device_id, d.device_name, d.IMEI, d.phone_number, d.email, d.dev_def_id, cellPhone.phone_number cellPhoneNumber, i.icon_guid, i.icon_offset_x, i.icon_offset_y, i.rotatable, c.custom_field_value_id, c.value, cd.field_label, cd.designer_item_id, acc.latest_value + acc.current_accumulated_delta as acc_delta, acc.accumulator_type_id as acc_type_id ";
			string tagTables = string.Empty;

			// view is a nullable struct, so its members are reached through Value only after
			// HasValue is checked.
			if (view.HasValue && view.Value.TagIDs.Count > 0) {
				tagTables =
					"JOIN ( " +
					"      SELECT tu.user_id " +
					"      FROM tag_users tu " +
					"      JOIN gate_view_tags gvt " +
					"        ON gvt.tag_id = tu.tag_id" +
					"      WHERE gvt.gate_view_id = " + view.Value.ID + " " +
					"      GROUP BY tu.user_id " +
						   (view.Value.MatchAllTags ? "      HAVING COUNT(tu.tag_id) = " + view.Value.TagIDs.Count : "") +
					") AS tm ON tm.user_id = u.user_id ";
			}

			string updatedSinceSQL = string.Empty;
			// DateTime.MinValue means no time filter.
			if (dtUpdatedSince > DateTime.MinValue){
				updatedSinceSQL = "AND gu.server_time_stamp >= " + Privitix.DAO.DAOBase.BuildDateTimeString(dtUpdatedSince);
			}

			m_strSQL = "SELECT "+colsToSelect+"FROM users u " +
					 tagTables +
					 "JOIN user_groups ug ON ug.user_id = u.user_id " +
					 "JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID + " AND g.group_name = '" + EscapeString(strGroupName) + "' " +
					 "JOIN gate_user gu ON gu.user_id = u.user_id " +
					 "LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
					 "LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
					 "LEFT JOIN device d ON d.owner_id = u.user_id AND d.device_name <> 'Email' AND d.device_name <> 'Cell Phone' " +
					 "LEFT JOIN device cellPhone ON cellPhone.owner_id = u.user_id AND cellPhone.device_name = 'Cell Phone' " +
					 "LEFT JOIN iconlib_icon i ON i.iconlib_icon_id = a.int_value AND a.attribute_name = 'MarkerIconID' " +
					 "LEFT JOIN custom_field_value c ON c.object_id = u.user_id AND c.namespace = 'User' " +
					 "LEFT JOIN custom_field_template_item ci ON ci.template_item_id = c.template_item_id AND ci.visible = 1 " +
					 "LEFT JOIN custom_field_designer_item cd ON cd.designer_item_id = ci.designer_item_id " +
					 "LEFT JOIN accumulator acc ON u.user_id = acc.user_id " +
					 "WHERE u.active = 1 " + updatedSinceSQL;

			// The count is a difference of indices: iStart 20 and iEnd 40 return 20 users, from
			// the 21st to the 40th.
			return ExecuteGateUserReader(iStart, (iEnd - iStart));
		}

		/// <summary>
		/// Selecting d.* gives the reader every device column, so each user's devices are built in
		/// full from the joined rows.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersAndDevicesByApplication(int iApplicationID)
		{
			m_strSQL = "SELECT DISTINCT u.*, gu.*, a.*, d.* " +
					   "FROM users u " +
						"LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						"LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						"LEFT JOIN device d ON d.owner_id = u.user_id "+
						"JOIN user_groups ug ON ug.user_id = u.user_id "+
						"JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID +" " +
						"JOIN gate_user gu ON gu.user_id = u.user_id";

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Two-stage update read. First it takes slim bags (position, activity, name) for active
		/// vehicles-group users whose gate_user row changed since dtUpdatedSince, optionally
		/// narrowed to a view's tags. It then overlays any attributes and accumulators that changed
		/// in the same window.
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetUpdatesForUsersInGroup(int iApplicationID, int iStart, int iEnd, View? view, DateTime dtUpdatedSince)
		{
			string tagTables = string.Empty;

			if (view.HasValue && view.Value.TagIDs.Count > 0) {
				tagTables =
					"JOIN ( " +
					"      SELECT tu.user_id " +
					"      FROM tag_users tu " +
					"      JOIN gate_view_tags gvt " +
					"        ON gvt.tag_id = tu.tag_id" +
					"      WHERE gvt.gate_view_id = " + view.Value.ID + " " +
					"      GROUP BY tu.user_id " +
					(view.Value.MatchAllTags ? "      HAVING COUNT(tu.tag_id) = " + view.Value.TagIDs.Count : "") +
					") AS tm ON tm.user_id = u.user_id ";
			}

			m_strSQL = "SELECT gu.*, u.username, u.name FROM users u " +
				tagTables +
				"JOIN user_groups ug ON ug.user_id = u.user_id " +
							"JOIN groups g ON g.group_id = ug.group_id AND group_name = 'vehicles' " +
							"AND g.application_id = " + iApplicationID +
							" JOIN gate_user gu ON gu.user_id = u.user_id " +
							"WHERE u.active = 1" +
							" AND gu.server_time_stamp >= " + DAOBase.BuildDateTimeString(dtUpdatedSince);

			// Copying into a List runs the first query to completion before
			// mergeAttributeAndAccumulatorUpdates overwrites m_strSQL with its own statements.
			List<GateUserBag> lstUsersWithUpdatedLocationsOnly = new List<GateUserBag>(ExecuteGateUserSlim());

			return mergeAttributeAndAccumulatorUpdates(lstUsersWithUpdatedLocationsOnly, dtUpdatedSince);
		}

		/// <summary>
		/// We want to avoid doing any updating of users if they have no updates at all. Now we can 
		/// merger any updated attribute or accumulator updates that have happened that will be send out as a new json state.
		/// This function require us to read the data twice so we only want to do this as an last measure.
		/// </summary>
		/// <param name="lstUsers"></param>
		/// <param name="dtTimeStamp">We pull all attributes that have changed since this date</param>
		/// <returns>The unchanged users with updates for any attributes that have also changed.</returns>
		public List<GateUserBag> mergeAttributeAndAccumulatorUpdates(List<GateUserBag> lstUsers, DateTime dtTimeStamp) {
			// With no users, no queries run and the empty list comes back, which also avoids
			// building an empty IN list.
			if (lstUsers.Count > 0) {
				// The users' IDs become one IN list, which both follow-up queries share.
				string strUserIDs = DAOBase.BuildWhereInSQLString(lstUsers.ConvertAll(delegate(GateUserBag _user) {
					return _user.Id;
				}));

				Dictionary<int, List<AttributeBase>> dicAttributes = new Dictionary<int, List<AttributeBase>>();
				m_strSQL = "SELECT a.*, ua.user_id FROM attribute a JOIN user_attribute ua ON ua.attribute_id = a.attribute_id WHERE ua.server_time_stamp >= " + DAOBase.BuildDateTimeString(dtTimeStamp) + " AND ua.user_id IN " + strUserIDs;
				foreach (IDataReader reader in Execute()) {
					int iUserID = GetInteger(reader, "user_id");
					AttributeBase att = AttributeReaderDAO.CreateAttributeFromReader(reader);
					
					// MarkerIconID attributes are left out of the merged attribute lists.
					if (att.Name != "MarkerIconID") {
						
						if (!dicAttributes.ContainsKey(iUserID))
							dicAttributes[iUserID] = new List<AttributeBase>();
						
						dicAttributes[iUserID].Add(att);
					}
				}

				Dictionary<int, Dictionary<int, double>> dicAccumulators = new Dictionary<int, Dictionary<int, double>>();
				m_strSQL = "SELECT acc.user_id, acc.latest_value + acc.current_accumulated_delta as acc_delta, acc.accumulator_type_id as acc_type_id FROM accumulator acc WHERE acc.time_stamp >= " + DAOBase.BuildDateTimeString(dtTimeStamp) + " AND user_id IN " + strUserIDs;
				foreach (IDataReader reader in Execute()) {
					int iUserID = GetInteger(reader, "user_id");
					int iTypeID = GetInteger(reader, "acc_type_id");

					if (!dicAccumulators.ContainsKey(iUserID)) {
						dicAccumulators[iUserID] = new Dictionary<int, Double>();
					}

					// A later row for the same user and accumulator type overwrites the earlier
					// value, so the last row read wins.
					dicAccumulators[iUserID][iTypeID] = GetDouble(reader, "acc_delta");
				}

				// Only users with changed attributes or accumulators have their data replaced, and
				// other bags keep what ExecuteGateUserSlim gave them. Note that SetAttributes
				// replaces the bag's attributes with only the changed ones.
				for (int iUser = 0; iUser < lstUsers.Count; iUser++) {
					GateUserBag user = lstUsers[iUser];
					if (dicAttributes.ContainsKey(user.Id)) { // Do we have any updated attributes for the current user?
						user.SetAttributes(new List<AttributeBase>(dicAttributes[user.Id]));
						// Writing the bag back into the list keeps the change if GateUserBag is a
						// value type. For a reference type, it stores the same object again.
						lstUsers[iUser] = user;
					}

					if (dicAccumulators.ContainsKey(user.Id)) { // Do we have any updated accumulators for the current user?
						user.SetAccumulatorData(dicAccumulators[user.Id]);
						lstUsers[iUser] = user;
					}
				}
			}

			return lstUsers;
		}

		/// <summary>
		/// All users of any active state in groups of the application, each with its attributes.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersByApplication(int iApplicationID)
		{
			m_strSQL = "SELECT DISTINCT u.*, gu.*, a.* " +
						"FROM users u " +
						" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id "+
						" JOIN user_groups ug ON ug.user_id = u.user_id "+
						" JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID + " " +
						" JOIN gate_user gu ON gu.user_id = u.user_id";

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Same query as the overload above, with bFilterInactive true adding the restriction to
		/// active users.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersByApplication(int iApplicationID, bool bFilterInactive)
		{
			if (bFilterInactive)
			{
				m_strSQL = "SELECT DISTINCT u.*, gu.*, a.* " +
							"FROM users u " +
							" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
							" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
							" JOIN user_groups ug ON ug.user_id = u.user_id " +
							" JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID + " " +
							" JOIN gate_user gu ON gu.user_id = u.user_id " +
							"WHERE u.active = 1";
			}
			else
			{
				m_strSQL = "SELECT DISTINCT u.*, gu.*, a.* " +
							"FROM users u " +
							" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
							" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
							" JOIN user_groups ug ON ug.user_id = u.user_id " +
							" JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID + " " +
							" JOIN gate_user gu ON gu.user_id = u.user_id";
			}
			
			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Users by ID with their attributes. iIndex and iCount page by user in
		/// ExecuteGateUserReader, and bActiveOnly drops inactive users.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersByIDs(IEnumerable<int> userIDs, int iIndex, int iCount, bool bActiveOnly)
		{
			m_strSQL = "SELECT u.*, gu.*, a.* " +
					   "FROM users u " +
						" JOIN gate_user gu ON u.user_id = gu.user_id " +
						" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						" WHERE u.user_id IN " + BuildWhereInSQLString<int>(userIDs);

			if (bActiveOnly)
			{
				m_strSQL += " AND u.active = 1";
			}

			return ExecuteGateUserReader(iIndex, iCount);
		}

		/// <summary>Get all information about a number supplied list of users</summary>
		/// <param name="userIDs"></param>
		/// <returns></returns>
		public IEnumerable<GateUserBag> GetFullUsersByIDs(IEnumerable<int> userIDs, int iIndex, int iCount)
		{
			string colsToSelect=" u.*, gu.*, a.*, d.device_id, d.device_name, d.IMEI, d.phone_number, d.email, d.dev_def_id, cellPhone.phone_number cellPhoneNumber, i.icon_guid, i.icon_offset_x, i.icon_offset_y, i.rotatable, c.custom_field_value_id, c.value, cd.field_label, cd.designer_item_id ";

			m_strSQL = "SELECT "+colsToSelect+"FROM users u " +
					   "JOIN gate_user gu ON gu.user_id = u.user_id " +
						"LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						"LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						"LEFT JOIN device d ON d.owner_id = u.user_id AND d.device_name <> 'Email' AND d.device_name <> 'Cell Phone' " +
						"LEFT JOIN device cellPhone ON cellPhone.owner_id = u.user_id AND cellPhone.device_name = 'Cell Phone' " +
						"LEFT JOIN iconlib_icon i ON i.iconlib_icon_id = a.int_value AND a.attribute_name = 'MarkerIconID' " +
						"LEFT JOIN custom_field_value c ON c.object_id = u.user_id AND c.namespace = 'User' " +
						"LEFT JOIN custom_field_template_item ci ON ci.template_item_id = c.template_item_id AND ci.visible = 1 " +
						"LEFT JOIN custom_field_designer_item cd ON cd.designer_item_id = ci.designer_item_id " +
						"WHERE u.user_id IN " + BuildWhereInSQLString<int>(userIDs) +
						" ORDER BY u.user_id "; // Needed so that we get all devices sorted together by the user.

			return ExecuteGateUserReader(iIndex, iCount);
		}

		/// <summary>
		/// Users of application iAppID holding one tag from arrRoleIDs and one tag from arrTagIDs,
		/// both from the same application. For example, with roles {2} and tags {5,6}, a user
		/// tagged 2 and 6 matches. A null list drops that condition, though the user still needs
		/// some tag row for each join.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersByApplicationRoleTag(int iAppID, IEnumerable<int> arrRoleIDs, IEnumerable<int> arrTagIDs)
		{
			m_strSQL = "SELECT DISTINCT u . *, " +
									"gu . * " +
					   "FROM   users u " +
							  "INNER JOIN gate_user gu " +
									  "ON u.user_id = gu.user_id " +
							  "INNER JOIN tag_users tRole " +
									  "ON tRole.user_id = u.user_id " +
							  "INNER JOIN tag t1 " +
									  "ON t1.tag_id = tRole.tag_id " +
							  "INNER JOIN tag_users tTag " +
									  "ON tTag.user_id = u.user_id " +
							  "INNER JOIN tag t2 " +
									  "ON t2.tag_id = tTag.tag_id " +
										 "AND t2.application_id = t1.application_id " +
					   "WHERE  t1.application_id = " + iAppID;

			// The condition is added only for a non-null list. An empty list passes through
			// BuildWhereInSQLString unchanged.
			if (arrRoleIDs != null)
			{
				m_strSQL += " AND tRole.tag_id IN " + DAOBase.BuildWhereInSQLString<int>(arrRoleIDs);
			}

			if (arrTagIDs != null)
			{
				m_strSQL += " AND tTag.tag_id IN " + DAOBase.BuildWhereInSQLString<int>(arrTagIDs);
			}

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Users tagged _Unit in any application not listed in arrAppIDs. Passing null includes
		/// every application.
		/// </summary>
		public IEnumerable<GateUserBag> GetUnitsForAllApplicationsExcept(int[] arrAppIDs)
		{
			m_strSQL = "SELECT DISTINCT u.*, " +
									"gu.* " +
					   "FROM   users u " +
							  "INNER JOIN gate_user gu " +
									  "ON u.user_id = gu.user_id " +
							  "INNER JOIN tag_users tu " +
									  "ON tu.user_id = u.user_id " +
							  "INNER JOIN tag t " +
									  "ON t.tag_id = tu.tag_id " +
					   "WHERE  t.tag_name = '_Unit'" + ((arrAppIDs != null) ? " AND t.application_id NOT IN " + DAOBase.BuildWhereInSQLString<int>(arrAppIDs) : "");

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Users holding a tag with the given name whose bo_type is the full type name of
		/// RoleTagWriter, outside the listed applications. Passing null for arrAppIDs includes
		/// every application.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersByRoleForAllApplicationsExcept(string strRoleName, int[] arrAppIDs)
		{
			m_strSQL = "SELECT DISTINCT u.*, " +
									"gu.* " +
					   "FROM   users u " +
							  "INNER JOIN gate_user gu " +
									  "ON u.user_id = gu.user_id " +
							  "INNER JOIN tag_users tu " +
									  "ON tu.user_id = u.user_id " +
							  "INNER JOIN tag t " +
									  "ON t.tag_id = tu.tag_id " +
					   "WHERE  t.tag_name = '" + EscapeString(strRoleName) + "'" +
						   "   AND t.bo_type = '" + typeof(Privitix.Directory.Security.RoleTagWriter).FullName + "'";

			if (arrAppIDs != null)
			{
				m_strSQL += " AND t.application_id NOT IN " + Privitix.DAO.DAOBase.BuildWhereInSQLString<int>(arrAppIDs);
			}

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Starts from attribute rows whose int_value equals iconID. With the LEFT JOINs, each such
		/// attribute row stays in the result even without a matching user row.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersByIconID(int iconID, int iIndex, int iCount)
		{
			m_strSQL = "SELECT ua.*, a.*, gu.*, u.* " +
						"FROM user_attribute ua " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						" LEFT JOIN gate_user gu ON gu.user_id = ua.user_id " +
						" LEFT JOIN users u ON u.user_id = ua.user_id " +
						"WHERE attribute_name = 'markerIconID' " +
						"AND int_value = " + iconID;

			return ExecuteGateUserReader(iIndex, iCount);
		}

		/// <summary>
		/// Users carrying any of the tags, restricted to tags whose application matches one of the
		/// user's groups. DISTINCT collapses repeats from multiple tags or groups.
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetUsersInTags(IEnumerable<int> tagIDs, int iIndex, int iCount, bool bIncludeInactive)
		{
			string selectQuery = Privitix.DAO.DAOBase.BuildWhereInSQLString<int>(tagIDs);
			// When the tag list yields no IN text, the 1=2 query returns no rows, so the reader
			// yields nothing.
			if (string.IsNullOrEmpty(selectQuery))
			{
				m_strSQL = "SELECT * FROM users u WHERE 1=2";
				return ExecuteGateUserReader(iIndex, iCount);
			}

			m_strSQL = "SELECT DISTINCT u.*, gu.*, a.* " +
						"FROM users u " +
						" JOIN gate_user gu ON gu.user_id = u.user_id " +
						" JOIN tag_users tu ON tu.user_id = u.user_id " +
						" JOIN user_groups ug ON ug.user_id = tu.user_id " +
						" JOIN groups g ON g.group_id = ug.group_id " +
						" JOIN tag t ON t.tag_id = tu.tag_id AND t.application_id = g.application_id " +
						" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						" WHERE tu.tag_id IN " + selectQuery;
			
			if (!bIncludeInactive)
			{
				m_strSQL += " AND u.active = 1";
			}
			
			return ExecuteGateUserReader(iIndex, iCount);
		}

		/// <summary>
		/// Users whose user_template_id is in the given list, with attributes, paged by user.
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetUsersInUserTypes(IEnumerable<int> userTypesIDs, int iIndex, int iCount)
		{
			m_strSQL = "SELECT u.*, gu.*, a.* " +
						"FROM users u " +
						" JOIN gate_user gu ON gu.user_id = u.user_id " +
						" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						" WHERE u.user_template_id IN " + Privitix.DAO.DAOBase.BuildWhereInSQLString<int>(userTypesIDs);

			return ExecuteGateUserReader(iIndex, iCount);
		}

		/// <summary>
		/// Looks up the user whose default_driver_user_id matches. It returns the first folded
		/// user, or a new empty GateUserBag when none matches, so callers never receive null.
		/// </summary>
		public GateUserBag GetUserByDefaultDriverID(int iDefaultDriverID)
		{
			GateUserBag gateuser = new GateUserBag();
			m_strSQL = "SELECT u.*, gu.*, a.* " +
					   "FROM users u " +
						" JOIN gate_user gu ON u.user_id = gu.user_id " +
						" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						" WHERE u.default_driver_user_id = " + iDefaultDriverID;

			// The whole result is read into a list, although only the first user is kept.
			List<GateUserBag> users = new List<GateUserBag>(ExecuteGateUserReader(0, -1));

			if (users.Count > 0)
			{
				gateuser = users[0];
			}

			return gateuser;
		}

		/// <summary>
		/// Exact username match on the escaped value. As with the driver lookup, a miss returns a
		/// new empty GateUserBag.
		/// </summary>
		public GateUserBag GetUserByUsername(string strUsername)
		{
			GateUserBag gateuser = new GateUserBag();
			m_strSQL = "SELECT u.*, gu.*, a.* " +
					   "FROM users u " +
						" JOIN gate_user gu ON gu.user_id = u.user_id " +
						" LEFT JOIN user_attribute ua ON u.user_id = ua.user_id " +
						" LEFT JOIN attribute a ON a.attribute_id = ua.attribute_id " +
						" WHERE u.username = '" + DAOReaderBase.EscapeString(strUsername) + "'";

			List<GateUserBag> users = new List<GateUserBag>(ExecuteGateUserReader(0, -1));

			if (users.Count > 0)
			{
				gateuser = users[0];
			}

			return gateuser;
		}

		/// <summary>
		/// Finds users with tag iTagID whose position updated at or after dtSince lies in a box
		/// around pos. The box uses the longitudes of points moved dblRadius at 90 and 270 degrees
		/// and the latitudes of points moved at 180 and 0 degrees. The filter is therefore a
		/// rectangle, and its corners lie farther than dblRadius from pos.
		/// </summary>
		public IEnumerable<GateUserBag> GetUsersInRadiusByTagID(Position pos, double dblRadius, int iTagID, DateTime dtSince)
		{
			BoundingBox box = new BoundingBox(
				pos.Move(dblRadius, 90.0).Longitude,
				pos.Move(dblRadius, 270.0).Longitude,
				pos.Move(dblRadius, 180.0).Latitude,
				pos.Move(dblRadius, 0.0).Latitude
			);

			// The embedded line breaks and tabs are only whitespace inside the SQL.
			m_strSQL = "SELECT u.*,\r\n" +
						"\t\t\t\t\t\t gu.*\r\n" +
						"\t\t\t\t\tFROM users u\r\n" +
						"\t\t\t\t\t\t JOIN gate_user gu\r\n" +
						"\t\t\t\t\t\t   ON u.user_id = gu.user_id\r\n" +
						"\t\t\t\t\t\t JOIN user_groups ug\r\n" +
						"\t\t\t\t\t\t   ON ug.user_id = u.user_id\r\n" +
						"\t\t\t\t\t\t JOIN tag_users tu\r\n" +
						"\t\t\t\t\t\t   ON tu.user_id = u.user_id\r\n" +
						"\t\t\t\t   WHERE tu.tag_id = " + iTagID + "\r\n" +
						"\t\t\t\t\t\t AND gu.server_time_stamp >= " + Privitix.DAO.DAOBase.BuildDateTimeString(dtSince) + "\r\n" +
						"\t\t\t\t\t\t AND " + Privitix.Geo.Index.QueryHelper.BuildBoundingBoxWhere(box, "gu.latitude", "gu.longitude") + "";

			return ExecuteGateUserReader(0, -1);
		}

		/// <summary>
		/// Builds one GateUserBag per row with no folding of rows, filling only user ID, username,
		/// name, device_activity, track point and speed, and leaving the rest empty, null or -1. It
		/// suits SQL such as that of GetUpdatesForUsersInGroup, which returns one row per user.
		/// </summary>
		protected virtual IEnumerable<GateUserBag> ExecuteGateUserSlim() {
			foreach (IDataReader reader in Execute()) {
				// The track point's ground speed is the fallback when calculated_speed is NULL.
				Privitix.Geo.TrackPoint tp = GetTrackPoint();
				yield return new GateUserBag(
					GetInteger(reader, "user_id"),
					GetString(reader, "username"),
					GetString(reader, "name"),
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					GetUTCDateTime(reader, "device_activity"),
					tp,
					AdminRight.Member,
					null,
					string.Empty,
					-1,
					null,
					null,
					string.Empty,
					null,
					new Dictionary<string, string>(),
					(IsDBNull("calculated_speed") ? tp.Velocity.GroundSpeed : GetDouble("calculated_speed")),
					null,
					-1				
				);
			}
		}

		/// <summary>
		/// Folds the result rows into one GateUserBag per user, relying on each user's rows being
		/// adjacent. Scalar fields come from the user's first row, while devices, attributes,
		/// custom fields and accumulators are gathered across all its rows, with duplicates dropped
		/// by ID or key. Paging counts users: users before iStartIndex are skipped, reading stops
		/// once iCount users are done, and -1 means no limit.
		/// </summary>
		protected virtual IEnumerable<GateUserBag> ExecuteGateUserReader(int iStartIndex, int iCount)
		{
			// Zero-based index of the user whose rows are being read. It advances each time
			// user_id changes.
			int iPostLoopIndex = 0;

			int iUserID = 0;
			string strUsername = string.Empty;
			string strName = string.Empty;
			string strSurname = string.Empty;
			string strDescription = string.Empty;
			string strDriverID = string.Empty;
			string strEmail = string.Empty;
			string strCellPhoneNumber = string.Empty;
			double dblSpeed = 0.0;
			int iApplicationID = 0;
			DateTime dtActivity = DateTime.MinValue;
			TrackPoint track = null;
			Dictionary<int, DeviceBag> dicDevices = new Dictionary<int, DeviceBag>();
			string strLastTransport = string.Empty;
			int iUserTemplateID = 0;

			GateUserIconBag icon = null;
			Dictionary<string, string> dicCustomFields = new Dictionary<string, string>();

			Dictionary<int, AttributeBase> dicAttributes = new Dictionary<int, AttributeBase>();

			// The user_id seen most recently while skipping rows before the page. It detects user
			// changes before any user has been loaded.
			int iTestUserID = 0;
			Dictionary<int, double> accData = new Dictionary<int, double>();
			// Loop thru data table and create directory objects and stuff them in a hash table to receive as result
			foreach (IDataReader reader in Execute())
			{
				// Once the index passes the page end, no more rows are needed. For example,
				// iStartIndex 20 with iCount 10 stops at the first row of the 31st user.
				if (iCount != -1 && iPostLoopIndex >= iStartIndex + iCount)
				{
					break;
				}

				// Rejected rows are skipped before any counting, so paging counts only users with
				// the removed-user username shape. For example, abcdefgh.ijkl.m, with 15
				// characters and dots at indices 8 and 13, passes the test.
				if (m_bGetRemovedUsers) {
					string _username = GetString(reader, "username"); // Using m_bGetRemovedUsers because its possible to create real users with that user format
					if (!(_username.Length == 15 && _username.IndexOf('.') == 8 && _username.IndexOf('.', 9) == 13)) { // Not a removed user
						continue;
					}
				}

				// A row that starts a new user before the page is counted here, so that the row
				// reaching iStartIndex is read into the page below.
				if (iPostLoopIndex < iStartIndex && iTestUserID != 0 && iTestUserID != GetInteger(reader, "user_id"))
				{
					iTestUserID = GetInteger(reader, "user_id");
					iPostLoopIndex++;
				}

				// Trace of iStartIndex 2 and iCount 1 with rows A,A,B,C,C,D: the rows of A and B
				// are only counted, the first row of C loads C at index 2, and the row of D yields
				// C and moves to index 3. The final check then declines D.
				if (iPostLoopIndex >= iStartIndex)
				{
					// The first row inside the page loads the user's scalar fields, since no user
					// is loaded yet.
					if (iUserID == 0)
					{
						iUserID = GetInteger(reader, "user_id");
						strUsername = GetString(reader, "username");
						strName = GetString(reader, "name");
						strSurname = GetString(reader, "surname");
						strDescription = GetString(reader, "description");
						strLastTransport = GetString(reader, "last_transport");
						strEmail = GetString(reader, "email");
						strCellPhoneNumber = ContainColumn("cellPhoneNumber") ? GetString(reader, "cellPhoneNumber") : string.Empty;
						dtActivity = GetUTCDateTime(reader, "device_activity");
						track = this.GetTrackPoint();
						dblSpeed = (IsDBNull("calculated_speed") ? track.Velocity.GroundSpeed : GetDouble("calculated_speed"));
						strDriverID = GetString(reader, "driver_id");
						iUserTemplateID = GetInteger(reader, "user_template_id");
						iApplicationID = GetInteger(reader, "original_application_id");
					}

					// Only create the object when we have found all devices, attributes, and user parameters for the user
					if (iUserID != GetInteger(reader, "user_id"))
					{
						// Attributes and devices are copied into new lists. The dictionaries are
						// then replaced rather than cleared, so the custom fields and accumulator
						// data handed to the yielded bag are not changed by the next user's rows.
						yield return new GateUserBag(iUserID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtActivity, track, AdminRight.Member, new List<AttributeBase>(dicAttributes.Values), strDriverID, iUserTemplateID, null, new List<DeviceBag>(dicDevices.Values), strCellPhoneNumber, icon, dicCustomFields, dblSpeed, accData, iApplicationID);

						dicAttributes = new Dictionary<int, AttributeBase>();
						dicCustomFields = new Dictionary<string, string>();
						dicDevices = new Dictionary<int, DeviceBag>();
						accData = new Dictionary<int, double>();

						// Loads the new user's fields from this row. The icon is reset because
						// only a MarkerIconID attribute row of the new user may set it again.
						iUserID = GetInteger(reader, "user_id");
						strUsername = GetString(reader, "username");
						strName = GetString(reader, "name");
						strSurname = GetString(reader, "surname");
						strDescription = GetString(reader, "description");
						strLastTransport = GetString(reader, "last_transport");
						strEmail = GetString(reader, "email");
						strCellPhoneNumber = ContainColumn("cellPhoneNumber") ? GetString(reader, "cellPhoneNumber") : string.Empty;
						dtActivity = GetUTCDateTime(reader, "device_activity");
						track = this.GetTrackPoint();
						dblSpeed = (IsDBNull("calculated_speed") ? track.Velocity.GroundSpeed : GetDouble("calculated_speed"));
						strDriverID = GetString(reader, "driver_id");
						iUserTemplateID = GetInteger(reader, "user_template_id");
						iApplicationID = GetInteger(reader, "original_application_id");
						icon = null;
						iPostLoopIndex++;
					}

					// Custom field columns exist only in the full queries. A zero ID means the
					// LEFT JOIN found no value for this row.
					if (ContainColumn("custom_field_value_id"))
					{
						if (GetInteger(reader, "custom_field_value_id") != 0)
						{
							// The key joins the label and the designer item ID, so the label Color
							// with item 12 gives Color12. The first value seen for a key is kept.
							string key = GetString(reader, "field_label") + GetInteger(reader, "designer_item_id");
							if (!dicCustomFields.ContainsKey(key))
							{
								dicCustomFields.Add(key, GetString(reader, "value"));
							}
						}
					}

					// The column may be present with value 0, as in GetAllUsers, which means there
					// is no attribute to build.
					if (ContainColumn("attribute_id"))
					{
						int iAttributeID;
						if ((iAttributeID = GetInteger(reader, "attribute_id")) != 0)
						{
							// The same attribute repeats on every row produced by the device and
							// custom field joins, so only its first row builds the object.
							if (!dicAttributes.ContainsKey(iAttributeID))
							{
								AttributeBase attribute = AttributeReaderDAO.CreateAttributeFromReader(reader);
								dicAttributes[iAttributeID] = attribute;
								// Extract markerIconDetails from attribute

								// The first condition is checked for every attribute - consider making this a separate query like the secondary phones (all custom fields)
								if (attribute.Name == "MarkerIconID" && ContainColumn("icon_guid") && ContainColumn("icon_offset_x") && ContainColumn("icon_offset_y") && ContainColumn("rotatable"))
								{
									// Icon details come from the iconlib_icon row joined to this
									// MarkerIconID attribute, and the icon columns exist only in
									// queries that select them.
									string strIconGuid = GetString(reader, "icon_guid");
									int iOffsetX = GetInteger(reader, "icon_offset_x");
									int iOffsetY = GetInteger(reader, "icon_offset_y");

									int iRotateable = GetInteger(reader, "rotatable");

									// A rotatable value above zero counts as rotatable.
									icon = new GateUserIconBag(iOffsetX, iOffsetY, strIconGuid, (iRotateable > 0));
								}
							}
						}
					}

					if (ContainColumn("device_id"))
					{
						int iDeviceID;
						if ((iDeviceID = GetInteger(reader, "device_id")) != 0)
						{
							if (!dicDevices.ContainsKey(iDeviceID))
							{
								// Only the ID, name, IMEI, phone number, email and dev_def_id come
								// from the row, and every other DeviceBag field gets a default. An
								// unparsable phone number becomes MSISDN.Empty.
								dicDevices[iDeviceID] = new DeviceBag(iDeviceID, DateTime.MinValue, GetString(reader, "device_name"), false, 0.0,
																	  this.GetString("IMEI"), this.TryGetDeviceMSISDN(), this.GetString("email"), string.Empty, string.Empty,
																	  string.Empty, 0, string.Empty, 0, string.Empty, 0, string.Empty, 0, 0, this.GetInteger("dev_def_id"), 0,
																	  0.0, 0.0, DateTime.MinValue, iUserID, string.Empty, string.Empty, string.Empty);
							}
						}
					}

					// Both columns must exist. A zero type ID means the LEFT JOIN found no
					// accumulator, and the first value per type is kept.
					if (ContainColumn("acc_delta") && ContainColumn("acc_type_id")) {
						int iTypeID;
						if ((iTypeID = GetInteger(reader, "acc_type_id")) != 0) {
							if (!accData.ContainsKey(iTypeID)) {
								accData.Add(iTypeID, GetDouble(reader, "acc_delta"));
							}
						}
					}
				}
				else
				{
					// Before the page, only user changes are tracked, so that users can be counted
					// without reading their data.
					if (iTestUserID == 0)
					{
						iTestUserID = GetInteger(reader, "user_id");
					}
					else if (iTestUserID != GetInteger(reader, "user_id"))
					{
						iTestUserID = GetInteger(reader, "user_id");
						iPostLoopIndex++;
					}
				}
			}

			// The last user has no following row to trigger its yield. An iUserID still at 0 means
			// no row reached the page. A user that starts after the page end is not yielded.
			if (iUserID != 0 && (iCount == -1 || iPostLoopIndex < iStartIndex + iCount))
			{
				yield return new GateUserBag(iUserID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtActivity, track, AdminRight.Member, new List<AttributeBase>(dicAttributes.Values), strDriverID, iUserTemplateID, null, new List<DeviceBag>(dicDevices.Values), strCellPhoneNumber, icon, dicCustomFields, dblSpeed, accData, iApplicationID);
			}
			
			// The removed-user filter is switched off again only once the loop and the final yield
			// have completed.
			m_bGetRemovedUsers = false;
		}

		/// <summary>
		/// Parses the current row's phone_number. On failure, it logs the number with the device ID
		/// and returns MSISDN.Empty, so one bad number does not stop the read.
		/// </summary>
		private MSISDN TryGetDeviceMSISDN() {
			string number = GetString("phone_number");
			try {
				return MSISDN.Parse(number);
			} catch (Exception _e) {
				string msg = "Invalid phone number " + (number ?? "") + " for device " + GetInteger("device_id");
				m_nlog.ErrorException(msg, _e);

				return MSISDN.Empty;
			}
		}

        /// <summary>
        /// Folds adjacent rows per user like ExecuteGateUserReader, but without paging or icon and
        /// accumulator data. It also collects the match_ columns of every row into one dictionary
        /// per user. Attributes are deduplicated with List.Contains, devices by ID, and custom
        /// fields by key, and a custom field needs the visible flag.
        /// </summary>
        protected virtual IEnumerable<GateUserBag> ExecuteGateUserReaderWithMatches()
        {
            int iUserID = 0;
            string strUsername = string.Empty;
            string strName = string.Empty;
            string strSurname = string.Empty;
            string strDescription = string.Empty;
            string strLastTransport = string.Empty;
            string strDriverID = string.Empty;
            string strEmail = string.Empty;
            string strCellPhoneNumber = string.Empty;
            DateTime dtActivity = DateTime.MinValue;
            TrackPoint track = null;
            List<AttributeBase> lstAttributes = new List<AttributeBase>();
            List<DeviceBag> lstDevices = new List<DeviceBag>();
            string strLastServerID = string.Empty;
            int iUserTemplateID = 0;
            Dictionary<string, string> dicMatches = new Dictionary<string, string>();
            Dictionary<string, string> dicCustomFields = new Dictionary<string, string>();
            double dblSpeed = 0.0;
            int iApplicationID = 0;

            // Loop thru data table and create directory objects and stuff them in a hash table to receive as result
            foreach (IDataReader reader in Execute())
            {
                if (iUserID == 0)
                {
                    iUserID = GetInteger(reader, "user_id");
                    strUsername = GetString(reader, "username");
                    strName = GetString(reader, "name");
                    strSurname = GetString(reader, "surname");
                    strDescription = GetString(reader, "description");
                    strLastTransport = GetString(reader, "last_transport");
                    strEmail = GetString(reader, "email");
                    strCellPhoneNumber = ContainColumn("cellPhoneNumber") ? GetString(reader, "cellPhoneNumber") : string.Empty;
                    dtActivity = GetUTCDateTime(reader, "device_activity");
                    track = this.GetTrackPoint();
                    dblSpeed = (IsDBNull("calculated_speed") ? track.Velocity.GroundSpeed : GetDouble("calculated_speed"));
                    strDriverID = GetString(reader, "driver_id");
                    iUserTemplateID = GetInteger(reader, "user_template_id");
                    dicMatches = GetMatches(reader);
                    iApplicationID = GetInteger(reader, "original_application_id");
                }

                // Only create the object when we have found all devices, attributes, and user parameters for the user
                if (iUserID != GetInteger(reader, "user_id"))
                {
                    // The lists and dictionaries go to the bag directly, so new ones are created
                    // below instead of clearing the old ones.
                    yield return new GateUserBag(iUserID, strUsername, strName, strSurname, strDescription, strLastTransport, strEmail, dtActivity, track, AdminRight.Member, lstAttributes, strDriverID, iUserTemplateID, dicMatches, lstDevices, strCellPhoneNumber, null, dicCustomFields, dblSpeed, null, iApplicationID);
                    
                    lstAttributes = new List<AttributeBase>();
                    lstDevices = new List<DeviceBag>();
                    dicMatches = new Dictionary<string, string>();
                    dicCustomFields = new Dictionary<string, string>();

                    iUserID = GetInteger(reader, "user_id");
                    strUsername = GetString(reader, "username");
                    strName = GetString(reader, "name");
                    strSurname = GetString(reader, "surname");
                    strDescription = GetString(reader, "description");
                    strLastTransport = GetString(reader, "last_transport");
                    strEmail = GetString(reader, "email");
                    strCellPhoneNumber = ContainColumn("cellPhoneNumber") ? GetString(reader, "cellPhoneNumber") : string.Empty;
                    dtActivity = GetUTCDateTime(reader, "device_activity");
                    track = this.GetTrackPoint();
                    dblSpeed = (IsDBNull("calculated_speed") ? track.Velocity.GroundSpeed : GetDouble("calculated_speed"));
                    strDriverID = GetString(reader, "driver_id");
                    iUserTemplateID = GetInteger(reader, "user_template_id");
                    dicMatches = GetMatches(reader);
                    iApplicationID = GetInteger(reader, "original_application_id");
                }

                // merge matches
                Dictionary<string, string> dicRowMatches = GetMatches(reader);
                foreach (KeyValuePair<string, string> kp in dicRowMatches)
                {
                    dicMatches[kp.Key] = kp.Value;
                }

                // The visible flag comes from the template item row, so hidden fields are not
                // collected, and the first value per key is kept.
                if (ContainColumn("custom_field_value_id") && GetInteger("custom_field_value_id") != 0)
                {
                    string strCustomFieldValueKey = GetString(reader, "field_label") + GetInteger(reader, "designer_item_id");
                    string strCustomFieldValue = GetString(reader, "value");
                    bool bVisible = GetBool(reader, "visible");
                    if (!dicCustomFields.ContainsKey(strCustomFieldValueKey) && bVisible)
                    {
                        dicCustomFields.Add(strCustomFieldValueKey, strCustomFieldValue);
                    }
                }

                if (ContainColumn("attribute_id") && GetInteger("attribute_id") != 0)
                {
                    AttributeBase attribute = AttributeReaderDAO.CreateAttributeFromReader(reader);
                    if (attribute != null && !lstAttributes.Contains(attribute)) lstAttributes.Add(attribute);
                }

                // A device is built for every row that has one, but it is added only if no device
                // with the same ID is already in the list.
                if (ContainColumn("device_id") && GetInteger("device_id") != 0) {
                    DeviceBag device = new DeviceBag(GetInteger("device_id"), DateTime.MinValue, GetString("device_name"), false, 0.0,
                                                     GetString("IMEI"), TryGetDeviceMSISDN(), GetString("email"), string.Empty, string.Empty,
                                                     string.Empty, 0, string.Empty, 0, string.Empty, 0, string.Empty, 0, 0, GetInteger("dev_def_id"), 
                                                     0, 0.0, 0.0, DateTime.MinValue, iUserID, string.Empty, string.Empty, string.Empty);

                    if (!lstDevices.Exists(delegate(DeviceBag match) { return match.ID == device.ID; })) lstDevices.Add(device);
                }
            }

            // The last user has no following row to trigger its yield. An iUserID still at 0 means
            // the query returned no rows.
            if (iUserID != 0)
                yield return new GateUserBag(iUserID, strUsername, strName, strSurname, strDescription, strLastTransport,
                    strEmail, dtActivity, track, AdminRight.Member, lstAttributes, strDriverID, iUserTemplateID, dicMatches, lstDevices, strCellPhoneNumber, null, dicCustomFields, dblSpeed, null, iApplicationID);
        }

        /// <summary>
        /// Turns the row's non-empty match_ columns into a dictionary keyed by the column suffix.
        /// For example, match_name holding John Smith gives name mapped to John Smith. A custom
        /// field match is keyed by the row's field_label instead, so callers see which custom field
        /// matched.
        /// </summary>
        private Dictionary<string, string> GetMatches(IDataReader reader)
        {
            Dictionary<string, string> dicMatches = new Dictionary<string, string>();
            string[] arrMatches = new string[] { "username", "name", "email", "phone_number", "description", "driver_id", "device_name", "device_imei", "device_phone_number", "custom_field" };
            foreach (string strMatch in arrMatches)
            {
                string strMatchValue = GetString(reader, "match_"+strMatch);
                if (!string.IsNullOrEmpty(strMatchValue))
                {
                    string strMatchKey = strMatch;
                    if (strMatch == "custom_field")
                        strMatchKey = GetString(reader, "field_label");
                    dicMatches.Add(strMatchKey, strMatchValue);
                }
            }

            return dicMatches;
        }

		/// <summary>
		/// Gives the base class the statement most recently written by a query method.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
	}
}
