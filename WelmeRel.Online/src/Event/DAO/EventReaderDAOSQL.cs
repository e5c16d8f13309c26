/*
 * Builds SQL text for reading events, their arguments and argument metadata, then runs it through
 * the base reader class. Each query method stores its SQL in the m_strSQL field, which
 * GetSqlCommand hands to the base class, and then walks the rows from Execute. The field is shared
 * by every method on an instance. Results are produced lazily, so callers should finish
 * enumerating one result before calling another method on the same instance, because the new call
 * replaces the SQL. Event rows are turned into EventBag objects by the two ExecuteEventReader
 * overloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Collections;

namespace WelmeRel.Online.Event.DAO
{
	public class EventReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Holds the SQL for the next Execute call. Each query method overwrites it. In the
		/// iterator methods it is assigned only when enumeration begins.
		/// </summary>
		string m_strSQL;
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		/// <summary>
		/// Finds the nearest event start time before or after the given moment for the given users
		/// and rules. It returns DateTime.MinValue when either list is empty or no event matches.
		/// </summary>
		public DateTime GetNearbyDate(int iApplicationID, DateTime date, int[] users, int[] rules, 
			EventReader.SearchDirection direction)
		{
			if (users == null || users.Length == 0 || rules == null || rules.Length == 0)
				return DateTime.MinValue;

			// The same sign is used twice. The day-level date-info filter allows equality (<= or
			// >=), and the exact timestamp test is strict. For Previous with 10:30 on some day,
			// this gives MAX(min_time_stamp) over events on or before that day that started before
			// 10:30.
			string sign = direction == EventReader.SearchDirection.Previous ? "<" : ">";
			m_strSQL = string.Concat(
				direction == EventReader.SearchDirection.Previous ? "SELECT MAX(e.min_time_stamp) AS date FROM event e " : "SELECT MIN(e.min_time_stamp) AS date FROM event e ",
				"JOIN event_info_map m ON m.event_id = e.event_id AND m.info_kind = 0 ",
				"JOIN event_date_info di ON di.event_date_info_id = m.event_info_id ", 
				"WHERE di.date ", sign, "= ", BuildDateTimeString(date.Date), 
				" AND di.user_id IN ", BuildWhereInSQLString(users), 
				" AND di.expression_evaluator_id IN ", BuildWhereInSQLString(rules),
				" AND e.application_id = ", iApplicationID, " ", "AND e.min_time_stamp ", sign, " ", 
				BuildDateTimeString(date));

			DateTime result = DateTime.MinValue;
			// An aggregate query yields one row, which is NULL when nothing matches. In that case
			// result stays MinValue.
			foreach (IDataReader reader in Execute())
			{
				// only one row of one column
				if (!IsDBNull(reader, "date"))
				{
					result = GetUTCDateTime(reader, "date");
				}
			}
			return result;
		}

		/// <summary>
		/// Lists open events with ids below lIDWatermark, newest id first. Passing the smallest id
		/// from one batch as the next watermark continues downward.
		/// </summary>
		public IEnumerable<EventBag> GetOpenEvents(int iApplicationID, int[] users, long lIDWatermark, 
			int iIndex, int iCount, bool bIncludeHidden)
		{
			// A negative count means no limit. It is turned into int.MaxValue before it is passed
			// to TopLimit.
			if (iCount < 0)
				iCount = int.MaxValue;
			m_strSQL = string.Concat(@"SELECT ",DAOBase.TopLimit(iCount, true),@" e.*, 
						 ee.name AS rule_name, 
						 NULL AS closed_by_user_name, 
						 ee.support_ui
					FROM event e
						 JOIN gate_event_expression_evaluator ee 
						   ON ee.gate_event_expression_evaluator_id = e.expression_evaluator_id
					WHERE e.closed = 0 AND e.application_id = ", iApplicationID, @"
						 AND e.event_id < ", lIDWatermark,
						 users != null && users.Length != 0 ?
                        (" AND e.user_id IN " + BuildWhereInSQLString(users)) : 
						"",
						 bIncludeHidden ?
						" " :
						" AND (ee.support_ui = 1) ",
				@"				
				ORDER BY e.event_id DESC ",DAOBase.TopLimit(iCount,false));
			return ExecuteEventReader(0, -1);
		}

		/// <summary>
		/// Lists open events whose server timestamp is at or after dtSince. Rows are ordered by
		/// start time, then user, then rule. Paging is applied by ExecuteEventReader.
		/// </summary>
		public IEnumerable<EventBag> GetOpenEvents(int iApplicationID, int[] users, DateTime dtSince, int iIndex, int iCount, bool bIncludeHidden)
		{
			m_strSQL = string.Concat(@"SELECT e.*, 
						 ee.name AS rule_name, 
						 NULL AS closed_by_user_name, 
						 ee.support_ui
					FROM event e
						 JOIN gate_event_expression_evaluator ee 
						   ON ee.gate_event_expression_evaluator_id = e.expression_evaluator_id
					WHERE e.closed = 0 AND e.application_id = ", iApplicationID, @"
                         AND e.server_time_stamp >= ", BuildDateTimeString(dtSince),
						 users != null && users.Length != 0 ? 
						(" AND e.user_id IN " + BuildWhereInSQLString(users)) :
						"",
						 bIncludeHidden ?
						" " :
						" AND (ee.support_ui = 1) ",
				@"				
				ORDER BY e.min_time_stamp ASC, 
						 e.user_id ASC, 
						 e.expression_evaluator_id ASC");
			return ExecuteEventReader(iIndex, iCount);
		}


		/// <summary>
		/// Returns events that have date info on the given day for any of the given rules and
		/// users. An empty rules or users array yields an empty sequence without querying.
		/// </summary>
		public IEnumerable<EventBag> GetEvents(int iApplicationID, DateTime date, int[] rules, int[] users, int iIndex, int iCount)
		{
			if (rules == null || rules.Length == 0)
				return Enumerable.Empty<EventBag>();
			if (users == null || users.Length == 0)
				return Enumerable.Empty<EventBag>();

			// Truncates the timestamp to midnight in SQL. MySQL uses DATE(). Otherwise
			// DATEADD/DATEDIFF counts whole days from day zero and adds them back.
			string dateString =
				string.Format(DAOFactory.DatabaseType == "MySQL" ? "DATE({0}) " : "DATEADD(dd, 0, DATEDIFF(dd, 0, {0})) ", BuildDateTimeString(date));
			// The subquery groups by event_id, so an event with several matching date-info rows
			// appears only once.
			m_strSQL = string.Concat(@"SELECT e.*, 
						 ee.name AS rule_name, 
						 u.name AS closed_by_user_name, 
						 ee.support_ui
					FROM event e
						 JOIN (SELECT m.event_id 
								 FROM event_info_map m
									  JOIN event_date_info ei 
										ON ei.event_date_info_id = m.event_info_id 
										   AND m.info_kind = 0
								WHERE ei.date = ", dateString, @"
									  AND ei.expression_evaluator_id IN ", BuildWhereInSQLString(rules), @"
									  AND ei.user_id IN ", BuildWhereInSQLString(users), @"
							 GROUP BY m.event_id) AS info 
						   ON info.event_id = e.event_id
						 JOIN gate_event_expression_evaluator ee 
						   ON e.expression_evaluator_id = ee.gate_event_expression_evaluator_id
						 LEFT JOIN users u 
						   ON u.user_id = e.closed_by_user_id
				   WHERE e.application_id = ", iApplicationID, @"
				ORDER BY e.min_time_stamp ASC, e.user_id ASC, e.expression_evaluator_id ASC ");

			// A count of zero or less returns all rows, and iIndex is ignored.
			if (iCount <= 0)
			{
				return ExecuteEventReader();
			}
			else
			{
				return ExecuteEventReader(iIndex, iCount);
			}
		}

		/// <summary>
		/// Returns every event, open or closed, whose server timestamp is at or after dtSince. The
		/// result has no ordering and no paging.
		/// </summary>
		public IEnumerable<EventBag> GetUpdatedEvents(int iApplicationID, int[] users, DateTime dtSince, bool bIncludeHidden)
		{
			m_strSQL = string.Concat(@"SELECT e.*, 
						 ee.name AS rule_name, 
						 u.name AS closed_by_user_name, 
						 ee.support_ui
					FROM event e
						 JOIN gate_event_expression_evaluator ee 
						   ON ee.gate_event_expression_evaluator_id = e.expression_evaluator_id 
						 LEFT JOIN users u 
						   ON u.user_id = e.closed_by_user_id
				   WHERE e.application_id = ", iApplicationID, @"
						 AND e.server_time_stamp >= ", BuildDateTimeString(dtSince), 
						 users != null && users.Length != 0 ? 
						 " AND e.user_id IN " + BuildWhereInSQLString(users) : 
						 " ",
						 bIncludeHidden ?
						 " " :
						 " AND (ee.support_ui = 1) "
				);

			return ExecuteEventReader();
		}


		/// <summary>
		/// Yields name/value argument pairs for the given event ids.
		/// </summary>
		public IEnumerable<EventArgument> GetArguments(long[] events)
		{
			// For an empty id list, the always-false 1=2 condition keeps the query valid and
			// returns no rows.
			if (events.Length == 0)
				m_strSQL = "SELECT * FROM event_argument_value where 1=2";
			else
				m_strSQL = @"SELECT v.event_id, 
						 n.name,
						 v.value, 
						 v.si_value,
						 v.event_argument_notifier_id
					FROM event_argument_value v
						 INNER JOIN event_argument_notifier n
						   ON n.notifier_id = v.event_argument_notifier_id
				   WHERE v.event_id IN " + BuildWhereInSQLString(events);

			foreach (IDataReader reader in Execute())
			{
				yield return new EventArgument(GetLong(reader, "event_id"), GetString(reader, "name"), GetString(reader, "value"), 
					  GetString(reader, "si_value"), GetInteger(reader, "event_argument_notifier_id"));
			}
		}

		/// <summary>
		/// Reads argument templates for notifiers that are stored with the ArgumentNotifier type
		/// name and linked to the given rules.
		/// </summary>
		public IEnumerable<ArgumentInfo> GetArgumentInfo(int[] rules)
		{
			m_strSQL = 
@"SELECT an.*, 
						 n.gate_event_expression_evaluator_id
					FROM event_argument_notifier an
						 JOIN gate_event_expression_evaluator_notifier n 
						   ON an.notifier_id = n.notifier_id
						 JOIN notifier no 
						   ON an.notifier_id = no.notifier_id
				   WHERE no.bo_type = '" + typeof(Notification.Argument.ArgumentNotifier).FullName + "' \r\n" +
					  "         AND n.gate_event_expression_evaluator_id IN " +
					  (rules != null && rules.Length > 0 ? BuildWhereInSQLString(rules) : "(0)");

			foreach (IDataReader reader in Execute())
			{
				yield return new ArgumentInfo(GetString("name"), GetString("start_template"), GetString("end_template"), 
					GetInteger("gate_event_expression_evaluator_id"));
			}
		}



		public IEnumerable<EventBag> GetEvents(IEnumerable<long> IDs)
		{
			m_strSQL = @"SELECT e.*, 
						 ee.name AS rule_name, 
						 u.name AS closed_by_user_name, 
						 ee.support_ui
					FROM event e
						 JOIN gate_event_expression_evaluator ee 
						   ON e.expression_evaluator_id = ee.gate_event_expression_evaluator_id
						 LEFT JOIN users u 
						   ON u.user_id = e.closed_by_user_id
				   WHERE event_id IN " + BuildWhereInSQLString(IDs);

			return ExecuteEventReader();
		}

		/// <summary>
		/// Yields up to iCount ids of events for a user whose ongoing flag is 0 or 1.
		/// </summary>
		internal IEnumerable<long> GetEventIDByUser(int iUserID, int iCount)
		{
			// The row limit is written as LIMIT for MySQL (compared case-insensitively) and as TOP
			// for other databases.
			if (String.Compare(DAOFactory.DatabaseType, "MySQL", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				m_strSQL = @"SELECT event_id FROM event WHERE user_id = " + iUserID + 
					" AND (ongoing = 0 OR ongoing = 1) LIMIT " + iCount;
			}
			else
			{
				m_strSQL = @"SELECT TOP(" + iCount + ") " + "event_id FROM event WHERE user_id = " + iUserID +
					" AND (ongoing = 0 OR ongoing = 1)";
			}


			foreach (IDataReader reader in Execute())
			{
				yield return GetLong(reader, "event_id");
			}
		}

		/// <summary>
		/// Yields up to iCount event ids for one rule. It uses the same MySQL LIMIT versus TOP
		/// choice as GetEventIDByUser.
		/// </summary>
		internal IEnumerable<long> GetEventIDByRule(int iEventRuleID, int iCount)
		{
			if (String.Compare(DAOFactory.DatabaseType, "MySQL", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				m_strSQL = @"SELECT event_id FROM event WHERE expression_evaluator_id = " + iEventRuleID + " LIMIT " + iCount;
			}
			else
			{
				m_strSQL = @"SELECT TOP(" + iCount + ") " + "event_id FROM event WHERE expression_evaluator_id = " + iEventRuleID;
			}

			foreach (IDataReader reader in Execute())
			{
				yield return GetLong(reader, "event_id");
			}
		}

		/// <summary>
		/// Selects events whose time span overlaps [dtFrom, dtTo]. An event must end at or after
		/// dtFrom and start at or before dtTo. For example, an event from 09:00 to 11:00 matches
		/// the range 10:00 to 12:00.
		/// </summary>
		public IEnumerable<EventBag> GetEvents(int iApplicationID, DateTime dtFrom, DateTime dtTo)
		{
			m_strSQL = string.Concat(@"SELECT e.*, 
						 ee.name AS rule_name, 
						 u.name AS closed_by_user_name, 
						 ee.support_ui
					FROM event e 
						 JOIN gate_event_expression_evaluator ee 
						   ON e.expression_evaluator_id = ee.gate_event_expression_evaluator_id
						 LEFT JOIN users u 
						   ON u.user_id = e.closed_by_user_id
				   WHERE e.application_id = ", iApplicationID, @"
					     AND e.max_time_stamp >= ", BuildDateTimeString(dtFrom), @"
						 AND e.min_time_stamp <= ", BuildDateTimeString(dtTo));

			return ExecuteEventReader();
		}


		//the v3.0 API supports requests either for currently open events, or for events having newer
		//timestamups than some specific timestamp;
		public IEnumerable<EventBag> GetEventsV30Method(int iApplicationID, DateTime dtSince, int[] users, int iState, int iIndex, int iCount)
		{
			if (users == null || users.Length == 0)
				return Enumerable.Empty<EventBag>();

			// Events are filtered by server timestamp and user list and ordered newest server
			// timestamp first.
			m_strSQL = string.Concat(@"SELECT e.*, 
						 ee.name AS rule_name, 
						 u.name AS closed_by_user_name, 
						 ee.support_ui
					FROM event e
						 JOIN gate_event_expression_evaluator ee 
						   ON e.expression_evaluator_id = ee.gate_event_expression_evaluator_id
						 LEFT JOIN users u 
						   ON u.user_id = e.closed_by_user_id
				   WHERE e.application_id = ", iApplicationID, @"
						 AND e.server_time_stamp >= ", BuildDateTimeString(dtSince),
				" AND e.user_id IN ", BuildWhereInSQLString(users),
				 iState > -1 ? " AND e.closed = " + (iState == 0 ? 0 : 1) + " " : "",
				@"
				ORDER BY e.server_time_stamp DESC");

			return ExecuteEventReader(iIndex, iCount);
		}

		/// <summary>
		/// Pages over the query rows in memory, yielding rows from position iIndex up to iIndex +
		/// iCount. All earlier rows are still read from the database.
		/// </summary>
		protected IEnumerable<EventBag> ExecuteEventReader(int iIndex, int iCount)
		{
			int iCurrent = 0;
			foreach (IDataReader reader in Execute())
			{
				// The post-increment tests the row's zero-based position. With iIndex 10 and
				// iCount 5, rows 0 to 9 are skipped and rows 10 to 14 are yielded.
				if (iCurrent++ >= iIndex)
					yield return
						new EventBag(GetLong("event_id"), 
						GetInteger("application_id"), 
						GetInteger("expression_evaluator_id"), 
						GetString("rule_name"), 
						GetInteger("user_id"), 
						new Position(GetDouble("start_longitude"), GetDouble("start_latitude")),
						new Position(GetDouble("end_longitude"), GetDouble("end_latitude")), 
						GetBoundingBox(), 
						GetBool("ongoing"), 
						GetBool("closed"),
						GetString("closed_by_user_name"),
						GetUtcDateTime("closed_time_stamp"), 
						GetBool("support_ui"));

				// The loop stops once iCurrent reaches iIndex + iCount, which is 15 in the example
				// above. A count of zero or less reads to the end.
				if (iCount > 0 && iCurrent >= iIndex + iCount)
					break;
			}
		}

		/// <summary>
		/// Maps every row to an EventBag with the same column mapping as the paged overload, with
		/// no skipping or limit.
		/// </summary>
		protected IEnumerable<EventBag> ExecuteEventReader()
		{
			foreach (IDataReader reader in Execute())
			{
				yield return new EventBag(GetLong("event_id"), 
					GetInteger("application_id"), 
					GetInteger("expression_evaluator_id"), 
					GetString("rule_name"), GetInteger("user_id"),
                    new Position(GetDouble("start_longitude"), GetDouble("start_latitude")),
					new Position(GetDouble("end_longitude"), GetDouble("end_latitude")),
					GetBoundingBox(), 
					GetBool("ongoing"), 
					GetBool("closed"), 
					GetString("closed_by_user_name"), 
					GetUtcDateTime("closed_time_stamp"), 
					GetBool("support_ui"));
			}
		}
	}
}
