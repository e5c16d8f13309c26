/*
 * Reads accumulator types, and the users of a type, from SQL tables. Each method writes its query
 * into m_strSQL and then enumerates Execute(), which gets that text back through GetSqlCommand.
 * Because the methods are iterators, the query is only assigned once enumeration starts, not when
 * the method is called. Every returned row yields a new AccumulatorType loaded by its ID, so each
 * row costs one more load.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorTypeReaderDAOSQL : DAOReaderBase
    {
        /// <summary>
        /// Holds the query set by the last method that started enumerating; GetSqlCommand hands it
        /// to the base class.
        /// </summary>
        private string m_strSQL = string.Empty;
		
       
		/// <summary>
		/// Get all AccumulatorTypes
		/// </summary>
		/// <returns></returns>
		public IEnumerable<AccumulatorType> GetAll()
		{
			m_strSQL = "SELECT * FROM accumulator_type";
			foreach(IDataReader idr  in Execute())
			{
				AccumulatorType type = new AccumulatorType();
				// Only the ID column is read here; LoadByID fills in the rest of the type.
				type.LoadByID(GetInteger(idr,"accumulator_type_id"));
				yield return type;
			}
		}

		/// <summary>
		/// Get AccumulatorTypes for an Application.
		/// </summary>
		/// <param name="iAppID">ApplicationID</param>
		/// <returns></returns>
		public IEnumerable<AccumulatorType> GetByApplication(int iAppID, bool bIncludeApp0)
		{
			// Example: iAppID 5 with bIncludeApp0 true gives "WHERE application_id=5 OR
			// application_id = 0", so types shared under application 0 are included.
			m_strSQL = String.Format("SELECT * FROM accumulator_type WHERE application_id={0}", iAppID);
            if (bIncludeApp0)
            {
                m_strSQL += " OR application_id = 0";
            }

			foreach (IDataReader idr in Execute())
			{
				AccumulatorType type = new AccumulatorType();
				type.LoadByID(GetInteger(idr, "accumulator_type_id"));
				yield return type;
			}
		}

        /// <summary>
        /// Get the accumulator types used by non-deleted accumulators of users in an application
        /// </summary>
        /// <param name="iAppID">ApplicationID</param>
        /// <returns></returns>
        public IEnumerable<AccumulatorType> GetAccumulatorTypesForUsersInApp(int iAppID)
        {
            // Goes from application to groups, groups to member users, and users to their
            // non-deleted accumulators. GROUP BY returns each type once, even when many users hold
            // accumulators of it.
            m_strSQL = "SELECT t.accumulator_type_id "
                        + "FROM user_groups ug "
                        + "JOIN groups g ON g.group_id = ug.group_id "
                        + "JOIN accumulator a ON a.user_id = ug.user_id "
                        + "JOIN accumulator_type t ON t.accumulator_type_id = a.accumulator_type_id "
                        + "WHERE g.application_id = " + iAppID 
                        + " AND a.deleted = 0 GROUP BY t.accumulator_type_id";

            foreach (IDataReader idr in Execute())
            {
                AccumulatorType type = new AccumulatorType();
                type.LoadByID(GetInteger(idr, "accumulator_type_id"));
                yield return type;
            }
        }
 

		/// <summary>
		/// Get AccumulatorTypes by name.
		/// </summary>
		/// <param name="strName">Name of accumulator</param>
		/// <returns></returns>
		public IEnumerable<AccumulatorType> GetByName(string strName)
		{
			// The name is escaped before it is placed inside quotes; an exact match is needed and
			// several types may share a name.
			m_strSQL = string.Format("SELECT * FROM accumulator_type WHERE name='{0}'", EscapeString(strName));
			foreach (IDataReader idr in Execute())
			{
				AccumulatorType type = new AccumulatorType();
				type.LoadByID(GetInteger(idr, "accumulator_type_id"));
				yield return type;
			}
		}

        /// <summary>
        /// Get all users that has the accumulatortype 
        /// </summary>
        /// <param name="iAccumulatorID">ID for the accumulatortype</param>
        /// <returns></returns>
        public IEnumerable<int> GetUserIDsByType(int iAccumulatorID)
        {
            // The parameter is matched against the accumulator type ID. One row comes back per
            // non-deleted accumulator, so a user with two accumulators of the type is yielded
            // twice.
            m_strSQL = "SELECT a.user_id "
                    + "FROM accumulator_type at "
                    + "JOIN accumulator a ON a.accumulator_type_id = at.accumulator_type_id "
                    + "WHERE at.accumulator_type_id = " + iAccumulatorID + " AND a.deleted = 0; ";
            foreach (IDataReader idr in Execute())
            {
                int iUserID = GetInteger(idr, "user_id");
                yield return iUserID;
            }
        }

		/// <summary>
		/// Returns an empty string until one of the query methods has begun enumerating.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
    }
}
