using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelmeRel.Reporting.v3.DAO;
using Privitix.Collections;
using Privitix.Directory;
using Privitix.Nmea.Command;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Holds one static copy of every stored query, shared by all instances and guarded by
    /// m_rwLock. Clear or Remove drops it, and the next GetByScope reloads it from the DAO.
    /// </summary>
    public class CachedQueryReader : QueryReader, Privitix.Nmea.Command.ICache
    {
        static System.Threading.ReaderWriterLock m_rwLock = new System.Threading.ReaderWriterLock();
        private static List<Query> m_lstQueries = null;

		#region QueryReader
		/// <summary>
		/// Scope filter: a null strScope returns every query. With a scope and bScopeOnly false,
		/// the result also includes global queries whose ScopeID is null. With bScopeOnly true,
		/// only that scope's queries match. Scope names are compared case-insensitively.
		/// </summary>
		public override IEnumerable<Query> GetByScope(string strScope, bool bScopeOnly)
        {
            List<Query> lstQueries = null;
            // Copy the list under the read lock so that filtering below never touches the shared
            // list while ClearCache or a reload may replace it.
            using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(m_rwLock, "Report Queries[Read]"))
            {
                if (m_lstQueries != null)
                {
                    lstQueries = new List<Query>(m_lstQueries);
                }
            }

            if (lstQueries == null)
            {
                // The read lock is released before the writer lock is taken, so another thread may
                // load first. The null check below stops a second GetAll.
                using (Privitix.Threading.TimedReaderWriterLock.WriterLock(m_rwLock, "Report Queries[Load]"))
                {
                    if (m_lstQueries == null)
                    {
                        m_lstQueries = new List<Query>(GetAll());
                    }
                    // Callers always get a private copy, never the cached list itself.
                    lstQueries = new List<Query>(m_lstQueries);
                }
            }

            IEnumerable<Query> iColl = lstQueries.FindAll(delegate(Query q)
            {
                if (strScope != null && !bScopeOnly)
                    return (q.ScopeID == null || String.Compare(q.ScopeID, strScope, StringComparison.InvariantCultureIgnoreCase) == 0);
                else if (strScope != null & bScopeOnly)
                  return String.Compare(q.ScopeID, strScope, StringComparison.InvariantCultureIgnoreCase) == 0;
                  else
                    return true;
            });

            return iColl;
        }
		#endregion

		#region ICache Members

		/// <summary>
		/// Drops the whole cache. The next GetByScope on any instance reloads every query.
		/// </summary>
		public static void ClearCache()
		{
			using (Privitix.Threading.TimedReaderWriterLock.WriterLock(m_rwLock, "Report Queries[Clear]"))
			{
				m_lstQueries = null;
			}
		}

		public void Clear()
		{
			ClearCache();
		}

		/// <summary>
		/// The key is ignored: removing any entry empties the whole cache.
		/// </summary>
		public void Remove(string strKey)
        {
            ClearCache();
        }

        #endregion


    }
}

namespace WelmeRel.Reporting.v3
{
    public class QueryReader : Privitix.DAO.BOReaderBase
    {
        #region QueryReader Members

        /// <summary>
        /// Same scope rules as CachedQueryReader.GetByScope: null scope means all, otherwise the
        /// named scope plus null-scope queries unless bScopeOnly.
        /// </summary>
        private List<Query> m_GetInnerQueries(List<Query> all, string strScope, bool bScopeOnly)
        {
            return all.FindAll(delegate(Query q)
            {
                if (strScope != null && !bScopeOnly)
                    return (q.ScopeID == null || String.Compare(q.ScopeID, strScope, StringComparison.InvariantCultureIgnoreCase) == 0);
                else if (strScope != null & bScopeOnly)
                    return String.Compare(q.ScopeID, strScope, StringComparison.InvariantCultureIgnoreCase) == 0;
                else
                    return true;
            });
        }

        public virtual IEnumerable<Query> GetByScope(string strScope, bool bScopeOnly)
        {
            foreach (Query qry in DAO.GetByScope(strScope, bScopeOnly))
            {
                yield return qry;
            }
        }

        public IEnumerable<Query> GetAll()
        {
            return DAO.GetAll();
        }


