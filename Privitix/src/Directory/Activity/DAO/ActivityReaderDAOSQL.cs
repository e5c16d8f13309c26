/*
 * Builds activity listing queries as SQL text. The query joins sessions, users and applications.
 * The text is stored in m_strSql, and GetSqlCommand hands it to the base class when Execute or
 * GetSingleDate runs. GetByParams yields one ActivityBag per returned row. GetInitialDate returns
 * the earliest start for one application.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using NLog;

namespace Privitix.Directory.Activity.DAO
{
	public abstract class ActivityReaderDAOSQL : DAOReaderBase
	{
		#region IDAOReader Members
		/// <summary>
		/// Shared by both queries, so each method must assign it before the base class reads it
		/// through GetSqlCommand.
		/// </summary>
		private string m_strSql;

		public ActivityReaderDAOSQL()
		{
		}

		protected override string GetSqlCommand()
		{
			return m_strSql;
		}

		/// <summary>
		/// This is an iterator, so no SQL is built and no ArgumentException is thrown until the
		/// first element is requested.
		/// </summary>
		public IEnumerable<ActivityBag> GetByParams(DateTime dtFrom, DateTime dtTo, IEnumerable<Int32> arrUserIDs, IEnumerable<Int32> arrApplicationIDs, IEnumerable<InterfaceType> arrInterfaces)
		{
			m_strSql = "SELECT a.activity_id, a.session_id, a.application_id, "
					 + "a.IP, a.interface, a.start, a.timestamp, a.start_is_login, a.logged_out, u.username, "
					 + "ap.name as application_name "
					 + "FROM activity a JOIN sessions s ON s.session_id=a.session_id LEFT JOIN users u ON u.user_id = s.user_id LEFT JOIN applications ap ON ap.application_id = a.application_id ";


			// bHasValue becomes true only inside the conversion delegate, so it stays false when
			// arrApplicationIDs is empty. In that case the text reads "in () " and the method
			// throws before any query runs.
			bool bHasValue = false;
			m_strSql += "WHERE a.application_id in ("
						+ String.Join(",", new List<int>(arrApplicationIDs).ConvertAll<string>(delegate(int x) { bHasValue = true; return x.ToString(); }).ToArray())
				 + ") ";

			if (!bHasValue)
			{
				throw new ArgumentException("Must specify at least one application id.");
			}

			// A null or empty interface list adds no filter. ToString("d") writes each enum as its
			// numeric value.
			if (arrInterfaces != null)
			{
				bHasValue = false;
				String str = "AND a.interface in ("
						+ String.Join(",", new List<InterfaceType>(arrInterfaces).ConvertAll<string>(delegate(InterfaceType x) { bHasValue = true; return x.ToString("d"); }).ToArray())
				 + ") ";

				if (bHasValue)
				{
					m_strSql += str;
				}
				str = null;
			}

			// A null or empty user list adds no user filter, so activity for all users is
			// returned.
			if (arrUserIDs != null)
			{
				List<Int32> usersList = arrUserIDs as List<Int32>;
				if (usersList == null) usersList = new List<Int32>(arrUserIDs);

				if (usersList.Count > 0)
				{
					m_strSql += "AND s.user_id in ("
							+ String.Join(",", new List<int>(arrUserIDs).ConvertAll<string>(delegate(int x) { return x.ToString(); }).ToArray())
							+ ") ";
				}
				usersList = null;
			}

			// MaxValue and MinValue mean no bound. Rows match when start < dtTo and timestamp >
			// dtFrom, which keeps any activity overlapping the window. For example, an activity
			// spanning 09:00–11:00 matches a 10:00–12:00 filter.
			if(dtTo != DateTime.MaxValue)
			{
				m_strSql += String.Format("AND a.start < {0} ", DAOBase.BuildDateTimeString(dtTo));
			}

			if (dtFrom != DateTime.MinValue)
			{
				m_strSql += String.Format("AND a.timestamp > {0} ", DAOBase.BuildDateTimeString(dtFrom));
			}


			foreach (var item in Execute())
			{
				yield return new ActivityBag(
					GetInteger("activity_id"),
					GetInteger("session_id"),
					GetInteger("application_id"),
					GetString("IP"),
					(InterfaceType)GetInteger("interface"),
					GetUtcDateTime("start"),
					GetUtcDateTime("timestamp"),
					GetBool("start_is_login"),
					GetBool("logged_out"),
					GetString("username"),
					GetString("application_name")
					);
			}
		}


		internal DateTime GetInitialDate(int iApplicationId)
		{
			string sColumnName = "timestamp";

			// The result is aliased to the name that GetSingleDate then reads.
			m_strSql = String.Format(@"
				SELECT MIN(start) as {0}
				FROM activity
				WHERE application_id = {1}
				", sColumnName, iApplicationId);

			return GetSingleDate(sColumnName);
		}
		#endregion
	}

}
