/*
 * Reads user action records from the user_action table as UserActionBag objects, plus the list of
 * their categories. Each public method stores its SQL in m_strSqlCommand before enumerating
 * Execute(), and GetSqlCommand returns the text stored last. Because the methods are iterators,
 * neither the assignment nor the database read runs until enumeration starts.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.Terminal;

namespace WelmeRel.Terminal.UserAction.DAO
{
    public class UserActionReaderDAO : DAOReaderBase
    {
        private string m_strSqlCommand;

        public IEnumerable<UserActionBag> GetAll()
        {
            // There is no join here, so UserName and ApplicationName are filled with empty
            // strings.
            m_strSqlCommand = "SELECT ua.* FROM user_action ua ORDER BY ua.user_action_id ASC";

            foreach (IDataReader drUserAction in Execute())
            {
                // The guid column must hold text the Guid constructor accepts; a malformed value
                // makes it throw FormatException during enumeration.
                yield return new UserActionBag
                (
                  GetInteger(drUserAction, "user_action_id"),                  
                  new Guid(GetString(drUserAction, "guid")),
                  GetInteger(drUserAction, "user_id"),
                  string.Empty, // UserName
                  GetInteger(drUserAction, "application_id"),
                  string.Empty, // ApplicationName
                  GetInteger(drUserAction, "object_id"),
                  GetString(drUserAction, "object_type"),
                  GetString(drUserAction, "object_data"),
                  GetString(drUserAction, "category"),                  
                  GetString(drUserAction, "message"),
                  GetUTCDateTime(drUserAction, "time_stamp"), 
                  GetBool(drUserAction, "confirmed")
                );
            }
        }

        public IEnumerable<UserActionBag> GetFiltered(int iUserID, int iApplicationID, 
            string strCategory, string strMessage, 
            DateTime dtStart, DateTime dtEnd)
        {
            // Builds the filter clause piece by piece. Application and user conditions are added
            // only for positive IDs, joined by AND when both are present, and a trailing AND links
            // them to the category prefix match and message substring match, which are always
            // present. For example, application 5 and user 0 give "WHERE ua.application_id = 5 AND
            // ua.category LIKE ..."; with both 0 the clause starts at the category test. Date
            // bounds are added only when not DateTime.MinValue. The row cap is TOP 300 on MSSQL
            // and LIMIT 300 on MySQL, and there is none for other database types.
            m_strSqlCommand = "SELECT " +
              (DAOFactory.DatabaseType.Equals("MSSQL") ? "TOP 300 " : "") +
              "ua.*,u.name user_name,a.name application_name" +
              " FROM user_action ua LEFT JOIN users u ON u.user_id = ua.user_id" +
              " LEFT JOIN applications a ON a.application_id = ua.application_id" +
              " WHERE " + (iApplicationID > 0 ? "ua.application_id = " +
              iApplicationID + " " : "") + 
              (iApplicationID > 0 && iUserID > 0 ? "AND " : "") + 
              (iUserID > 0 ? "ua.user_id = " + iUserID + " " : "") +
              ((iApplicationID > 0 || iUserID > 0) ? "AND " : "") +
              "ua.category LIKE '" + EscapeString(strCategory) + "%'" +
              " AND ua.message LIKE '%" + EscapeString(strMessage) + "%' " +
              (dtStart != DateTime.MinValue ? "AND ua.time_stamp >= " + 
              BuildDateTimeString(dtStart) + " " : "") +
              (dtEnd != DateTime.MinValue ? "AND ua.time_stamp <= " + 
              BuildDateTimeString(dtEnd) + " " : "") +
              (DAOFactory.DatabaseType.Equals("MySQL") ? " LIMIT 300" : "");
            
            foreach (IDataReader drUserAction in Execute())
            {
                // Unlike GetAll, the names come from the joined users and applications tables; the
                // LEFT JOINs keep actions that have no matching user or application row.
                yield return new UserActionBag
                (
                  GetInteger(drUserAction, "user_action_id"),                  
                  new Guid(GetString(drUserAction, "guid")),
                  GetInteger(drUserAction, "user_id"),
                  GetString(drUserAction, "user_name"),
                  GetInteger(drUserAction, "application_id"),
                  GetString(drUserAction, "application_name"),
                  GetInteger(drUserAction, "object_id"),
                  GetString(drUserAction, "object_type"),
                  GetString(drUserAction, "object_data"),
                  GetString(drUserAction, "category"), 
                  GetString(drUserAction, "message"),
                  GetUTCDateTime(drUserAction, "time_stamp"), 
                  GetBool(drUserAction, "confirmed")
                );
            }
        }

        public IEnumerable<string> GetCategories()
        {
            // Each distinct category in the table appears once, in ascending order.
            m_strSqlCommand = "SELECT " +
              "DISTINCT ua.category" +
              " FROM user_action ua" +              
              " ORDER BY ua.category ASC";

            foreach (IDataReader drUserAction in Execute())
            {
                yield return GetString(drUserAction, "category");
            }
        }

        /// <summary>
        /// Returns whatever query text was stored last; all three reader methods on this instance
        /// share the one field.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }
    }
}