        /// <summary>
        /// Loads every query and yields only those of type T. Subclasses of T are included.
        /// </summary>
        public IEnumerable<T> GetAll<T>() where T : Query
        {
            foreach(Query q in this.DAO.GetAll())
            {
                if (q is T)
                    yield return (q as T);
            }
        }

        public Query GetQuery(int iQueryID)
        {
            return DAO.GetQuery(iQueryID);
        }

        public Query GetQuery(string strName, string strScopeID)
        {
            return DAO.GetQuery(strName, strScopeID); ;
        }

       

        /// <summary>
        /// Created on first use from the DAO factory and kept for the life of this reader.
        /// </summary>
        protected virtual QueryReaderDAOSQL DAO
        {
            get
            {
                if (this.DaoBaseObject == null)
                {
                    this.DaoBaseObject = ReportingDAOFactory.GetDAOFactory().GetQueryReaderDAO();
                }
                return (QueryReaderDAOSQL)this.DaoBaseObject;
            }
        }
        #endregion
    }
}

namespace WelmeRel.Reporting.v3
{
    public static class QuerySqlParser
    {
        /// <summary>
        /// Parsed sql name strings.
        /// </summary>
        public class SelectList
        {
            public class SelectField
            {
                public string TableAlias { get; set; }
                public string SourceFiledName { get; set; }
                public string FieldAlias { get; set; }
            }
            private List<SelectField> m_fields = new List<SelectField>();
            
            public List<SelectField> Fields
            {
                get
                {
                    return m_fields;
                }
            }
        }
    // store keywords which are substituded later in code
    static readonly string[] SUBST_WORDS = { "FROM", "JOIN" };

      
        
