using System.Data;

using NLog;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
	/// <summary>
	/// Statistics object for the Panbox system. It's used to
	/// gather and save metrics, that can be used for reporting
	/// and analysis of the system.
	/// </summary>
    public abstract class StatDAOSQL : DAOSearch
    {
		/// <summary>
		/// Abstract constructor. Abstract becasue the Stat object is DB specific.
		/// </summary>
		protected StatDAOSQL() : base("stats") {
		}

		/// <summary>
		/// Query that returns all first logins counted per week. Columns are named
		/// 'First time logins' for the count and 'week' for which week.
		/// </summary>
		/// <returns>DataSet</returns>
        public virtual DataSet GetFirstTimeLoginWeek()
        {
            // The %v format gives only the week number with no year, so logins from the same week
            // in different years are counted together.
            Fill("select count(*) as 'First time logins', date_format(registered, '%v') as week " +
                 "from " +
                 "( select min(sessions.created) as registered, u.username from sessions join users u on u.user_id = sessions.user_id group by u.username ) as week " +
                 "group by date_format(registered, '%v')");
            return DataSet;
        }

		/// <summary>
		/// Query that returns all users that have logged in per week. Columns are named
		/// 'Users' for the count and 'Week' for which week.
		/// </summary>
		/// <returns>DataSet</returns>
		public virtual DataSet GetUniqueUsersThatHaveLogedinPerWeek()
        {
            // Users are counted once per week. The same user in two different weeks is counted
            // twice.
            Fill("select count(DISTINCT user_id) as 'Users', date_format(sessions.created, '%v') as 'Week' from sessions GROUP BY date_format(sessions.created, '%v') order by week");
            return DataSet;
            
        }

        public virtual int GetInactiveUserCount()
        {
            Fill("select * from users where active = 0");
            // This counts rows in the first table of the DataSet, so it relies on Fill leaving
            // only this result in Tables[0].
            return DataSet.Tables[0].Rows.Count;
        }

        public virtual int GetUsersThatHaveAValidPositionCount()
        {
            Fill("select * from gate_user where longitude != 0");
            return DataSet.Tables[0].Rows.Count;
        }

        public virtual int GetRegisteredUsersCount()
        {
            Fill("SELECT * FROM USERS");
            return DataSet.Tables[0].Rows.Count;
        }

        public virtual int GetSentUsersLast24HoursCount()
        {
            Fill("select * from gate_user where time_stamp > now() - interval 24 hour;");
            return DataSet.Tables[0].Rows.Count;
        }

		/// <summary>
		/// Query that returns the number of sessions per week. Columns are named
		/// 'Sessions' for the count and 'Week' for which week.
		/// </summary>
		/// <returns>DataSet</returns>
        public virtual DataSet GetSessionCount()
        {
            Fill("select count(s.session_id) as 'Sessions', date_format(s.created, '%v') as 'Week' from sessions s GROUP BY date_format(s.created, '%v') order by Week");
            return DataSet;
        }

        public virtual DataSet GetUserWithMaxLogins()
        {
            // This returns at most the 10 users with the most sessions.
            Fill("select count(s.session_id) as logins, u.username from sessions s join users u on u.user_id = s.user_id group by s.user_id order by logins desc LIMIT 10");
            return DataSet;
        }

        public virtual DataSet GetLastLoginUser()
        {
            Fill("select max(s.timestamp) as Timestamp, u.username from sessions s join users u on u.user_id = s.user_id group by s.user_id order by timestamp desc LIMIT 10");
            return DataSet;
        }

        public virtual DataSet GetLastRegUsers(int usersFromBottom)
        {
            // usersFromBottom is not used. The query always returns the 10 users with the highest
            // user_id.
            Fill("select username, name, surname from users order by user_id desc LIMIT 10;");
            return DataSet;
        }

        public virtual DataSet GetApplications()
        {
            // Only applications that have at least one group with a member appear in the result.
            string sql = "SELECT a.application_id, a.name, COUNT(DISTINCT ug.user_id) AS 'App Members', a.created, a.activated "
            + "FROM user_groups ug JOIN groups g ON g.group_id = ug.group_id JOIN applications a ON a.application_id = g.application_id GROUP BY g.application_id";
            Fill(sql);
            return DataSet;
        }

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    }
}
