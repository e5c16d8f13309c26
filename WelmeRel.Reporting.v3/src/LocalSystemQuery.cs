/*
 * A SystemQuery that also carries a scope: the full constructor hands ID, name, text, parameters
 * and the internal flag to the base and stores the scope in ScopeID, while the short one uses ID
 * 0, no parameters and not internal.
 */
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
    [Loadable(Installable = true)]
    public class LocalSystemQuery : SystemQuery
    {
        public LocalSystemQuery()
        {
            
        }

        public LocalSystemQuery(string strScope, string strName, Query.QueryTexts queryText) 
            : this(0, strScope, strName, queryText, null, false)
        {
        }

        public LocalSystemQuery(int iID, string strScope, string strName, Query.QueryTexts queryText, System.Collections.Generic.IEnumerable<ReportSqlParameter> parameters, bool bIsInternal)
            : base(iID, strName, queryText, parameters, bIsInternal)
        {
            ScopeID = strScope;
        }
    }
}