        /// <summary>
        /// Never throws. On any parse failure it returns the fields collected so far, possibly
        /// none. For "SELECT a, t.b AS x FROM t" it gives {t, a, a} and {t, b, x} as (TableAlias,
        /// SourceFiledName, FieldAlias).
        /// </summary>
        public static SelectList ParseSelectList(Query q)
        {
          SelectList result = new SelectList();
          try
          {
            string sq = q.QueryText.GetText(); // query string
            // gets select list in the query
            int Ifirst = sq.IndexOf("SELECT", StringComparison.InvariantCultureIgnoreCase) + "SELECT".Length;
            int Isecond = sq.IndexOf("FROM", StringComparison.InvariantCultureIgnoreCase);
            if (Ifirst != -1 && Isecond != -1 && Ifirst < Isecond)
            {
              string selectList = sq.Substring(Ifirst, Isecond - Ifirst); // list of fields in the query e.g: field1, field2, field3...
              // if query contains '*' character, we need to query schema to obtain all fields from a given query
              if (selectList.Trim() == "*")
              {
                selectList = String.Empty;
                foreach (DbColumn column in q.ExecuteSchema())
                {
                  selectList += column + ",";
                }
                selectList = selectList.TrimEnd(',');
              }
              // parsing of fields e.g: .Table1.field1 AS newField1, (SELECT ...) AS subquery1, field2 AS newName2 ...
              selectList = selectList.Replace("DISTINCT", String.Empty).Replace("distinct", String.Empty);
              // Splits on every comma, including commas inside function calls or subqueries.
              foreach (String fieldNode in selectList.Split(','))
              {
                SelectList.SelectField field = new SelectList.SelectField();
                // The alias separator must have a space on both sides, in any of the four letter
                // cases listed.
                string[] stringPair = fieldNode.Split(new string[] { " AS ", " as ", " As ", " aS " }, StringSplitOptions.RemoveEmptyEntries);
                if (stringPair.Length == 2)
                {
                  String fieldName = stringPair[0];
                  // Only "alias.field" splits into exactly two parts. Any other number of dots is
                  // treated as an unqualified name.
                  String[] sourceName = fieldName.Split('.');
                  if (sourceName.Length == 2) // some tables may have aliases e.g: Table1.field1 
                  {
                    field.TableAlias = sourceName[0].Trim();
                    field.SourceFiledName = sourceName[1].Trim();
                  }
                  else // ...there are queries without aliasing e.g: field1
                  {
                    field.SourceFiledName = fieldName.Trim();
                    // Unqualified fields get the first table after FROM, even when the query joins
                    // several tables.
                    field.TableAlias = findTable(sq);
                  }
                  field.FieldAlias = stringPair[1].Trim();
                }
                else // no alias e.g: field1 or Table1.field2
                {
                  String fieldName = stringPair[0];
                  String[] sourceName = fieldName.Split('.');
                  if (sourceName.Length == 2) // some tables may have aliases e.g: Table1.field1 
                  {
                    field.TableAlias = sourceName[0].Trim();
                    field.SourceFiledName = sourceName[1].Trim();
                    field.FieldAlias = sourceName[1].Trim();
                  }
                  else // ...there are queries without aliasing e.g: field1
                  {
                    field.TableAlias = findTable(sq);
                    field.SourceFiledName = fieldName.Trim();
                    field.FieldAlias = fieldName.Trim();
                  }
                }
                result.Fields.Add(field);
              }
            }
          }
          catch // we want sure not to throw exceptions in that case, because calling function expects at least empty list here
          {
  
          }
          return result;
        }
        /// <summary>
        /// find name of table in a query text
        /// simple solution: get a table name, which is after first found FROM keyword.
        /// </summary>
        /// <param name="query">Query text, where a table name needs to be found</param>
        /// <returns>Found table name, or empty string otherwise</returns>
      private static String findTable(string query)
      {
        int fromKeywordIndex = query.IndexOf("FROM", StringComparison.InvariantCultureIgnoreCase);
        if (fromKeywordIndex > -1)
        {
          // continue to search after FROM keyword
          var afterfromkeywordIndex = fromKeywordIndex + "FROM".Length;
          // all chars from FROM keyword, until end and trim whitespaces
          var result = query.Substring(afterfromkeywordIndex, query.Length - afterfromkeywordIndex).Trim();
          // we need to return first word, without following words, so we need to find index of end of word only.
          var endOfTableNameIndex = result.IndexOf(" ");
          if (endOfTableNameIndex != -1)
          {
            return result.Substring(0, endOfTableNameIndex).Trim();
          }
          else // if there are no more following words, than query ends directly with table name
          {
            return result.Substring(0, result.Length);
          }
        }
        else
          return String.Empty; // there is no table in the query
      }
        /// <summary>
        /// Because we need avoid query duplication form querying schema:
        /// Query is just modified in the cases when: string contains 'WHERE'; 'WHERE' is just one, occurrence in the string
        /// example:
        /// Query text: 'SELECT * FROM table1' will stay unchaged (no 'WHERE' substring)
        /// Query text: 'SELECT * FROM table1 WHERE x IN (SELECT y FROM table2 WHERE z = 1)' will stay unchanged (two occurrences of 'WHERE')
        /// Query text: 'SELECT * FROM table1 WHERE x = y', will be changed to: 'SELECT * FROM table1 WHERE 1=0 AND x = y' 
        /// If there were no guards, we would have been obtained WRONG results: some fields would be missing if we filter by 'x = y'
        /// and some virtual column could appear (which are calculated in sql query)
        /// </summary>
        /// <param name="strRawSQL">Input string</param>
        /// <returns>Modified string or input string (depending whether input string fullfils guards)</returns>
        public static string PatchSchemaClause(string strRawSQL)
        {
            int wIndex = strRawSQL.IndexOf("WHERE");
            int wLastIndex = strRawSQL.LastIndexOf("WHERE");
            if (wIndex >= 0 && wIndex == wLastIndex)
                return strRawSQL.Insert(wIndex + 5, " 1=0 AND ");
            else
                return strRawSQL;
        }


        /// <summary>
        /// Returns every query in Queries whose transitive dependencies include a query with the
        /// same Name as query. Names are compared case-sensitively.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<Query> GetDependentQueries(Query query, IEnumerable<Query> Queries)
        {
            if (Queries == null)
                throw new ArgumentNullException("Queries", "Queries is null.");

            List<Query> arrDepeding = new List<Query>();
            foreach (Query q in Queries)
            {
                Query matching = Privitix.Collections.Enumerable.FindIf<Query>(GetDependencies(q, Queries), delegate(Query _q) { return _q.Name == query.Name; });
                if ( matching != null && !arrDepeding.Contains(matching))
                {
                    arrDepeding.Add(q);
                }
            }
            return arrDepeding.AsReadOnly();   
        }

