/*
 * Holds the database-neutral gate-user queries and the conversions of their result rows. Each
 * query method builds a SQL string and hands it to Fill. Numbers are inserted directly and text
 * passes through EscapeString or EscapeLikeString. The paged and time-window queries are abstract
 * so each database subclass supplies its own paging syntax, and PublicFieldName lets a subclass
 * rename one column. After a query, ToFRPOS, ToUsernameArray, ToGateUserStructArray and
 * GateUserStructs turn the loaded rows into position records, names or GateUserBag objects. They
 * read columns by name, so the query that was run decides which columns are present.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Data;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Online.Directory.DAO
{
    public abstract class GateUserSearchDAOSQL : DAOSearch
    {
        public GateUserSearchDAOSQL()
            : base("gate_user")
        {

        }

        /// <summary>
        /// Returns members of group iGroupsID whose group right name is in arrGroupRights.
        /// m_BuildRightsSQL writes the parenthesised IN list, and arrGroupRights must hold at least
        /// one entry.
        /// </summary>
        public virtual void LoadGateUsers(int iGroupsID, string[] arrGroupRights)
        {
            string strSQL = "SELECT u.*, gu.* " +
                            "FROM users u " +
                            "JOIN gate_user gu ON gu.user_id = u.user_id " +
                            " JOIN user_groups ug ON u.user_id = ug.user_id " +
                            " JOIN group_rights gr ON ug.group_right_id = gr.group_right_id " +
                            " WHERE ug.group_id = " + iGroupsID + 
                            " AND group_right_name IN " + m_BuildRightsSQL(arrGroupRights);

            Fill(strSQL);
        }

        /// <summary>
        /// LEFT JOIN keeps group members without a gate_user row, with null gu columns. The group
        /// condition is part of the admin_rights join and filters like a WHERE clause because that
        /// join is inner.
        /// </summary>
        public virtual void LoadGateUsersByGroup(int iGroupID)
        {
            string strSql = string.Format("SELECT u.*, gu.*, ar.admin_right_name  FROM users u " +
                                            "LEFT JOIN gate_user gu ON gu.user_id = u.user_id " +
                                            "JOIN user_groups ug ON ug.user_id = u.user_id " +
                                            "JOIN admin_rights ar ON ug.admin_right_id = ar.admin_right_id " +
                                            "AND ug.group_id = {0}", iGroupID);
            Fill(strSql);
        }

        public virtual void LoadGateUserByGroupAndApplication(int iGroupID, int iApplicationID)
        {
            string strSql = string.Format("SELECT u.*, gu.*, ar.admin_right_name FROM users u " +
                                    "JOIN gate_user gu ON gu.user_id = u.user_id " +
                                    "JOIN user_groups ug ON ug.user_id = u.user_id " +
                                    "JOIN groups gr ON gr.group_id = ug.group_id " +
                                    "JOIN admin_rights ar ON ug.admin_right_id = ar.admin_right_id " +
                                    "AND ug.group_id = {0} " +
                                    "AND gr.application_id = {1}", iGroupID, iApplicationID);
            Fill(strSql);
        }

        /// <summary>
        /// Runs the LoadGateUserByGroupAndApplication query with one extra test: the group's public
        /// column must equal 1. The column name comes from PublicFieldName.
        /// </summary>
        public virtual void LoadGateUserByPublicGroupAndApplication(int iGroupID, int iApplicationID)
        {
            string strSql = string.Format("SELECT u.*, gu.*, ar.admin_right_name FROM users u " +
                                    "JOIN gate_user gu ON gu.user_id = u.user_id " +
                                    "JOIN user_groups ug ON ug.user_id = u.user_id " +
                                    "JOIN groups gr ON gr.group_id = ug.group_id " +
                                    "JOIN admin_rights ar ON ug.admin_right_id = ar.admin_right_id " +
                                    "AND ug.group_id = {0} " +
                                    "AND gr.application_id = {1} " +
                                    "AND gr." + PublicFieldName + " = 1" , iGroupID, iApplicationID);
            Fill(strSql);
        }


        /// <summary>
        /// The base name is public; both SQL Server subclasses return public_flag.
        /// </summary>
        protected virtual string PublicFieldName
        {
            get 
            {
                return "public";
            }
        }

        /// <summary>
        /// Unpaged form of the abstract paged overload. LEFT JOIN keeps users without a gate_user
        /// row, and DISTINCT collapses the repeats produced when a user belongs to several groups
        /// of the application.
        /// </summary>
        public virtual void LoadGateUsersByApplication(int iApplicationID)
        {

            string strSQL =
            "SELECT DISTINCT u.*, gu.* " + 
            "FROM users u " + 
            "JOIN user_groups ug ON ug.user_id = u.user_id " + 
            "JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iApplicationID + " " + 
            "LEFT JOIN gate_user gu ON gu.user_id = u.user_id;";

            Fill(strSQL);
        }

        /// <summary>
        /// Paging syntax differs by database, so each subclass implements these. Both shown
        /// subclasses treat iStop as an exclusive end and return at most iStop - iStart rows from
        /// offset iStart.
        /// </summary>
        public abstract void LoadGateUsersByApplication(int iApplicationID, int iStart, int iStop);
        public abstract void LoadGateUsersByRangeAndGroup(int iStart, int iStop, int iGroupID);
        public abstract void LoadGateUserByRangeTimeSpanAndGroup(int iStart, int iStop, int iTimeSpan, int iGroupID);
        public abstract void FetchGateUsersByGroupNameAndApplication(string strGroupName, int iAppID, int iStart, int iStop, DateTime dtSince, bool bFilterNotMember);

        /// <summary>
        /// Substring match: the term is escaped for LIKE and wrapped in %, and {1} appears twice so
        /// the same pattern is tried against username and email. Only active users in a group of
        /// the application are returned, and DISTINCT removes repeats from several memberships.
        /// </summary>
        public virtual void SearchGateUsersByUsernameOrEmailAndApplication(string strSearchStringUsername, int iApplicationID)
        {
            string strSQL = string.Format("select DISTINCT u.* FROM users u " +
                                            "JOIN user_groups ug on ug.user_id = u.user_id " +
                                            "JOIN groups g on ug.group_id = g.group_id AND g.application_id = {0} " +
                                            "WHERE (u.username like '%{1}%' OR u.email like '%{1}%') " +
                                            "AND u.active = 1",
                                            iApplicationID,
                                            EscapeLikeString(strSearchStringUsername));
            Fill(strSQL);
        }

    
        public virtual void SearchGateUsersByUsernameAndApplication(string strSearchStringUsername, int iApplicationID)
        {
            string strSQL = string.Format("SELECT DISTINCT u.* " +
                                            "FROM users u " +
                                            "JOIN user_groups ug ON ug.user_id = u.user_id " +
                                            "JOIN groups g ON ug.group_id = g.group_id AND g.application_id = {0} " +
                                            "WHERE u.username LIKE '%{1}%' " +
                                            "AND u.active = 1", iApplicationID, 
                                                                EscapeLikeString(strSearchStringUsername));

            Fill(strSQL);
        }

        /// <summary>
        /// There is no application filter and no % wrapping, so LIKE matches the escaped term as
        /// given.
        /// </summary>
        public virtual void SearchGateUsersByUsername(string strSearchStringUsername)
        {
            string strSQL =
                "SELECT DISTINCT u.* " + 
                " FROM users u " +
                "WHERE u.username LIKE '" + EscapeLikeString(strSearchStringUsername) + "' AND u.active = 1";

            Fill(strSQL);
        }

        /// <summary>
        /// Uses equality rather than LIKE, so only an exact username or email matches. The active
        /// flag is passed as format argument {2} with value 1.
        /// </summary>
        public virtual void SearchGateUserByUsernameOrEmailAndApplicationExactMatch(string strSearchString, int iApplicationID)
        {
            string strSQL = string.Format("select DISTINCT u.* " +
                                    "FROM users u " +
                                    "JOIN user_groups ug on ug.user_id = u.user_id " +
                                    "JOIN groups g on ug.group_id = g.group_id AND g.application_id = {0} " +
                                    "WHERE (u.username = '{1}' OR u.email = '{1}') " +
                                    "AND u.active = {2}", iApplicationID, EscapeString(strSearchString), 1);

            Fill(strSQL);
        }

        /// <summary>
        /// All four LIKE conditions must hold together. The terms go through EscapeString rather
        /// than EscapeLikeString, and this is the one query filled with BaseTableName named
        /// explicitly.
        /// </summary>
        public virtual void SearchGateUsers(string strSearchUsername, string strSearchEmail, string strSearchName, string strSearchSurname,
            int iAppID)
        {
            string sql = "SELECT DISTINCT u.*, gu.* FROM users u " +
            "JOIN user_groups ug ON ug.user_id = u.user_id " +
            "JOIN groups g ON g.group_id = ug.group_id AND g.application_id = " + iAppID + " " +
            "LEFT JOIN gate_user gu ON gu.user_id = u.user_id " + 
            "WHERE u.username LIKE '" + EscapeString(strSearchUsername) + "' AND u.email LIKE '" + EscapeString(strSearchEmail) + "' " +
            "AND u.name LIKE '" + EscapeString(strSearchName) + "' AND u.surname LIKE '" + EscapeString(strSearchSurname) + "'";

            Fill(sql, BaseTableName);
        }

        
     
        /// <summary>
        /// Format arguments are reversed in the text: {1} is the application and {0} the user. The
        /// result is true when Fill loads at least one row, meaning the user is in some group of
        /// the application.
        /// </summary>
        public virtual bool IsInApplication(int iUserID, int iApplicationID)
        {
            bool bRes = false;

            string strSql = string.Format("SELECT DISTINCT ug.user_id " + 
            " FROM user_groups ug JOIN groups g ON ug.group_id = g.group_id " +
                " AND g.application_id = {1} " +
                 " WHERE user_id = {0}", iUserID, iApplicationID);

            Fill(strSql);

            bRes = Count > 0;

            return bRes;
        }
        
        /// <summary>
        /// Makes two passes over BaseTable. The first counts rows with a non-null time_stamp so the
        /// array has exactly that length; the second builds an FRPOS for each such row, in row
        /// order. Example: five rows where two users have no gate_user data, giving a null
        /// time_stamp from a LEFT JOIN, produce an array of three.
        /// </summary>
        public virtual FRPOS[] ToFRPOS()
        {
            int iRows = BaseTable.Rows.Count;
            int iCount = 0;

            for (int i = 0; i < iRows; ++i)
            {
                DataRow row = BaseTable.Rows[i];
                if (!IsFieldNull(row, "time_stamp"))
                    iCount += 1;
            }

            FRPOS[] stuPositions = new FRPOS[iCount];
            int iIndex = 0;

            for (int i = 0; i < iRows; ++i)
            {
                DataRow row = BaseTable.Rows[i];
                if (!IsFieldNull(row, "time_stamp"))
                {
                    DateTime posDate = GetUtcDateTime("time_stamp", row);

                    // Position takes longitude before latitude, then altitude; Velocity takes
                    // ground speed, then heading.
                    Position pos = new Position(GetDouble("longitude", row),
                        GetDouble("latitude", row), GetDouble("altitude", row));
                    Velocity v = new Velocity(GetDouble("ground_speed", row), GetDouble("heading", row));

                    string strName = GetString("username", row);

                    FRPOS stuPos = new FRPOS(pos, v, posDate, strName);
                    stuPositions[iIndex++] = stuPos;
                }
            }

            return stuPositions;
        }

        public virtual string[] ToUsernameArray()
        {
            // The array is sized by Count but filled from BaseTable.Rows, so both must give the
            // same number of rows.
            string[] arrnames = new string[Count];
            int iIndex = 0;

            foreach (DataRow row in BaseTable.Rows)
                arrnames[iIndex++] = GetString("username", row);

            return arrnames;
        }

        public virtual GateUserBag[] ToGateUserStructArray()
        {
            // Builds every GateUserBag at once by enumerating this object. GateUserStructs below
            // does the same lazily and creates new bags on each enumeration.
            GateUserBag[] arrGateUsers = new GateUserBag[Count];
            int iIndex = 0;
            foreach (DataRow row in this)
                arrGateUsers[iIndex++] = m_createGUStruct(row);

            return arrGateUsers;
        }

        public IEnumerable<GateUserBag> GateUserStructs 
        {
            get 
            {
                foreach (DataRow row in this)
                    yield return m_createGUStruct(row);
            }
        }

        private GateUserBag m_createGUStruct(DataRow row)
        {
            // Reads the columns that the u.*, gu.* queries return. Only some queries select
            // admin_right_name, so the column is checked first and GetAdminRight receives null
            // when it is absent.
            GateUserBag guBag = new GateUserBag(
                GetInteger("user_id", row),
                GetString("username", row),
                GetString("name", row),
                GetString("surname", row),
                GetString("description", row),
                GetString("last_transport", row),
                GetString("email", row),
                GetUtcDateTime("device_activity", row), GetTrackPoint(row),
                Privitix.Directory.DAO.AdminRightsDAOSQL.GetAdminRight(row.Table.Columns.Contains("admin_right_name") ? GetString("admin_right_name",row) : null), null);

            return guBag;
        }

        private string m_BuildRightsSQL(string[] arrRights)
        {
            // Writes a quoted, escaped list such as " ('a', 'b') " for {"a", "b"}. The opening
            // parenthesis is written only with the first element, so the array must not be empty.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arrRights.Length; ++i)
            {
                if (i == 0)
                    sb.Append(" (");
                else
                    sb.Append(", ");
                sb.Append("'");
                sb.Append(EscapeString(arrRights[i]));
                sb.Append("'");
            }
            sb.Append(") ");

            return sb.ToString();
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
