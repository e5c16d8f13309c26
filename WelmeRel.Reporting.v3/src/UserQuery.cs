using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;


namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// This is to be able to distinguish 
    /// between system queries and user queries at install time.
    /// </summary>
    [Loadable(Installable = true)]
   
    public class UserQuery : Query
    {
        /// <summary>
        /// Creates an instance of <see cref="UserQuery"/>.
        /// </summary>
        public UserQuery()
        {
        }

        /// <summary>
        /// A user query is never internal; this constructor passes false for that.
        /// </summary>
        public UserQuery(String strScope, String strName, QueryTexts queryText)
             : base(strScope, strName, queryText, false)
        {

        }

        /// <summary>
        /// Creates an instance of <see cref="UserQuery"/>.
        /// </summary>
        /// <param name="iID">A number that is unique</param>
        /// <param name="strScope">The query Scope</param>
        /// <param name="strName">The name of the query</param>
        /// <param name="queryText">The query SQL-Statements</param>
        /// <param name="parameters">The parameters used to make the query</param>
        public UserQuery(int iID, String strScope, String strName, QueryTexts queryText, IEnumerable<ReportSqlParameter> parameters)
            : base(iID, strScope, strName, queryText, parameters, false)
        {            
        }
    }
}