        /// <summary>
        /// Uses a deep parse without table checks, so even SpeedQuery references are expanded and
        /// their own dependencies are collected. Each query appears once.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<Query> GetDependencies(Query query, IEnumerable<Query> Queries)
        {
            Query[] arrDependencies = new Query[0];
            Parse(query, Queries, ref arrDependencies, false, null, true);
            return new List<Query>(arrDependencies).AsReadOnly();
        }

        /// <summary>
        /// Produces executable SQL. Unknown table names, or a non-system query that references no
        /// stored query, throw NotSupportedException. SpeedQuery references become their table name
        /// instead of a nested query.
        /// </summary>
        public static string Parse(Query query, IEnumerable<Query> Queries, ParameterValues parameters)
        {
            Query[] arrCandidateDependencies = new Query[0];
            return Parse(query, Queries, ref arrCandidateDependencies, true, parameters, false);
        }

        private static string Parse(Query query, IEnumerable<Query> Queries, ref Query[] arrDependencies, bool bCheckIllegalTables, ParameterValues parameters, bool bDeepParse)
        {
            return Parse(query, Queries, ref arrDependencies, bCheckIllegalTables, 0, parameters, bDeepParse);
        }

        private static string Parse(Query query, IEnumerable<Query> Queries, ref Query[] arrDependencies, bool bCheckIllegalTables, int iDepth, ParameterValues parameters, bool bDeepParse)
        {
            // Caps nesting at 100 levels to stop circular references. When checking tables this
            // throws; otherwise the raw text is returned unexpanded.
            if (iDepth > 100)
            {
                if (bCheckIllegalTables)
                    throw new StackOverflowException("Illegal circular dependency detected.");
                return query.QueryText.GetText();
            }
            else
            {
                string strDependentQuery = query.QueryText.GetText();

                // Keys are applied before Wash so the substituted text is also normalised.
                if (query is ProviderQuery && parameters != null)
                {
                    strDependentQuery = ((ProviderQuery)query).ApplyKeys(parameters);
                }

                strDependentQuery = Wash(strDependentQuery);

                // Tag filters are resolved after Wash because the patterns match single spaces
                // only.
                if (!(query is ProviderQuery))
                {
                    strDependentQuery = TryToEvaluateTagUsers(strDependentQuery, parameters);
                }
                
                if (!string.IsNullOrEmpty(strDependentQuery))
                {
                    // Offsets from QueryIterator refer to the text before any replacement.
                    // iReadCount holds the length change so far. Replacing "Q1" (2 chars) with a
                    // 20-char nested query shifts every later range by +18.
                    int iReadCount = 0;
                    foreach (int[] rng in new QueryIterator(strDependentQuery))
                    {
                        string strTable = strDependentQuery.Substring(rng[0] + iReadCount, rng[1]);
                        {
                            Query dependingQuery = Privitix.Collections.Enumerable.FindIf<Query>(Queries, delegate(Query m) { return m.Name == strTable; });

                            // If this is an dependeng Query
                            if (dependingQuery != null)
                            {
                                if ((arrDependencies != null) && (Array.IndexOf(arrDependencies, dependingQuery) == -1))
                                {
                                    Array.Resize(ref arrDependencies, arrDependencies.Length + 1);
                                    arrDependencies[arrDependencies.Length - 1] = dependingQuery;
                                }

                                string strReplaceWith = null;
                                SpeedQuery speedQry = dependingQuery as SpeedQuery;

                                //This could be a single-SpeedQuery assisted query. We will replace the references with normal 
                                //table names.
                                if ( speedQry != null  && !bDeepParse)
                                {
                                    strReplaceWith = speedQry.TableName + " AS " + speedQry.Name;
                                }
                                else
                                {
                                    strReplaceWith = "("
                                        + Parse(dependingQuery, Queries, ref arrDependencies, bCheckIllegalTables, ++iDepth, parameters, bDeepParse)
                                        + ") AS " + dependingQuery.Name + " ";
                                }

                                // Remove then Insert at the same offset swaps exactly the
                                // referenced name.
                                strDependentQuery = strDependentQuery.Remove(rng[0] + iReadCount, rng[1]);
                                strDependentQuery = strDependentQuery.Insert(rng[0] + iReadCount, strReplaceWith);
                                iReadCount += strReplaceWith.Length - strTable.Length;
                            }
                            else // Not a query, must be an pre-defined table then
                            {
                                if (!(query is SystemQuery) && bCheckIllegalTables)
                                    throw new NotSupportedException("Illegal Query. No query named '" + strTable + "' could be found");
                            }
                        }
                    }
                }

                // A non-system query must reference at least one stored query. Plain table access
                // is rejected. arrDependencies accumulates across recursion, so a nested reference
                // also counts.
                if (!(query is SystemQuery) && arrDependencies.Length == 0 && bCheckIllegalTables)
                    throw new NotSupportedException("Illegal Query.");

                return strDependentQuery;
            }
        }

