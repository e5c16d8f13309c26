using System;
using System.Data;

using Privitix.DAO;

namespace Privitix.License.DAO
{
    /// <summary>
    /// User counts for the licence check. A user requires a licence when it is active and holds the
    /// _DeviceLogin privilege through a tag of an application other than _Master, as the licensed
    /// users' count of ApplicationReaderDAOSQL.
    /// </summary>
    public abstract class UserSearchDAOSQL : DAOSearch
    {
        private const string LICENSE_USERS_FROM =
            "FROM users u " +
            "JOIN tag_users tu ON tu.user_id = u.user_id " +
            "JOIN tag t ON t.tag_id = tu.tag_id AND t.tag_name <> '_Master' " +
            "JOIN tag_privileges tp ON tp.tag_id = tu.tag_id " +
            "JOIN privilege p ON p.privilege_id = tp.privilege_id AND p.name = '_DeviceLogin' " +
            "JOIN applications a ON a.application_id = t.application_id ";

        protected UserSearchDAOSQL()
            : base()
        {
        }

        /// <summary>
        /// Users requiring a licence in all applications not marked deleted.
        /// </summary>
        public virtual int GetLicenseUsers()
        {
            return m_Count("SELECT COUNT(DISTINCT u.user_id) " + LICENSE_USERS_FROM + "WHERE a.deleted <> 1 AND u.active = 1");
        }

        /// <summary>
        /// Users requiring a licence in one application.
        /// </summary>
        public virtual int GetLicenseUsers(int iApplicationID)
        {
            return m_Count("SELECT COUNT(DISTINCT u.user_id) " + LICENSE_USERS_FROM + "WHERE t.application_id = " + iApplicationID + " AND u.active = 1");
        }

        /// <summary>
        /// Users requiring a licence beyond the iExpressUsers each application gets under an
        /// Express licence, summed over all applications not marked deleted.
        /// </summary>
        public virtual int GetNoneExpressUserCount(int iExpressUsers)
        {
            Fill("SELECT t.application_id, COUNT(DISTINCT u.user_id) AS user_count " + LICENSE_USERS_FROM +
                "WHERE a.deleted <> 1 AND u.active = 1 GROUP BY t.application_id");

            int iCount = 0;
            foreach (DataRow row in QueryTable.Rows)
            {
                iCount += Math.Max(0, GetInteger("user_count", row) - iExpressUsers);
            }
            return iCount;
        }

        /// <summary>
        /// Users requiring a licence in one application beyond the iExpressUsers an Express licence
        /// covers.
        /// </summary>
        public virtual int GetNoneExpressUserCount(int iExpressUsers, int iApplicationID)
        {
            return Math.Max(0, GetLicenseUsers(iApplicationID) - iExpressUsers);
        }

        /// <summary>
        /// Creation time (UTC) of the oldest user; DateTime.MinValue when there are no users.
        /// </summary>
        public virtual DateTime GetFirstUserCreated()
        {
            object oCreated = ExecuteScalar("SELECT MIN(created) FROM users");
            if (oCreated == null || oCreated == DBNull.Value)
            {
                return DateTime.MinValue;
            }
            return DateTime.SpecifyKind(Convert.ToDateTime(oCreated), DateTimeKind.Utc);
        }

        /// <summary>
        /// Users marked active, whether they require a licence or not.
        /// </summary>
        public virtual int GetActiveUsers()
        {
            return m_Count("SELECT COUNT(*) FROM users WHERE active = 1");
        }

        /// <summary>
        /// Users created from dtFromUtc up to, not including, dtToUtc.
        /// </summary>
        public virtual int GetDemoUsers(DateTime dtFromUtc, DateTime dtToUtc)
        {
            return m_Count("SELECT COUNT(*) FROM users WHERE created >= " + BuildDateTimeString(dtFromUtc) +
                " AND created < " + BuildDateTimeString(dtToUtc));
        }

        private int m_Count(string strSQL)
        {
            object oCount = ExecuteScalar(strSQL);
            return (oCount == null || oCount == DBNull.Value) ? 0 : Convert.ToInt32(oCount);
        }
    }
}
