using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Privitix.Collections;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Text;
using WelmeRel.Online.Event;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.DAO;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Definition of a query.
	/// </summary>
	[BaseType]
	public abstract class Query : ILoadable
	{
		/// <summary>
		/// Struct holding textual representation of the actual queries for every database type.
		/// </summary>
		public struct QueryTexts
		{
			#region Fields

			string m_strMySQL;
			string m_strTSQL;

			#endregion

			#region Methods

			/// <summary>
			/// Constructor, sets query text
			/// </summary>
			/// <param name="strGeneric">Query text that can be used on all platforms.</param>
			public QueryTexts(string strGeneric)
				: this(strGeneric, null) { }
			/// <summary>
			/// Constructor, sets query text
			/// </summary>
			/// <param name="strMySQL">Query text to be used with MySQL.</param>
			/// <param name="strTSQL">Query text to be used with TSQL like database systems (SQL Server, NQL Anywhere v12+).</param>
			public QueryTexts(string strMySQL, string strTSQL)
			{
				m_strMySQL = strMySQL;
				// When both texts are the same, ignoring case, only the MySQL text is kept and the
				// query counts as generic.
				if (string.Compare(strMySQL, strTSQL, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					// no need to maintain two version
					strTSQL = null;
				}
				// An empty TSQL text is stored as null so that GetText falls back to the MySQL
				// text.
				m_strTSQL = strTSQL == string.Empty ? null : strTSQL;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Query text to be used with MySQL.
			/// </summary>
			public string MySQL
			{
				get { return m_strMySQL; }
			}

			/// <summary>
			/// Query text to be used with TSQL like database systems (SQL Server, NQL Anywhere v12+).
			/// </summary>
			public string TSQL
			{
				get { return m_strTSQL; }
			}

			/// <summary>
			/// Method to determine whether text for given database is defined or not
			/// </summary>
			/// <returns>Text according connection type</returns>
			public string GetText()
			{
				// Every database type other than "MySQL" uses the TSQL text when one is defined,
				// otherwise the MySQL text.
				return (DAOFactory.DatabaseType != "MySQL" && m_strTSQL != null) ? m_strTSQL : m_strMySQL;
			}
			#endregion

			/// <summary>
			/// Test whether QueryTexts structure is valid.
			/// </summary>
			public bool IsEmpty
			{
				get { return string.IsNullOrEmpty(m_strMySQL) && string.IsNullOrEmpty(m_strTSQL); }
			}

			/// <summary>
			/// Test whether QueryTexts structure defines only generic query and has no database specific overrides.
			/// </summary>
			/// <returns></returns>
			public bool IsGeneric()
			{
				return m_strTSQL == null;
			}
		}

		#region Fields

		int m_iID;
		string m_strScope;
		string m_strName;
		bool m_bInternal;
		int m_iVersion; // the good old integer transaction version stamp
		bool m_bReadonly;

		List<Query> m_Queries;

		QueryTexts m_QueryText = new QueryTexts();

		List<ReportSqlParameter> m_lstParams = new List<ReportSqlParameter>();

		BOItemIDField _boItemRef = null; 
		#endregion

		#region Methode

		public Query()
		{
			
		}

		/// <summary>
		/// Constructor, creates a new unsaved required query.
		/// </summary>
		/// <param name="strScope">The Scope the query belongs to like "UserQueries" or "DriverReport", IDs and full names are accepted.</param>
		/// <param name="strName">The name of the query</param>
		/// <param name="query">Text version of the query</param>
		/// <param name="bInternal">Whether it is internal or not</param>
		public Query(string strScope, string strName, QueryTexts query, bool bInternal)
			: this(-1, strScope, strName, query, null, bInternal) { }

		/// <summary>
		/// Constructor, creates a new unsaved required query.
		/// </summary>
		/// <param name="strScope">The Scope the query belongs to like "UserQueries" or "DriverReport", IDs and full names are accepted.</param>
		/// <param name="strName">The name of the query</param>
		/// <param name="query">Text version of the query</param>
		/// <param name="bInternal">Whether it is internal or not</param>
		public Query(string strScope, string strName, QueryTexts query, bool bInternal, BOItemIDField boItemRef)
			:this(-1, strScope, strName, query, null, bInternal, boItemRef)
		{
		
		}

		/// <summary>
		/// Constructor, creates a query.
		/// </summary>
		/// <param name="iID">ID of the querie</param>
		/// <param name="strScope">The Scope the query belongs to like "UserQueries" or "DriverReport", IDs and full names are accepted.</param>
		/// <param name="strName">The name of the query</param>
		/// <param name="query">Text version of the query</param>
		/// <param name="parameters">The parameters to be bound to this query</param>
		/// <param name="bInternal">Whether it is internal or not</param>
		public Query(int iID, string strScope, string strName, QueryTexts query, IEnumerable<ReportSqlParameter> parameters, bool bInternal)
			: this(iID, strScope, strName, query, parameters, bInternal, 0, null) { }

		/// <summary>
		/// Constructor, creates a query.
		/// </summary>
		/// <param name="iID">ID of the querie</param>
		/// <param name="strScope">The Scope the query belongs to like "UserQueries" or "DriverReport", IDs and full names are accepted.</param>
		/// <param name="strName">The name of the query</param>
		/// <param name="query">Text version of the query</param>
		/// <param name="parameters">The parameters to be bound to this query</param>
		/// <param name="bInternal">Whether it is internal or not</param>
		public Query(int iID, string strScope, string strName, QueryTexts query, IEnumerable<ReportSqlParameter> parameters, bool bInternal, BOItemIDField boItemRef)
			: this(iID, strScope, strName, query, parameters, bInternal, 0, boItemRef) { }

		/// <summary>
		/// Constructor, creates a query.
		/// </summary>
		/// <param name="iID">ID of the querie</param>
		/// <param name="iVersion">Version of the querie. This version is used to detect records modified after querie has been read.</param>
		/// <param name="strScope">The Scope the query belongs to like "UserQueries" or "DriverReport", IDs and full names are accepted.</param>
		/// <param name="strName">The name of the query</param>
		/// <param name="query">Text version of the query</param>
		/// <param name="parameters">The parameters to be bound to this query</param>
		/// <param name="bInternal">Whether it is internal or not</param>
		public Query(int iID, string strScope, string strName, QueryTexts query, IEnumerable<ReportSqlParameter> parameters, bool bInternal, int iVersion, BOItemIDField boItemRef)
		{
			if (string.IsNullOrEmpty(strName))
				throw new ArgumentException("Name cannot be empty");
			if (query.IsEmpty)
				throw new ArgumentException("Query text cannot be empty");
			// Names are matched as identifiers in the SQL and in QueryReportSqlParameter.Query, so
			// spaces are rejected.
			if (strName.Contains(" "))
				throw new ArgumentException("whitespaces in strName are not allowed");

			m_iID = iID;
			m_QueryText = query;
			m_strName = strName;
			m_strScope = strScope;
			m_bInternal = bInternal;
			// The parameters are copied, so later changes to the caller's collection do not affect
			// this query.
			m_lstParams = parameters == null ? new List<ReportSqlParameter>() : new List<ReportSqlParameter>(parameters);
			m_iVersion = iVersion;
			this._boItemRef = boItemRef;
		}

		/// <summary>
		/// Add a new parameter to this query.
		/// </summary>
		/// <param name="param">The parameter to be added</param>
		public void AddParameter(ReportSqlParameter param)
		{
			m_lstParams.Add(param);
		}

		/// <summary>
		/// Removed a parameter from this query.
		/// </summary>
		/// <param name="param">The parameter to be removed</param>
		public void RemoveParameter(ReportSqlParameter param)
		{
			m_lstParams.Remove(param);
		}

		/// <summary>
		/// Gets the paramter with the given name.
		/// </summary>
		/// <param name="strName">The name of the parameter</param>
		/// <returns>The queried parameter</returns>
		public ReportSqlParameter GetParameter(string strName)
		{
			return m_lstParams.FindIf(p => p.Name == strName);
		}

		/// <summary>
		/// Gets all the parameters that this query requires, including parameters from dependent queries.
		/// </summary>
		/// <returns>Parameters required by this query and its dependencies</returns>
		public IEnumerable<ReportSqlParameter> GetAllParametersIncludingDependent()
		{
			List<ReportSqlParameter> lstAll = new List<ReportSqlParameter>();

			foreach (Query query in QuerySqlParser.GetDependencies(this, Queries))
			{
				foreach (ReportSqlParameter param in query.Parameters)
				{
					if (!lstAll.Contains(param))
						lstAll.Add(param);
				}
			}

			foreach (ReportSqlParameter param in Parameters)
			{
				if (!lstAll.Contains(param))
					lstAll.Add(param);
			}

			return lstAll;
		}

		/// <summary>
		/// Gets all the parameters required by this query.
		/// </summary>
		public IEnumerable<ReportSqlParameter> Parameters
		{
			get { return m_lstParams.AsReadOnly(); }
		}

		/// <summary>
		/// Walks down through subqueries by source field and table alias until a non-UserQuery
		/// whose name matches the alias declares the field; returns null and a null selectField if
		/// none does.
		/// </summary>
		private static Query findFieldSource(Query query, string field, string tbl, out QuerySqlParser.SelectList.SelectField selectField)
		{
			QuerySqlParser.SelectList selectList = QuerySqlParser.ParseSelectList(query);
			QuerySqlParser.SelectList.SelectField sf = selectList.Fields.Find(f => f.FieldAlias == field);
			// A UserQuery is never reported as the source; the search keeps going into its
			// dependencies.
			if (sf != null && !(query is UserQuery) && (query.Name == tbl || tbl == null))
			{
				selectField = sf;
				return query;
			}
			else if (sf != null)
			{
				foreach (Query dependency in query.GetSubQueries())
				{
					QuerySqlParser.SelectList.SelectField selectField2;
					Query sourceQuery = findFieldSource(dependency, sf.SourceFiledName, sf.TableAlias, out selectField2);
					if (sourceQuery != null)
					{
						selectField = selectField2;
						return sourceQuery;
					}
				}
			}
			selectField = null;
			return null;
		}

		public Query FindFieldSource(string field)
		{
			QuerySqlParser.SelectList.SelectField sf;
			return FindFieldSource(field, out sf);
		}

		public Query FindFieldSource(string field, out QuerySqlParser.SelectList.SelectField selectField)
		{
			return findFieldSource(this, field, null, out selectField);
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<Query> GetSubQueries()
		{
			return new List<Query>(QuerySqlParser.GetDependencies(this, Queries)).AsReadOnly();
		}

		/// <summary>
		/// Combines the SQL-level subqueries with queries named by QueryReportSqlParameter, on this
		/// query and on each direct subquery, without duplicates.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<Query> GetDependencies()
		{
			List<Query> ls = new List<Query>(QuerySqlParser.GetDependencies(this, Queries));
			List<Query> dep = new List<Query>(ls);
			foreach (ReportSqlParameter param in GetAllParametersIncludingDependent())
			{
				if (param is QueryReportSqlParameter)
				{
					Query qr = Queries.FindIf(q1 => q1.Name == ((QueryReportSqlParameter)param).Query);
					if (qr != null && !dep.Contains(qr))
						dep.Add(qr);
				}
			}
			foreach (Query q in ls)
			{
				foreach (ReportSqlParameter param in q.GetAllParametersIncludingDependent())
				{
					if (param is QueryReportSqlParameter)
					{
						Query qr = Queries.FindIf(q1 => q1.Name == ((QueryReportSqlParameter)param).Query);
						if (qr != null && !dep.Contains(qr))
							dep.Add(qr);
					}
				}
			}
			return dep.AsReadOnly();
		}

		/// <summary>
		/// Collects queries that refer to this one, either through a QueryReportSqlParameter naming
		/// it or through their SQL.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<Query> GetDependentQueries()
		{
			List<Query> dependentQueries = new List<Query>();
			foreach (Query query in Queries)
			{
				foreach (ReportSqlParameter param in query.Parameters)
				{
					QueryReportSqlParameter queryParameter = param as QueryReportSqlParameter;
					if (queryParameter != null)
					{
						if (Name == queryParameter.Query)
						{
							if (!dependentQueries.Contains(query))
								dependentQueries.Add(query);
						}
					}
				}
			}
			foreach (Query query in QuerySqlParser.GetDependentQueries(this, Queries))
			{
				if (!dependentQueries.Contains(query))
					dependentQueries.Add(query);
			}
			return dependentQueries.AsReadOnly();
		}

		/// <summary>
		/// Checks the validity of the given parameters for this query.
		/// </summary>
		/// <param name="parameterValues">Parameters to be check</param>
		/// <param name="unused">Returns a list of parameter values that are not used</param>
		/// <param name="missing">Returns a list of required parameter values that are missing</param>
		public void ValidateParameters(ParameterValues parameterValues, out List<string> unused, out List<string> missing)
		{
			List<string> lstMissing = new List<string>();
			List<string> lstUnused = new List<string>();

			string strParsedSql = QuerySqlParser.Parse(this, Queries, null);
			//some queries are optional and may contain parameters which are missing in parameterValues collection (ex. for Accounting queries)

			TemplateParser parser = new TemplateParser();
			parser.ResolveVariable += delegate(TemplateParser p, string strKey)
			{
				// Names starting with '_' are system variables supplied at parse time, never by
				// the caller, so they are neither missing nor unused.
				if (!strKey.StartsWith("_"))
				{
					string key = strKey;
					// PeriodStart and PeriodEnd are both filled from the single "Period" value, so
					// each is checked against that name.
					if (strKey == "PeriodStart" || strKey == "PeriodEnd")
						key = "Period";
					if (!parameterValues.ContainsParameter(key))
						lstMissing.Add(strKey);
				}
				return new TemplateVariable(strKey, "", typeof(string));
			};
			parser.Parse(strParsedSql);

			parameterValues.ForEach(delegate(string strParam, WelmeRel.Online.Reporting.ReportParameter parameter)
			{
				if (!parser.ResolvedVariables.Exists(var =>
				{
					if (strParam == "Period")
						return var.Key == "PeriodStart" || var.Key == "PeriodEnd";
					else
						return var.Key == strParam;
				}))
				{
					if (!strParam.StartsWith("_"))
					{
						if (strParam == "Period")
						{
							lstUnused.Add("PeriodStart");
							lstUnused.Add("PeriodEnd");
						}
						else if (!(GetParameter(strParam) is DataScopeReportSqlParameter))
						{
							lstUnused.Add(strParam);
						}
					}
				}
			});

			unused = lstUnused;
			missing = lstMissing;
		}

		/// <summary>
		/// Executes this query.
		/// </summary>
		/// <param name="diParameterValues">Values to be bound to the query's parameters</param>
		/// <returns>The result of the query</returns>
		public DataSet Execute(ParameterValues diParameterValues)
		{
			return ExecuteSql(Name, ParseSql(diParameterValues));
		}

		/// <summary>
		/// Executes this query in schema-only mode to retrieve the result columns as a reliable source.
		/// </summary>
		/// <returns></returns>
		public virtual IEnumerable<DbColumn> ExecuteSchema()
		{
			string strParsedSql = QuerySqlParser.Parse(this, Queries, null);
			TemplateParser parser = new TemplateParser();
			parser.ResolveVariable += delegate(TemplateParser p, string strVariable)
			{
				string variableValue = "(SELECT '')";
				if (string.Compare(strVariable, "_UTCOFFSET", StringComparison.InvariantCultureIgnoreCase) == 0)
					variableValue = "0"; // <- Zero is a valid DateTime offset!
				return new TemplateVariable(strVariable, variableValue, typeof(string));
			};
			//remove all functions
			strParsedSql = System.Text.RegularExpressions.Regex.Replace(strParsedSql, funcPattern, delegate(System.Text.RegularExpressions.Match match)
			   {
				   return "(SELECT '')";
			   });
			strParsedSql = parser.Parse(strParsedSql);
			
			if (this is SystemQuery)
				strParsedSql = QuerySqlParser.PatchSchemaClause(strParsedSql);

			foreach (DataColumn col in ExecuteSql("SCHEMA", strParsedSql).Tables[0].Columns)
			{
				yield return new DbColumn(null, col.ColumnName, col.DataType);
			}
		}

		/// <summary>
		/// Call the DAO layer to execute this query using the given SqlText text as SQL.
		/// </summary>
		/// <param name="strTableName">Name of the table holding the query result</param>
		/// <param name="strSql">SQL text representation of the query</param>
		/// <returns>Result of the query</returns>
		protected virtual DataSet ExecuteSql(string strTableName, string strSql)
		{
			QueryExecDAO dao = new QueryExecDAO();
			return dao.Execute(strTableName, strSql);
		}

		/// <summary>
		/// Matches "$name(args)" lazily up to the first ')', so an argument cannot contain a
		/// closing parenthesis.
		/// </summary>
		static readonly string funcPattern = @"\$(?'func'\w+)\((?'params'.*?)\)";
		

		/// <summary>
		/// Parses the SqlText definition and formats parameter acording to the routines track defined used database backend.
		/// </summary>
		/// <param name="diParameterValues">The parameters for the query</param>
		/// <returns>Sql query ready to by DAO Layer</returns>
		public string ParseSql(ParameterValues diParameterValues)
		{
			if (diParameterValues == null)
				diParameterValues = new ParameterValues();
			List<WelmeRel.Online.Reporting.ReportParameter> userParams =new List<WelmeRel.Online.Reporting.ReportParameter>(diParameterValues.GetParameterByType("Users"));
			List<WelmeRel.Online.Reporting.ReportParameter> tagParams = new List<WelmeRel.Online.Reporting.ReportParameter>(diParameterValues.GetParameterByType("Tags"));
			List<WelmeRel.Online.Reporting.ReportParameter> eventParams = new List<WelmeRel.Online.Reporting.ReportParameter>(diParameterValues.GetParameterByType("EventRules"));
			string strParsedSql = QuerySqlParser.Parse(this, Queries, diParameterValues);
			
			TemplateParser parser = new TemplateParser();
			parser.ResolveVariable += (TemplateParser p, string strVariable) =>
			{
				string strValue = "(SELECT '')";
				if (string.Compare(strVariable, "PeriodStart", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					// The cast assumes "Period" is a PeroidicalParameter; if the query uses
					// PeriodStart without a Period value, the indexer or the cast fails here.
					WelmeRel.Online.Reporting.PeroidicalParameter param = (WelmeRel.Online.Reporting.PeroidicalParameter)diParameterValues["Period"];
					strValue = ToSqlString(param.PeriodStart);
				}
				else if (string.Compare(strVariable, "PeriodEnd", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					WelmeRel.Online.Reporting.PeroidicalParameter param = (WelmeRel.Online.Reporting.PeroidicalParameter)diParameterValues["Period"];
					strValue = ToSqlString(param.PeriodEnd);
				}
				else if (string.Compare(strVariable, "_UTCOFFSET", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					// With no current session the offset stays "(SELECT '')" in place of a number.
					if (Session.CurrentSession != null)
					{
						double offset = 0;
						if (diParameterValues.ContainsParameter("Period"))
						{
							WelmeRel.Online.Reporting.PeroidicalParameter param = (WelmeRel.Online.Reporting.PeroidicalParameter)diParameterValues["Period"];
							// Use the ending period to calculate the date time offset
							offset = Session.CurrentSession.Locale.TimeZone.GetUTCOffset(param.PeriodEnd);
						}
						else
						{
							offset = Session.CurrentSession.Locale.TimeZone.UTCOffset;
						}
						// Invariant culture keeps the decimal point a '.', e.g. 5.5 is written as
						// "5.5" and never "5,5".
						strValue = offset.ToString(CultureInfo.InvariantCulture);
					}
				}
				else if (diParameterValues != null && diParameterValues.ContainsParameter(strVariable))
				{
					WelmeRel.Online.Reporting.ReportParameter param = diParameterValues[strVariable];
					if (param is WelmeRel.Online.Reporting.ArrayReportParameter)
					{
						WelmeRel.Online.Reporting.ArrayReportParameter arrParam = (WelmeRel.Online.Reporting.ArrayReportParameter)param;
						// User, tag and event id arrays are filtered whatever the type of their values.
						if (userParams.Count > 0 && userParams.Exists(_param => _param == param) && arrParam.Value != null)
						{
							// The user list is filtered down to the ids this session may see; if
							// none remain, ToSqlString turns the empty array into "(SELECT '')".
							object[] idsArray = new List<object>(Session.CurrentSession.FilterUserLevelDataAccess((object[])arrParam.Value, id => Convert.ToInt32(id))).ToArray();
							strValue = ToSqlString(idsArray);
						}
						else if (tagParams.Count > 0 && tagParams.Exists(_param => _param == param) && arrParam.Value != null)
						{
							object[] idsArray = new List<object>(Session.CurrentSession.FilterTagLevelDataAccess((object[])arrParam.Value, id => Convert.ToInt32(id))).ToArray();
							strValue = ToSqlString(idsArray);
						}
						else if (eventParams.Count > 0 && eventParams.Exists(_param => _param == param)  && arrParam.Value != null)
						{
							// Event rule ids are kept only for site admins or when the session
							// holds "_ReadEventRule" for that id, so one array can be passed
							// through partly.
							object[] idsArray = Array.FindAll((object[])arrParam.Value, val => IsSiteAdminSession || Session.CurrentSession.CheckApplicationPrivilege("_ReadEventRule", Convert.ToInt32(val)));
							strValue = ToSqlString(idsArray);
						}
						else
						{
							// Arrays that are not user, tag or event parameters are written out unfiltered.
							strValue = ToSqlString((object[])arrParam.Value);
						}
					}
					else if (param is TimeSpanReportParameter)
					{
						TimeSpan value = ((TimeSpanReportParameter)param).TimeOfDay;
						strValue = String.Format("'{0:D2}:{1:D2}:{2:D2}'", value.Hours, value.Minutes, value.Seconds);
					}
					else if (param is WelmeRel.Online.Reporting.GenericReportParameter)
					{
						WelmeRel.Online.Reporting.GenericReportParameter genParam = (WelmeRel.Online.Reporting.GenericReportParameter)param;
						if (userParams.Count > 0 && userParams.Exists(_param => _param == param) && IsNumber(genParam.Value))
						{
							// When the single user id fails the access check, strValue stays
							// "(SELECT '')", so the query matches nothing rather than throwing or
							// exposing that user's data.
							if (IsSiteAdminSession || Session.CurrentSession.CheckUserLevelAccess(Convert.ToInt32(genParam.Value)))
							{
								strValue = ToSqlString(Convert.ToInt32(genParam.Value));
							}
						}
						else if (tagParams.Count > 0 && tagParams.Exists(_param => _param == param) && IsNumber(genParam.Value))
						{
							if (IsSiteAdminSession || Session.CurrentSession.CheckTagLevelAccess(Convert.ToInt32(genParam.Value)))
							{
								strValue = ToSqlString(Convert.ToInt32(genParam.Value));
							}
						}
						else if (eventParams.Count > 0 && eventParams.Exists(_param => _param == param) && IsNumber(genParam.Value))
						{
							if (IsSiteAdminSession || Session.CurrentSession.CheckApplicationPrivilege("_ReadEventRule", Convert.ToInt32(genParam.Value)))
							{
								strValue = ToSqlString(Convert.ToInt32(genParam.Value));
							}
						}
						else
						{
							strValue = ToSqlString(genParam.Value);
						}
					}
				}
				else
				{
					// A variable missing from the values falls back to the declared default; a
					// parameter with no default keeps "(SELECT '')".
					ReportSqlParameter sqlParam = GetParameter(strVariable);
					if (sqlParam != null && sqlParam.DefaultValue != null)
					{
						strValue = ToSqlString(sqlParam.DefaultValue);
					}
				}
				return new TemplateVariable(strVariable, strValue, typeof(string));
			};
			// Template variables are replaced before $functions are resolved, so a function's
			// arguments may themselves come from substituted parameters.
			strParsedSql = parser.Parse(strParsedSql);
			strParsedSql = System.Text.RegularExpressions.Regex.Replace(strParsedSql, funcPattern, m_ResolveFunction);
			return strParsedSql;
		}

		bool IsSiteAdminSession
		{
			get
			{
				return Session.CurrentSession.CheckApplicationPrivilege("_SiteAdminUILogin");
			}
		}

		private static bool IsArrayOfNumbers(object[] array)
		{
			return array != null && array.Length > 0 && IsNumber(array[0]);
		}

		private static bool IsNumber(object o)
		{
			return o != null && (o is short || o is int || o is long);
		}

		/// <summary>
		/// Produces SQL by an object.
		/// </summary>
		/// <param name="oValue">A integer, string, datetime or double to be converted into SQL, converts arrays into a list of SQL for most popular database backends, strings, date/times</param>
		/// <returns>A parser's SQL compatible value</returns>
		protected virtual string ToSqlString(object oValue)
		{
			string value = null;
			if (oValue is Array)
			{
				// An empty id list yields "(SELECT '')", which keeps an "IN (...)" clause valid
				// and matching no rows.
				value = DAOBase.BuildWhereInSQLString((IEnumerable<object>)oValue);
				if (string.IsNullOrEmpty(value)) {
					value = "(SELECT '')";
				}
			}
			else if (oValue is string)
			{
				// Strings are escaped and quoted here; other values fall through to
				// invariant-culture text.
				value = "'" + DAOBase.EscapeString((string)oValue) + "'";
			}
			else if (oValue is DateTime)
			{
				// DateTime.MaxValue is moved back one day, probably so a later time zone shift
				// cannot push it past the largest DateTime.
				DateTime dateValue = (DateTime)(object)(((DateTime)oValue == DateTime.MaxValue) ? DateTime.MaxValue.AddDays(-1) : (DateTime)oValue);
				// Local times are converted with the session's time zone and not the server's, so
				// the stored UTC value follows the user's locale.
				if (dateValue.Kind == DateTimeKind.Local)
				{
					value = DAOBase.BuildDateTimeString(Session.CurrentSession.Locale.TimeZone.ToUniversalTime(dateValue));
				}
				else
				{
					value = DAOBase.BuildDateTimeString(dateValue);
				}
			}
			else
			{
				value = Convert.ToString(oValue, CultureInfo.InvariantCulture);
			}
			return value;
		}

		private string m_ResolveFunction(System.Text.RegularExpressions.Match match)
		{
			string funcStatement = match.Value;
			// Only $resolveRule is supported; any other $name(...) match throws, so adding a
			// function means adding a branch here.
			if (funcStatement.StartsWith("$resolveRule("))
			{
				//resolve id
				// $resolveRule(guid, appId)

				string[] param = funcStatement.Split('(', ')', ',');
				if (param.Length != 4)
				{
					throw new InvalidOperationException("Number of parameters does not match for $resolveRule().");
				}
				string guid = param[1].Trim().Replace("'", "");

				if (string.IsNullOrEmpty(guid))
				{
					throw new InvalidOperationException("Guid cannot be empty.");
				}

				int appID = 0;
				string appIDStr = param[2].Trim();
				if (!Int32.TryParse(appIDStr, out appID))
				{
					throw new InvalidOperationException("Cannot parse application id for $resolveRule().");
				}

				GuidResolver resolver = new GuidResolver();
				return resolver.Resolve(guid, appID, typeof(EventExpressionEvaluatorWriter)).ToString();
			}
			else
			{
				throw new InvalidOperationException("Function not supported: " + funcStatement);
			}
		}

		#endregion

		/// <summary>
		/// Loaded once per instance from the scope through a cached reader, so queries added to the
		/// scope later are not seen by this instance.
		/// </summary>
		protected virtual IEnumerable<Query> Queries
		{
			get
			{
				if (m_Queries == null)
				{
					QueryReader reader = new CachedQueryReader();
					m_Queries = new List<Query>(reader.GetByScope(ScopeID, false));
				}
				return m_Queries;
			}
		}

		#region ILoadable Members

		public void Load(LoadableType loadableType)
		{
			m_iID = loadableType.GetInteger("id");
			m_strName = loadableType.GetString("name");
			m_strScope = loadableType.GetString("scope");
			m_QueryText = new QueryTexts(
				loadableType.GetString("queryText"),
				loadableType.GetString("queryTextAlt1"));
			m_bInternal = loadableType.GetBool("is_internal");
			m_iVersion = loadableType.GetInteger("query_version");

			object value = loadableType.GetObject("readonly");
			// A missing "readonly" column is read as false.
			m_bReadonly = (value != null ? Convert.ToBoolean(value) : false);
		}

		#endregion

		/// <summary>
		/// Gets or sets the ID of this query.
		/// </summary>
		public int ID
		{
			get { return m_iID; }
			internal set { m_iID = value; }
		}

		/// <summary>
		/// Gets the name of the query.
		/// </summary>
		public string Name
		{
			get { return m_strName; }
		}

		/// <summary>
		/// Gets the scope of the query, like "UserQueries" or "DriverReport".
		/// </summary>
		public string ScopeID
		{
			get { return m_strScope; }
			protected set { m_strScope = value; }
		}

		/// <summary>
		/// Gets whether this is an internal query or not.
		/// </summary>
		public bool IsInternal
		{
			get { return m_bInternal; }
		}

		/// <summary>
		/// Gets the query text.
		/// </summary>
		public QueryTexts QueryText
		{
			get { return m_QueryText; }
		}

		/// <summary>
		/// Gets or sets the version of this query.
		/// </summary>
		public int Version
		{
			get { return m_iVersion; }
			internal set { m_iVersion = value; }
		}

		public BOItemIDField BOField {
			set { _boItemRef = value; }
			get { return _boItemRef; }
		}

		/// <summary>
		/// Gets whether this query is readonly or not.
		/// </summary>
		public bool ReadOnly
		{
			get { return m_bReadonly; }
		}

		/// <summary>
		/// Installs some initial values, such as default SQL texts.
		/// </summary>
		/// <param name="loadableType">XML data</param>
		public virtual void Install(LoadableType loadableType)
		{
		}

		/// <summary>
		/// Upgrades the database definition if required.
		/// </summary>
		/// <param name="loadableType">The old under layed XML data.</param>
		public virtual void Upgrade(LoadableType loadableType)
		{
		}

		/// <summary>
		/// Gets all the query types that this query IS dependent on.
		/// </summary>
		public virtual List<Type> Dependencies
		{
			get { return new List<Type>() { }; }
		}

		public override bool Equals(object obj)
		{
			// Equality compares only hash codes built from Name and ScopeID, so two different
			// queries whose hashes collide are treated as equal.
			return (obj != null && obj is Query && obj.GetHashCode() == this.GetHashCode());
		}

		public override int GetHashCode()
		{
			return (Name == null ? string.Empty.GetHashCode() : Name.GetHashCode()) ^ (ScopeID == null ? string.Empty.GetHashCode() : ScopeID.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("{0}[{1}]", GetType().Name, Name);
		}

		public class BOItemIDField {
			public string FieldAlias {
				get;
				set;
			}
			public string IDColumnName
			{
				get;
				set;
			}
			public string BaseTableName
			{
				get;
				set;
			}
		}
	}
}