        /// <summary>
        /// Collapses newlines, tabs and runs of spaces to single spaces. QueryIterator splits on
        /// single characters and counts each separator as one char, so its offsets depend on this.
        /// Leading and trailing semicolons are stripped.
        /// </summary>
        private static string Wash(string strSQL)
        {
            while (strSQL.IndexOf(Environment.NewLine) > -1)
                strSQL = strSQL.Replace(Environment.NewLine, " ");

            while (strSQL.IndexOf("\t") > -1)
                strSQL = strSQL.Replace("\t", " ");

            // Each pass halves a run of spaces, so this loops until none remain.
            while (strSQL.IndexOf("  ") > -1)
                strSQL = strSQL.Replace("  ", " ");

            return strSQL.Trim(';');
        }

        /// <summary>
        /// Yields {start, length} for each word that follows FROM or JOIN, keyword matched
        /// case-insensitively. For "SELECT a FROM Q1" it yields {14, 2}.
        /// </summary>
        private class QueryIterator : IEnumerable<int[]>
        {
            string m_strQuery;
            internal QueryIterator(string strQuery)
            {
                m_strQuery = strQuery;
            }

            #region IEnumerable<int[]> Members

            public IEnumerator<int[]> GetEnumerator()
            {
                string[] parts = m_strQuery.Split(' ', '(', ')');

                int iReadCount = 0; //Already parsed characters
                for (int inx = 0; inx < parts.Length; inx++)
                {
                    // After adding a part plus its separator, iReadCount is the start index of the
                    // next part. This holds even for empty parts between adjacent brackets.
                    iReadCount += parts[inx].Length + 1; // count chars

                    for (int jnx = 0; jnx < SUBST_WORDS.Length; jnx++)
                    {
                        // A trailing FROM or JOIN with no following word yields nothing.
                        if (String.Compare(parts[inx], SUBST_WORDS[jnx], StringComparison.InvariantCultureIgnoreCase) == 0 && inx + 1 < parts.Length)
                        {
                            yield return new int[] { iReadCount, parts[inx + 1].Length };
                        }
                    }
                }
            }
            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            #endregion
        }


        /// <summary>
        /// Rewrites " IN (SELECT ... TagUsers.TagID IN [param])" into a literal IN list of user
        /// IDs. Rewriting happens only when param is an array parameter and a session exists. Tags
        /// are filtered by the session's tag-level access, and duplicate users are dropped.
        /// </summary>
        private static string TryToEvaluateTagUsers(string query, ParameterValues parameters)
        {
            if (!string.IsNullOrEmpty(query) && parameters != null) {

	            string[] arrPatterns = new string[] { " IN (SELECT TagUsers.UserID FROM TagUsers WHERE TagUsers.TagID IN [", " IN (SELECT UserID FROM TagUsers WHERE TagUsers.TagID IN [" };
	            int iPos = 0;
	            while (iPos > -1 && iPos < query.Length)
	            {
	                int iPatternMatched;
	                iPos = FirstIndexOfAny(query, iPos, arrPatterns, StringComparison.OrdinalIgnoreCase, out iPatternMatched);
	                if (iPos > -1)
	                {
	                    int iPatternLength = arrPatterns[iPatternMatched].Length;
	                    // Parameter name is the text between the pattern's "[" and the next "])".
	                    int iKeyEndPos = query.IndexOf("])", iPos + iPatternLength, StringComparison.OrdinalIgnoreCase);
	                    if (iKeyEndPos > -1)
	                    {
	                        string strParam = query.Substring(iPos + iPatternLength, iKeyEndPos - iPos - iPatternLength);
	                        if (parameters.ContainsParameter(strParam))
	                        {
	                            WelmeRel.Online.Reporting.ArrayReportParameter array = parameters[strParam] as WelmeRel.Online.Reporting.ArrayReportParameter;
	                            Session s;
	                            if (array != null && Session.TryGetCurrentSession(out s))
	                            {
	                                List<int> lstUserIds = new List<int>();
	                                List<int> lstAuthorizedTagIds = new List<int>(Session.CurrentSession.FilterTagLevelDataAccess<int>(array.ToList<int>(), delegate(int t) { return t; }));
	                                if (lstAuthorizedTagIds.Count > 0)
	                                {
	                                    foreach (WelmeRel.Online.Directory.GateUserBag user in new WelmeRel.Online.Directory.GateUserReader().GetUsersInTags(lstAuthorizedTagIds, 0, -1))
	                                    {
	                                        if (!lstUserIds.Contains(user.Id))
	                                        {
	                                            lstUserIds.Add(user.Id);
	                                        }
	                                    }
	                                }

	                                query = query.Remove(iPos, iPatternLength + strParam.Length + "])".Length);
	                                // An empty user list becomes "(SELECT '')" so the IN clause
	                                // stays valid SQL but matches no real user IDs.
	                                query = query.Insert(iPos, " IN " + (lstUserIds.Count > 0 ? Privitix.DAO.DAOBase.BuildWhereInSQLString<int>(lstUserIds) : "(SELECT '')"));
	                            }
	                        }
	                    }
	                    // Advances past this match whether or not it was rewritten, so unresolved
	                    // patterns are left in place and not matched again.
	                    ++iPos;
	                }
	            }
        	}
            return query;
        }

        /// <summary>
        /// Returns the earliest match of any pattern from startIndex, or -1. On a tie the lower
        /// pattern index wins. patternMatched is -1 when nothing matches.
        /// </summary>
        private static int FirstIndexOfAny(string str, int startIndex, string[] arrPatterns, StringComparison comparsionType, out int patternMatched)
        {
            int iMinInx = -1;
            patternMatched = -1;
            for (int inx = 0; inx < arrPatterns.Length; inx++)
            {
                int iWordMatch = str.IndexOf(arrPatterns[inx], startIndex, comparsionType);

                if (iWordMatch > -1 && (iMinInx == -1 || iWordMatch < iMinInx))
                {
                    patternMatched = inx;
                    iMinInx = iWordMatch;
                }
            }
            return iMinInx;
        }
    }
}

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Thin wrapper that creates its DAO on first use and passes calls through.
    /// </summary>
    public class QueryStateReader
    {
        /// <summary>
        /// The get accessor should never be used by another method than GetDirtyFromCheckpoint,
        /// therefore the get accessor returns ONLY QueryStateReaderDAOSQL.
        /// </summary>
        protected virtual QueryStateReaderDAOSQL StateReaderDAO
        {
            get
            {
                if (m_dao == null)
                {
                    m_dao = new QueryStateReaderDAOSQL();
                }
                return m_dao;
            }
        }


        private QueryStateReaderDAOSQL m_dao = null;


        /// <summary>
        /// Should always be used instead of the DAO accessor StateReaderDAO
        /// </summary>
        /// <param name="iApplicationID">ApplicationID to run on</param>
        /// <param name="dtCheckpoint">Checkpoint</param>
        /// <returns>MAX Checkpoint for any table that has a checkpoint that is greater to sent in checkpoint</returns>
        public DateTime GetDirtyFromCheckpoint(int iApplicationID, DateTime dtCheckpoint, IList<int> lstUserIDs, IList<SpeedQuery> queries)
        {
            return StateReaderDAO.GetDirtyFromCheckpoint(iApplicationID, dtCheckpoint, lstUserIDs, queries);
        }

    }
}
